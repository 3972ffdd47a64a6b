/*
 * Runs the game loop. It keeps a table of layouts, each a root GameObject with Init, Release and
 * Process callbacks taken from a controller, and switches between them behind a full-screen fade
 * sprite. LayoutTransition covers the screen, tears down the old layout and shared systems, starts
 * the new one, logs it to analytics and uncovers the screen. While this runs, gLoading blocks
 * input and Process in Update, and Update ticks GTransitions every frame.
 */
using UnityEngine;
using System.Collections.Generic;

using DG.Tweening;

public class GameManager : MonoBehaviour {

	public class SceneReference {
		public GameObject reference;
		public Callback Init;
		public Callback Release;
		public Callback Process;
		public SceneReference(GameObject _reference = null, Callback _Init = null, Callback _Release = null, Callback _Process = null) {
			reference = _reference;
			Init = _Init;
			Release = _Release;
			Process = _Process;
		}
	}

	public enum Scenes {
		None,
		Menu,
		Arcade,
		Splash,
		HowToPlay,
		Racing
	};

	public static GameManager Instance;

	public bool gPaused = false;
	public bool gLoading = false;

	public Dictionary<Scenes, SceneReference> tLayouts;

	public Scenes gSceneName = Scenes.None;
	public SceneReference gLayout;

	public GameObject fadeScreen;
	public float fadeTime = 0.5f;

	void Awake() {
		Instance = this;
	}

	// Use this for initialization
	void Start () {
		Init();

		LayoutTransition(Scenes.Splash);

		//гугл аналитикс
		GoogleAnalytics.Instance.LogEvent("StartApplication", "StartApplication", string.Empty, 0); 
	}

	/// <summary>
	/// The integer Random.Range excludes its upper bound, so every declared value is equally
	/// likely.
	/// </summary>
	public static T GetRandomEnum<T>() {
		System.Array values = System.Enum.GetValues(typeof(T));
		return (T)values.GetValue(UnityEngine.Random.Range(0, values.Length));
	}

	/// <summary>
	/// Registering the same scene twice throws, because Dictionary.Add rejects duplicate keys.
	/// </summary>
	void AddLayout(Scenes scene, BaseController layout) {
		tLayouts.Add(scene, new SceneReference(layout.self, layout.Init, layout.Release, layout.Process));
	}

	/// <summary>
	/// Only Menu, Arcade, Splash and Racing are registered here; a transition to any other scene
	/// throws on the dictionary lookup.
	/// </summary>
	void Init () {
		Application.runInBackground = true;

		GTransitions.Init();
		AudioController.Init();

		// Настройки для tween-system
        DOTween.Init(true, true, LogBehaviour.Verbose).SetCapacity(200, 10);	

		// ADD SCENES
		tLayouts = new Dictionary<GameManager.Scenes, GameManager.SceneReference>();
		AddLayout(Scenes.Menu, MenuController.Instance);
		AddLayout(Scenes.Arcade, PlaygroundController.Instance);
		AddLayout(Scenes.Splash, SplashController.Instance);
        AddLayout(Scenes.Racing, Playground2Controller.Instance);

		// PREPARE LAYOUTS
		PrepareLayouts();
		
		gSceneName = Scenes.None;
		// This reference has a null Process, so Update runs nothing until the first layout starts.
		gLayout = new SceneReference();

		InputManager.Instance.Init();

		AdmobManager.Instance.Init();
	}

	private void PrepareLayouts() {
		// Hide all layouts
		foreach (KeyValuePair<Scenes, SceneReference> entry in tLayouts) {
			SceneReference reference = entry.Value;
			reference.reference.SetActive(false);	
		}
		// The first layout opens from whatever alpha the fade sprite already has.
		fadeScreen.SetActive(true);
	}

	public void Pause(bool pause) {
		gPaused = pause;
		// A time scale of 0 makes Time.deltaTime 0, which freezes GTransitions tweens as well.
		Time.timeScale = gPaused ? 0 : 1;
		AudioController.Pause(pause);
	}

	public void ExitGame() {
		PlayerPrefs.Save();
		Application.Quit();
	}

	// Нужно, если игра будет сворачиватья
	public void OnApplicationPause(bool pause) {
		// Keeps time stopped on resume if the player had paused.
		pause |= gPaused;
		Time.timeScale = pause ? 0 : 1;
	}

	public void OnApplicationQuit() {
		PlayerPrefs.Save();
		
		//гугл аналитикс
		GoogleAnalytics.Instance.LogEvent("CloseApplication", "CloseApplication", string.Empty, 0);
	}

	public void LayoutBack() {
	}

	#region Layouts transitions
	public void SceneTransition(bool open, Callback callback) {
		if (open) {
			Callback call = delegate() {
				fadeScreen.SetActive(false);
				if (callback != null)
					callback();
			};
			GEffects.Fade(fadeScreen, fadeTime, 1, 0, 0, null, call);
		} else {
			fadeScreen.SetActive(true);
			GEffects.Fade(fadeScreen, fadeTime, 0, 1, 0, null, callback);
		}
	}

	public void LayoutTransition(Scenes to) {
		gLoading = true;

		// Runs once the screen is covered, or at once on the first call.
		Callback StartLayout = delegate {
			SceneReference next = tLayouts[to];
			gSceneName = to;
			gLayout = next;

			next.reference.SetActive(true);
			if (next.Init != null)
				next.Init();

            string tkey = gSceneName.ToString();
            // Racing is logged as "Pro Racing" when GetMode returns true and "Baby Racing"
            // otherwise.
            if (tkey.Equals(Scenes.Racing.ToString()))
            {
                tkey = Playground2Controller.Instance.GetMode() ? "Pro "+tkey : "Baby "+tkey;
            }

            //гугл аналитикс
            GoogleAnalytics.Instance.LogScreen(tkey);
				
			SceneTransition(true, delegate() {
				gLoading = false;
			});
		};

		switch (gSceneName) {
			case Scenes.None:
				StartLayout();
				break;
			
			default:
				// StartLayout must come last: run earlier, GTransitions.Release would wipe the
				// tweens the new layout's Init just started.
				SceneReference last = tLayouts[gSceneName];
				SceneTransition(false, delegate() {
					if (last.Release != null)
						last.Release();
					last.reference.SetActive(false);

                    InputManager.Instance.Release();
					GTransitions.Release();					
					AudioController.Release();
					
					System.GC.Collect();

					StartLayout();
				});
				break;
		}
	}
	#endregion

	void Update() {
		GTransitions.Update();

		// Re-applies the freeze every frame while gPaused is set.
		if (gPaused && Time.timeScale > 0)
			Time.timeScale = 0;

		if (!gLoading) {
			InputManager.Instance.Process();

			if (Input.GetKeyDown(KeyCode.Escape)) {
				LayoutBack();
			}

			if (gLayout.Process != null)
				gLayout.Process();
		}
	}
}
