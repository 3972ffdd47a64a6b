/*
 * Routes taps, vertical drags and the back key to whichever screen is active. PlaygroundController
 * receives only the tap's x, while Playground2Controller receives the full position. A tap also
 * hides the tutorial if it is shown.
 */
using UnityEngine;

public class TapController : InputBase
{
    public static TapController Instance;
    private Vector2 LastTap;

    private float VerticalLimit = 1f;
    void Awake()
    {
        Instance = this;
    }

    public override bool OnTap(Vector2 position)
    {
        if (TutorialController.Instance.isShown)
        {
            TutorialController.Instance.HideTutorial(0.5f);
        }

        if (PlaygroundController.Instance.self.activeInHierarchy)
        {
            PlaygroundController.Instance.OnTap(position.x);
        }
        if (Playground2Controller.Instance.self.activeInHierarchy)
        {
            Playground2Controller.Instance.OnTap(position, false);
        }

        // Start point for the drag test in OnTouchMove.
        LastTap = position;

        focus = true;

        return false;
    }

    public override bool OnTouchMove(Vector2 position)
    {
        if (focus && Playground2Controller.Instance.self.activeInHierarchy) {
            // After a tap, the first drag that moves more than 1 unit in y is sent once as a
            // swipe. Focus is then cleared, so later moves are ignored.
            if (Mathf.Abs (position.y - LastTap.y) > VerticalLimit) {
                focus = false;
                Playground2Controller.Instance.OnTap (position, true);
            }
        }
        return false;
    }

    public override bool OnEsc()
    {
        if (PlaygroundController.Instance.self.activeInHierarchy)
        {
            PlaygroundController.Instance.OnEsc();
        }
        if (Playground2Controller.Instance.self.activeInHierarchy)
        {
            Playground2Controller.Instance.OnEsc();
        }
        // On the menu, the back key opens the exit dialogue.
        if (MenuController.Instance.self.activeInHierarchy)
        {
            MenuController.Instance.ShowExitDialogue();
        }

        return false;
    }
}
