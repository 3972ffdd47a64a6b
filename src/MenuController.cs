/*
 * Runs the main menu scene. Init sets the mode from PlayerPrefs, scatters the clouds, and parks
 * the duck at the right edge. It then plays the intro followed by the background music, and drops
 * the label before sliding in the mode menu. Process runs each frame: it recycles clouds that
 * drift past x=-22 and bounces the duck between the screen bounds. Character selection swaps two
 * slots in CharactersT, and TweenComplete blocks menu moves until a swap finishes. Release kills
 * the tweens held in TweensToKill, stops the music and slides the panels off screen.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using System.Collections.Generic;
public class MenuController : BaseController {

	/// <summary>
	/// Guards the one-time lookup of the character slots' renderers and labels in Init.
	/// </summary>
	private bool initiated = false;
	/// <summary>
	/// Starts true, so the ShowMenu call in the first Init flips it to false and moves the menu
	/// button to 0.
	/// </summary>
	private bool menuShown = true;
	public AudioClip Music = null;
	public AudioClip Intro = null;
	public AudioSource BackMusic = null;
	public static MenuController Instance;
	private float MenuPos;
	private float MenuShift = -2.8f;
	private float CharacterChangeDuration = 0.5f;
	public Transform Menu_btn;
	public Transform NoAds_btn;

	public Sprite[] Characters = null;
	public Transform CharacterSelectMenu;
	public Transform ModeSelectMenu;
	public Transform[] CharactersT;
	private SpriteRenderer[] CharactersSR;
	private Text[] CharactersLabel;
	public string[] CharactersLtext;

	public ButtonController sounds_btn;
	public ButtonController music_btn;
	private Vector3 tmp;
	private float left_bound;
	private float right_bound;
	public GameObject ShowMenuButton;
	public GameObject Duck;
	public float duck_speed = -1.0f;
	public Transform ExitDialogue;
	public Transform PlayButton;
	public SpriteRenderer ExitBack;
	private bool exitShown = false;
	public Collider2D[] ButtonsToDisable;
	public Transform Label;
	public Transform[] Clouds;
	private Color cloudCol;
	/// <summary>
	/// Holds the delayed music call and the looping button wobble so Release can stop them.
	/// </summary>
	private List <Tween> TweensToKill = new List <Tween>() ;
	/// <summary>
	/// Stays false while a character swap runs, and the menu slide methods and ChangeCharacter do
	/// nothing until it is true again.
	/// </summary>
	private bool TweenComplete = true;
	GameObject CreateGameObject(GameObject obj, Vector3 pos) 	
	{
		//создание объекта на сцене
		GameObject go = Instantiate(obj, pos, Quaternion.identity) as GameObject;
		// Parents the new instance under self so it sits inside this controller's scene object.
		go.transform.SetParent(this.self.transform);
		return go;
	}
	GameObject CreateGameObject(GameObject obj) 	
	{
		//создание объекта на сцене
		GameObject go = Instantiate(obj) as GameObject;
		go.transform.SetParent(this.self.transform);
		return go;
	}
	public void ShowCharactersSelectMenu()
	{
		if (TweenComplete) 
		{
			CharacterSelectMenu.gameObject.SetActive(true);
			ModeSelectMenu.DOLocalMoveY(-8f,0.5f);
			CharacterSelectMenu.DOLocalMoveY(0f,0.5f).SetEase(Ease.OutQuint).OnComplete(()=>
				{
				});
		}
	}
	public void ShowPlayModeMenu(float delay = 0.5f)
	{
		if (TweenComplete) 
		{
			CharacterSelectMenu.DOLocalMoveY(10f,delay);
			ModeSelectMenu.DOLocalMoveY(0f,delay).SetEase(Ease.OutQuint).OnComplete(()=>
				{
				});
		}

	}
	/// <summary>
	/// Puts slot 1 one unit to the side with the next character, then slides it to the centre while
	/// slot 0 shrinks and moves out the other way. On completion, slot 0 copies slot 1's sprite and
	/// label and resets, so slot 0 is again the visible one.
	/// </summary>
	public void ChangeCharacter(bool next)
	{
		if (TweenComplete) 
		{
			TweenComplete = false;
			Sequence seq = DOTween.Sequence();
			Vector3 newPos;
			if (next) newPos = Vector3.right;
			else      newPos = Vector3.left;
			seq.OnComplete(()=>
				{
					TweenComplete = true;
					CharactersSR[0].sprite = CharactersSR[1].sprite;
					CharactersLabel[0].text = CharactersLabel[1].text;
					CharactersT[0].localPosition = Vector3.zero;
					CharactersT[0].transform.localScale = Vector3.one;
					CharactersT[1].transform.localScale = Vector3.zero;
				});
			CharactersT[1].transform.localPosition = newPos;
			// With 4 characters, going next from 3 gives (3+1)%4=0. Going back from 0 gives
			// (0-1)%4=-1 in C#, which the line below wraps to 3.
			int nextPlayer = (Playground2Controller.Instance.playerID+(int)newPos.x)%Characters.Length;
			if (nextPlayer<0) nextPlayer = Characters.Length-1;
			Playground2Controller.Instance.playerID = nextPlayer;
			CharactersSR[1].sprite = Characters[nextPlayer];
			CharactersLabel[1].text = CharactersLtext[nextPlayer];
			seq.Append(CharactersT[0].DOScale(Vector3.zero, CharacterChangeDuration));
			seq.Insert(0,CharactersT[0].DOLocalMoveX(newPos.x*-1, CharacterChangeDuration));
			seq.Insert(0,CharactersT[1].DOLocalMoveX(0, CharacterChangeDuration));
			seq.Insert(0,CharactersT[1].DOScale(Vector3.one, CharacterChangeDuration));
		}
	}
	/// <summary>
	/// Toggles the menu: an open menu moves to y=0 with a +180° button turn, and a closed one moves
	/// to MenuShift with -180°.
	/// </summary>
	public void ShowMenu()
	{
		MenuPos = ShowMenuButton.transform.localPosition.x;
		float angle = 180;
		if(!menuShown)
		{
			MenuPos = MenuShift;
			menuShown = true;
			angle *= -1;
		}
		else
		{
			MenuPos = 0f;
			menuShown = false;
		}
		Menu_btn.Rotate(new Vector3(0f,0f,angle));
		ShowMenuButton.transform.DOLocalMoveY(MenuPos,0.5f).SetEase(Ease.OutSine);
	}
	/// <summary>
	/// Opening moves the dialogue to -8.5, fades the backdrop in over 3 s and disables
	/// ButtonsToDisable. Closing moves it to 0 and hides the backdrop instantly. DOKill first stops
	/// any half-finished slide or fade so two tweens don't fight.
	/// </summary>
	public void ShowExitDialogue()
	{
		ExitDialogue.DOKill();
		ExitBack.DOKill();
		float dest = -8.5f;
		float alpha = 1.0f;
		float t = 3.0f;
		if(exitShown)
		{
			dest = 0f;
			exitShown = false;
			alpha = 0;
			t = 0;
		}
		else
		{
			exitShown = true;
		}
		for(int i = 0;i<ButtonsToDisable.Length;i++)
		{
			ButtonsToDisable[i].enabled = !exitShown;
		}
		ExitDialogue.DOLocalMoveY(dest,0.3f).OnStart(()=>
			{
				ExitBack.DOFade(alpha,t);
			});
	}
	void Awake(){
		Instance = this;
	}
	/// <summary>
	/// Runs from the delayed call after the intro and skips playback if the menu was deactivated in
	/// the meantime.
	/// </summary>
	void PlayBackground()
	{
		if(self.activeInHierarchy)
		{
			AudioController.PlayMusic(BackMusic, Music,true);
		}

	}

	public override void Init ()
	{
		NoAds_btn.DORotate(Vector3.zero,0f);
		bool switcher = true;
		// A missing key reads as 0, and any value other than 0 selects the other mode.
		if(PlayerPrefs.GetInt("RacingMode",0)==0)
		{
			switcher = false;
		}
		Playground2Controller.Instance.SwitchMode(switcher);
		AdmobManager.Instance.LoadInterstitial();
		WeatherController.Instance.UpdateWeather();
		Vector3 newPos = Vector3.zero;
		cloudCol = Color.white;
		foreach(Transform t in Clouds)
		{
			newPos.x = Random.Range(-14.0f,14.0f);
			newPos.y = Random.Range(0.0f,4.0f);
			t.transform.localPosition = newPos;
			InitClouds(t);
		}
		// These lookups run only once, so later Init calls keep the existing arrays and the
		// displayed character.
		if(!initiated)
		{
			AudioController.SetMusicVolume(0.5f);
			CharactersSR = new SpriteRenderer[CharactersT.Length];
			CharactersLabel = new Text[CharactersT.Length];
			for(int i = 0;i<CharactersT.Length;i++)
			{
				CharactersSR[i] = CharactersT[i].GetComponentInChildren<SpriteRenderer>();
				CharactersLabel[i] = CharactersT[i].GetComponentInChildren<Text>();
				CharactersT[i].localPosition = Vector3.zero;
				CharactersSR[i].sprite = Characters[Playground2Controller.Instance.playerID];
				CharactersLabel[i].text = CharactersLtext[Playground2Controller.Instance.playerID];
			}
		}
		sounds_btn.Init();
		music_btn.Init();
		AudioController.PlayMusic(BackMusic, Intro,false);
		// Waits for the intro clip's length plus 2 s, and is stored so Release can cancel it if
		// the menu closes earlier.
		TweensToKill.Add(DOVirtual.DelayedCall(Intro.length + 2.0f, ()=>{
			PlayBackground();
		}));

		// The 0.5 inset keeps the duck just inside the visible screen edges.
		left_bound = GetScreen.left + 0.5f;
		right_bound = GetScreen.right - 0.5f;
		tmp = Duck.transform.position;
		tmp.x = right_bound;
		Duck.transform.position = tmp;
		Duck.transform.DORotate(Vector3.zero,0f,RotateMode.FastBeyond360);
		Duck.GetComponent<Animator>().enabled = true;
		if(menuShown)
		{
			ShowMenu();
		}
		Sequence s = DOTween.Sequence();
		// Loops forever with a 3 s pause and then a 1 s wobble of the no-ads button, so only
		// Release's Kill stops it.
		s.SetLoops(-1);
		s.PrependInterval(3);
		s.Append (NoAds_btn.DOPunchRotation (Vector3.forward * 10, 1f, Random.Range (6, 8), 1f));
		TweensToKill.Add(s);
		// Snaps the character menu off screen at y=10 so it can slide down later.
		CharacterSelectMenu.DOLocalMoveY(10f,0f);
		Label.DOLocalMoveY(2f,1f).SetEase(Ease.OutSine).OnComplete(()=>
			{
				ShowPlayModeMenu(1f);
			});
	}
	void InitClouds(Transform item)
	{
		// Gives the cloud a random alpha between about 0.55 and 0.71.
		cloudCol.a = Random.Range(0.5490196f,180.0f/255.0f);
		item.GetComponent<SpriteRenderer>().color = cloudCol;
		item.localScale = Vector3.one*Random.Range(0.5f,2f);
		// Clouds move only by this leftward velocity of 0.2 to 1 units per second.
		item.GetComponent<Rigidbody2D>().velocity = Vector3.left*Random.Range(0.2f,1f);
	}
	 
	public override void Process()
	{
		Vector3 newPos = Vector3.zero;
		foreach(Transform t in Clouds)
		{
			// A cloud past x=-22 respawns at x 10 to 20 with a new size, alpha and speed.
			if(t.position.x<-22f)
			{
				newPos.x = Random.Range(10.0f,20.0f);
				newPos.y = Random.Range(0.0f,4.0f);
				t.transform.localPosition = newPos;
				InitClouds(t);
			}
		}
		tmp = Duck.transform.position;
		// At either bound the speed reverses and the duck faces the new way: a 180° Y turn at the
		// left edge (x<0) and 0 at the right.
		if(tmp.x>right_bound || tmp.x<left_bound)
		{
			duck_speed = duck_speed * -1.0f;
			float rotation = 0;
			if(tmp.x<0)
			{
				rotation = 180.0f;
			}
			Duck.transform.DORotate (new Vector3(0f,rotation,0f),0f, RotateMode.FastBeyond360);
		}
		tmp.x += duck_speed * Time.deltaTime;
		Duck.transform.position = tmp;
	}
	/// <summary>
	/// Kills the stored tweens before stopping the music so the delayed call can't restart the
	/// background track afterwards.
	/// </summary>
	public override void Release()
	{
		foreach(Tween tween in TweensToKill)
		{
			tween.Kill();
		}
		TweensToKill.Clear();
		AudioController.StopMusic (BackMusic);
		Label.DOLocalMoveY(2f,0.5f);
		CharacterSelectMenu.DOLocalMoveY(10f,0.5f);
		ModeSelectMenu.DOLocalMoveY(-8f,0.5f);
		Label.DOLocalMoveY(10f,0.5f);
	}	
}
