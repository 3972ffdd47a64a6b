/*
 * Turns a horizontal swipe into a character change in the menu. Touch down records the start point
 * and takes input focus. Touch up releases focus and compares the horizontal travel with
 * HorisontalLimit: a leftward swipe calls ChangeCharacter(true), and a rightward one calls
 * ChangeCharacter(false).
 */
using UnityEngine;

public class SwipeController : InputBase
{
    public static SwipeController Instance;

    private Vector2 TouchEnterPoint;
    public float HorisontalLimit;
    public float VerticalLimit;

    public bool HorisontalCheck;
    public bool VerticalCheck;

    void Awake()
    {
        Instance = this;
    }

    public override bool OnTouchDown(Vector2 point)
    {
        focus = true;
        TouchEnterPoint = point;
        InputManager.Instance.SetFocus(GetComponent<InputBase>());
        return true;
    }

    public override bool OnTouchUp(Vector2 point)
    {
        if (focus)
        {
            focus = false;
            InputManager.Instance.RemoveFocus(GetComponent<InputBase>());
            // Swipes no longer than HorisontalLimit do nothing, and neither does any swipe while
            // HorisontalCheck is false.
            if (Mathf.Abs(TouchEnterPoint.x - point.x) > HorisontalLimit && HorisontalCheck)
            {
                if (TouchEnterPoint.x - point.x > 0)
                {
                    MenuController.Instance.ChangeCharacter(true);
                }
                else
                {
                    MenuController.Instance.ChangeCharacter(false);
                }
            }
        }

        return true;
    }
}
