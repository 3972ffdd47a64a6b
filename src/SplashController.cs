/*
 * Shows the splash layout; two seconds after Init starts the coroutine, GameManager switches to
 * the menu.
 */
using UnityEngine;
using System.Collections;

public class SplashController : BaseController {

    public static BaseController Instance;
	// Initalization

    void Awake()
    {
        Instance = this;
    }

    IEnumerator NextScene()
    {
        yield return new WaitForSeconds(2.0f);
        GameManager.Instance.LayoutTransition(GameManager.Scenes.Menu);
    }

    public override void Init()
    {
        StartCoroutine(NextScene());
    }
    
}
