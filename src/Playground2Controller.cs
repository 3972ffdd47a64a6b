/*
 * Runs one race on a generated track: Init builds the ground from random segments, drops barriers
 * on flat stretches, places the riders and the start and finish flags, then drives the racing
 * riders one by one to staggered start spots. StartCountdown hands over to GazelleAnimation, and
 * once StartTheRace sets move, FixedUpdate pushes every rider each physics step. Process updates
 * weather, the speedometer, the progress bar and the worm and decoration props, and LateUpdate
 * eases the camera and scrolls the looping backgrounds. Finishers arrive through PlayerAtFinish,
 * and FinishTheRace completes the order and hands it to PrisesController. Release undoes Init's
 * per-race state, while the riders, backgrounds and barrier pool are built only on the first Init.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class Playground2Controller : BaseController {
	public static Playground2Controller Instance;
	/// <summary>
	/// Time of the previous accelerating tap; OnTap compares it with tapDelay to decide on a boost.
	/// </summary>
	private float lastTap = 0f;

	public LayerMask GroundLayer = 0;
	public LayerMask UI_Layer = 0;
	
	private bool tapMode = false;
	private bool move = false;
	private bool finish = false;
	private bool isInitiated = false;
	private bool pause = false;
	private bool showWorm = true;
	private bool showDecoration = true;
	private bool tapEnabled = true;
	private bool startDrive = false;

	public int playerID = 0;
	private int inactivePlayer = 0;
	/// <summary>
	/// Number of riders that sit out a race; with the value 1, players_order is one shorter than
	/// players and the human rider takes its last slot.
	/// </summary>
	private int inactiveCount = 1;
	private int ActiveBackground = 0;
	private int ActiveSprite = 0;
	private int PreviousSprite = 0;

	public int track_length = 30;
	
	private float AccDeltaTime;
	private float LeftBound;
	/// <summary>
	/// order_first is where the first rider stops before the start, order_shift moves each later
	/// rider's stop 1.5 units further left, and order_bound holds the stop of the rider now
	/// driving.
	/// </summary>
	private float order_first = 0;
	private float order_shift = -1.5f;
	private float order_bound = 0;
	/// <summary>
	/// Camera x at the previous MoveBackground call, so the difference there is the camera's step
	/// in one frame.
	/// </summary>
	private float secondPlanShift = 0;

	public float speed = 700f;
	private float GroundShift = 19.150f;
	private float secondPlanParallax = 2f;
	/// <summary>
	/// Camera distance between background sprite changes; see SpawnBackground.
	/// </summary>
	private float backChangeInterval = 30f;
	/// <summary>
	/// Largest difference in hit distance between the middle ray and each side ray for ScanLand to
	/// call the land flat.
	/// </summary>
	private float flatLandscape = 0.5f;
	private float scanWidth = 3f;
	private float scanHeight = 15f;
	private float minBarrierDist = 10f;
	private float maxBarrierDist = 20f;
	/// <summary>
	/// Two accelerating taps closer together than this many seconds count as a boost.
	/// </summary>
	private float tapDelay = 0.22f;
	private float BikeLights = 0;

	/// <summary>
	/// The camera stays camOffset.x ahead of the player, and camOffset.y below a player who rises
	/// above camOffset.y.
	/// </summary>
	private Vector2 camOffset = new Vector2 (4f, 2f);
	
	private PlayerParams[] players;
	/// <summary>
	/// Riders in the order they drive to the start line, with the human rider last.
	/// </summary>
	private int[] players_order;
	
	public List<int> finish_order = new List<int>();
	
	private float camPos = 0;
	/// <summary>
	/// Each rider's distance from the start flag, allocated on the first racing frame and passed to
	/// the scrollbar.
	/// </summary>
	private float[] buffer;
	
	/// <summary>
	/// Index into players_order of the rider now driving to the start: -1 before the first,
	/// players_order.Length once all have arrived.
	/// </summary>
	private int MovingPlayer = -1;
	private LayerMask Default_Cam_Layer;

	/// <summary>
	/// Scratch list shared by the decoration step in Process and by FinishTheRace.
	/// </summary>
	private List<int> tmpIntList = new List<int>();
    private List<Transform> Grounds = new List<Transform>();
	private List<Transform> WormPlaces = new List<Transform>();
	private List<Transform> DecorPlaces = new List<Transform>();
	private List<Transform> BarriersPool = new List<Transform>();
	private List<Tween> TweensToKill = new List<Tween>();

	/// <summary>
	/// tmpf carries MoveBackground's camera step into SpawnBackground.
	/// </summary>
	private float tmpf = 0;
	private Vector3 tmpv3 = Vector3.zero;
	private static Vector3 DefaultInstantiatePos = new Vector3(-10f, -10f, 0f);

	public int hour = 0;
	public float minutes = 0;

	public Camera Main_cam;

	public CameraClearFlags MainCamClearFlag = 0;
	public Collider2D[] ButtonsToDisable;
	public Transform PauseMenu;
	public Transform StartF;
	public Transform FinishF;
	public Transform BackgroundGroup;
	public Transform Worm;
	public Transform ActionCam;
	public Transform[] Backgrounds;

	private CameraClearFlags DefaultMainCamClearFlag = 0;
	private SpriteRenderer[] BackgroundRenderers;
	public Sprite[] BackgroundSprites;
	public PhysicsMaterial2D GroundMaterial;
	public DecorationController[] Decorations;
	public ButtonController pauseButton;
	private Animator WormAnim;
	 
	public Transform Speedometer;
	public Transform SpeedometerBody;
	public Transform JumpBtn;
	public GameObject GeorgePrefab;
	public GameObject[] FriendsPrefabs;
	public GameObject[] BarrierPrefab;
	public GameObject[] GroundItems;

	public AudioSource BackMusic;
	public AudioSource Sounds;
	private AudioClip intro;
	public AudioClip birds;
	public AudioClip crickets;
	public AudioClip rain;
	public AudioClip background;

	#region Private
	public void HideWorm() {
		WormAnim.SetTrigger("Hide");
	}
	public bool IsPaused() {
		return pause;
	}
	public bool RaceStarted() {
		return move;
	}
	public void EnableButtons(bool param) {
		for (var a = 0; a < ButtonsToDisable.Length; a++) {
			ButtonsToDisable[a].enabled = param;
		}
	}
	public void SwitchMode(bool param) {
		tapMode = param;
	}
	public bool GetMode() {
		return tapMode;
	}
	
	public override void Init() {
		WeatherController.Instance.Init();
		BikeLights = WeatherController.Instance.WeatherData.GetTrafficLights();
		TutorialController.Instance.ShowTutorial(5);
		// In tap mode the jump button slides up to y 3.2 and the speedometer body to x -3.2;
		// otherwise both slide back to 0.
		float value = (tapMode ? 3.2f : 0);
		JumpBtn.DOLocalMoveY(value, 1f).SetEase(Ease.OutExpo);
		SpeedometerBody.DOLocalMoveX(-value, 1f).SetEase(Ease.OutExpo);
		// The needle rests at 135 degrees, which is the zero-speed reading in Process.
		Speedometer.DOLocalRotate(Vector3.forward * 135, 0);
		if (!isInitiated) {
			BackgroundRenderers = new SpriteRenderer[Backgrounds.Length];
			Application.targetFrameRate = 30;
			isInitiated = true;
			pause = false;
			// Camera settings are saved only on the first Init, and Release restores them after
			// each race.
			DefaultMainCamClearFlag = Main_cam.clearFlags;
			Default_Cam_Layer.value = Main_cam.cullingMask;
			players = new PlayerParams[FriendsPrefabs.Length];
			for (var a = 0; a < FriendsPrefabs.Length; a++) {
				players[a] = CreateGameObject(FriendsPrefabs[a], true, DefaultInstantiatePos).GetComponent<PlayerParams>();
			}
			for (var a = 0; a < Backgrounds.Length; a++) {
				BackgroundRenderers[a] = Backgrounds[a].GetComponent<SpriteRenderer>();
			}
			WormAnim = Worm.gameObject.GetComponent<Animator>();
			for (var a = 0; a < track_length; a++) {
				BarriersPool.Add(CreateGameObject(BarrierPrefab[Random.Range(0, BarrierPrefab.Length)], true).transform);
				BarriersPool[BarriersPool.Count-1].gameObject.SetActive(false);
			}
		}
		PauseMenu.localPosition = Vector3.zero;
		// One rider is picked at random to sit out; if that is the human rider, the index moves
		// on, wrapping by players.Length - 1.
		inactivePlayer = Random.Range(0, players.Length);
		if (inactivePlayer == playerID) {
			inactivePlayer = (inactivePlayer + 1) % (players.Length - 1);
		}
		for (var a = 0; a < players.Length; a++) {
			var opponent = (a != playerID);
			var inactive = (a == inactivePlayer);
			players[a].Init(opponent, inactive);
		}
		ActiveBackground = 0;
		ActiveSprite = 0;
		// During the race the main camera draws only the UI layer, and the action camera is
		// switched on.
		Main_cam.cullingMask = UI_Layer.value;
		ActionCam.gameObject.SetActive(true);
		Main_cam.clearFlags = MainCamClearFlag;
		GenerateGround();
		// Barriers are parked 15 units left of the origin before GenerateBarriers moves the ones
		// it can place.
		foreach (var tmp in BarriersPool) {
			tmp.position = Vector3.left*15f;
		}
		BackgroundGroup.position = Vector3.down*(6.4f);
		// Background tiles are laid GroundShift apart, the first one GroundShift left of the
		// origin; SpawnBackground later moves the leftmost tile to the far end.
		var g = (GroundShift*(-1));
		for (var a = 0; a < Backgrounds.Length; a++) {
			Backgrounds[a].localPosition = Vector3.right*g;
			g += GroundShift;
		}
		// order_shift is negative, so order_first lies 6 units right of the screen's left edge,
		// and the start flag stands 1.2 units beyond it.
		order_first = GetScreen.left - order_shift*4;
		tmpv3.x = order_first + 1.2f;
		tmpv3.y = -2.5f;
		tmpv3.z = 0;
		StartF.position = tmpv3;
		// The finish flag stands on the second-to-last ground segment: with track_length 30 and
		// GroundShift 19.15, that is x 28 * 19.15 = 536.2.
		tmpv3.x = Grounds[Grounds.Count - 2].position.x;
		FinishF.position = tmpv3;
		ScrollbarController.Instance.Init(StartF.localPosition.x, FinishF.localPosition.x, inactivePlayer);
		GazelleAnimation.Instance.Init();
		FinishCaption.Instance.Init();
		PrisesController.Instance.Init();
		// Barriers need the ground and FinishF in place, because ScanLand casts onto the ground
		// and stops short of the finish.
		GenerateBarriers();

		// Opponents who race go in index order and the human rider goes last; for example, 5
		// riders with playerID 0 and inactivePlayer 2 give 1, 3, 4, 0.
		players_order = new int[players.Length-inactiveCount];
		var b = 0;
		for (var a = 0; a < players.Length; a++) {
			if (a != playerID && a != inactivePlayer) {
				players_order[b] = a;
				b++;
			}
		}
		players_order[players_order.Length-inactiveCount] = playerID;
		// MovingPlayer starts at -1 so that the first DriveToStart lands on slot 0.
		MovingPlayer = -1;
		DriveToStart();
		startDrive = true;
		tapEnabled = true;
		intro = birds;
		// Birds play by default; crickets replace them, and any thunder chance replaces both with
		// rain.
		if (WeatherController.Instance.WeatherData.GetCrickets()) {		
			intro = crickets;
		}
		if (WeatherController.Instance.WeatherData.GetThunderChance() > 0) {		
			intro = rain;
		}
		AudioController.PlayMusic(BackMusic, intro, true);
	}
	
	/// <summary>
	/// Collects the indices of decorations lying more than a screen width left of the action
	/// camera, which Process may then move ahead.
	/// </summary>
	private void GetDecoration(ref List<int> result) {
		result.Clear();
		for (var a = 0; a < Decorations.Length; a++) {
			LeftBound = ActionCam.position.x - GetScreen.width;
			if (Decorations[a].SeflTransform.position.x < LeftBound) {
				result.Add(a);
			}
		}
	}

	/// <summary>
	/// Three rays go down from result and from scanWidth to each side; the land counts as flat when
	/// both side distances are within flatLandscape of the middle one (for example 4.5, 4.2 and 3.9
	/// give 0.3 and 0.3). Otherwise result moves 1 unit right, updated in place, and the scan
	/// repeats until result.x + 20 reaches the finish flag.
	/// </summary>
	private bool ScanLand(ref Vector3 result) {
		var tmp = new Vector2();
		var buffer = new RaycastHit2D[3];

		buffer[1] = Physics2D.Raycast(result, -Vector2.up, scanHeight, GroundLayer);
		buffer[0] = Physics2D.Raycast(result + Vector3.left*scanWidth, -Vector2.up, scanHeight, GroundLayer);
		buffer[2] = Physics2D.Raycast(result + Vector3.right*scanWidth, -Vector2.up, scanHeight, GroundLayer);
		tmp.x = Mathf.Abs(buffer[1].distance - buffer[0].distance);
		tmp.y = Mathf.Abs(buffer[1].distance - buffer[2].distance);

		if (Mathf.Abs(tmp.x) < flatLandscape && Mathf.Abs(tmp.y) < flatLandscape) {
			return true;
		}
		result = result + Vector3.right;
		if (result.x + 20f < FinishF.position.x) {
			return ScanLand(ref result);
		}

		return false;
	}

	/// <summary>
	/// Barriers are laid left to right from 5 units past the screen's right edge, 10 to 20 units
	/// apart, each moved from y 6 to the first flat spot. Placement stops at the first barrier that
	/// finds no flat land or would stand within 10 units of the finish, and the loop leaves the
	/// remaining pool barriers untouched.
	/// </summary>
	private void GenerateBarriers() {
		tmpv3.y = 6f;
		tmpv3.x = GetScreen.right + 5f;
		tmpv3.z = 0;
		foreach (var a in BarriersPool) {
			tmpv3.x += Random.Range(minBarrierDist, maxBarrierDist);
			if (ScanLand(ref tmpv3)) {
				if (tmpv3.x + 10f < FinishF.position.x) {
					a.position = tmpv3;
					a.gameObject.SetActive(true);
				}
				else {
					break;
				}
			}
			else {
				break;
			}
		}
	}
	/// <summary>
	/// Builds track_length segments GroundShift apart from x 0. The first two and last two segments
	/// use GroundItems[0]; the others use a random item from index 1 on, and only those supply the
	/// "worm" and "decoration" anchor children.
	/// </summary>
	private void GenerateGround() {
		tmpv3.y = -6.4f;
		tmpv3.x = 0;
		tmpv3.z = 0;
		for (var a = 0; a < track_length; a++) {
			if (a < 2 || a > track_length-3) {
				Grounds.Add(CreateGameObject(GroundItems[0], true, tmpv3).transform);
			}
			else {
				Grounds.Add(CreateGameObject(GroundItems[Random.Range(1, GroundItems.Length)], true, tmpv3).transform);
				WormPlaces.Add(Grounds[a].FindChild("worm").transform);
				DecorPlaces.Add(Grounds[a].FindChild("decoration").transform);
			}
			tmpv3.x += GroundShift;
		}
		Grounds.TrimExcess();
	}
	
	/// <summary>
	/// Moves to the next rider in players_order and sets the x it must reach; with order_first at
	/// 10, MovingPlayer 2 stops at 10 - 1.5 * 2 = 7. After the last rider arrives, the countdown
	/// starts half a second later through a tween kept in TweensToKill, so Release can kill it.
	/// </summary>
	private void DriveToStart() {
		if (MovingPlayer < players_order.Length) {
			MovingPlayer++;
			order_bound = order_first + order_shift * MovingPlayer;
			if (MovingPlayer >= players_order.Length) {
				TweensToKill.Add(DOVirtual.DelayedCall (0.5f, () => { StartCountdown(); } ));
			}
		}
	}
	
	private void StartCountdown() {
		GazelleAnimation.Instance.StartCountdown();
	}
	
	/// <summary>
	/// Ends the drive-in, lets every rider move, and switches the music from the intro to the race
	/// loop.
	/// </summary>
	public void StartTheRace() {
		move = true;
		startDrive = false;
		AudioController.PlayMusic(BackMusic, background, true);
	}
	
	/// <summary>
	/// Records up to four finishers. The race ends as soon as the human rider crosses, or at the
	/// next crossing once four are recorded, and calls are ignored after finish is set.
	/// </summary>
	public void PlayerAtFinish(int id) {
		if (!finish) {
			if (finish_order.Count < 4) {
				finish_order.Add(id);
				if (id == playerID) {
					FinishTheRace();
				}
			}
			else {
				FinishTheRace();
			}
		}
	}
	public bool IsRaceStarted() {
		return !startDrive;
	}
	
	/// <summary>
	/// Completes finish_order to four places from riders who have not finished and are not sitting
	/// out, so the remaining places follow track position.
	/// </summary>
	public void FinishTheRace() {
		move = false;
		finish = true;

		if (finish_order.Count < 4) {
			tmpIntList.Clear();
			for (var a = 0; a < players.Length; a++) {
				if (!finish_order.Contains(a) && a != inactivePlayer) {
					tmpIntList.Add(a);
				}
			}
			// Each pass takes the remaining rider with the largest x; on a tie the earlier one in
			// the list wins.
			while (finish_order.Count < 4) {
				var maxValuePlayer = 0;
				for (var a = 0; a < tmpIntList.Count; a++) {
					if (players[tmpIntList[a]].playerTransform.position.x > players[tmpIntList[maxValuePlayer]].playerTransform.position.x) {
						maxValuePlayer = a;
					}
				}
				finish_order.Add(tmpIntList[maxValuePlayer]);
				tmpIntList.RemoveAt(maxValuePlayer);
			}
		}
		PrisesController.Instance.TimeToGivePrises(ref finish_order);
	}

	/// <summary>
	/// Applies a light level to every racing rider, but only when it differs from the last level
	/// applied.
	/// </summary>
	private void SetBikeLights(float lights) {
		if (BikeLights != lights) {
			BikeLights = lights;
			foreach (var player in players) {
				if (!player.inactive) {
					player.SetBikeLights(BikeLights);
				}
			}
		}
	}
	#endregion

	#region Update / FixedUpdate
	/// <summary>
	/// Per-frame update, skipped entirely while paused.
	/// </summary>
	public override void Process() {
		if (!pause) {
			WeatherController.Instance.Process();
			if (startDrive) {
				// During the drive-in, only the rider now driving gets its update.
				if (MovingPlayer < players_order.Length) {
					players[GetMovingPlayer()].Process();
				}
			}
			else {
				SetBikeLights(WeatherController.Instance.WeatherData.GetTrafficLights());
				// The needle angle is 135 - v / maxSpeed * 270: 135 degrees at rest, 0 at half of
				// maxSpeed and -135 at maxSpeed.
				Speedometer.DOLocalRotate(Vector3.forward * (135 - (players[playerID].rigidbody_component.velocity.x / players[playerID].maxSpeed * 270)), 0);
			}
			if (move) {
				for (var a = 0; a < players.Length; a++) {
					players[a].Process();
				}
				if (buffer == null) {
					buffer = new float[players.Length];
				}
				for (var a = 0; a < buffer.Length; a++) {
					buffer[a] = (players[a].playerTransform.localPosition.x - StartF.localPosition.x);
				}
				ScrollbarController.Instance.UpdatePositions(ref buffer);	
				// After the worm is placed, each frame has a 2 in 10 chance to allow another
				// placement.
				if (!showWorm && Random.Range(0, 10) < 2) {
					showWorm = true;
				}
				if (showWorm) {
					// The worm is moved only once it is more than a screen width behind the
					// camera. It goes to the first worm anchor lying in the 3 units just left of
					// camera x + width / 2, and that anchor is removed so it is used only once.
					if (Worm.position.x < ActionCam.position.x - GetScreen.width) {
						LeftBound = ActionCam.position.x + GetScreen.width/2 - 3;
						for (var a = 0; a < WormPlaces.Count; a++) {
							if (WormPlaces[a].position.x > LeftBound) {
								if (WormPlaces[a].position.x < LeftBound + 3) {
									WormAnim.SetTrigger("Animate");
									Worm.position = WormPlaces[a].position;
									showWorm = false;
									WormPlaces.RemoveAt(a);
									break;
								}
							}
						}
					}	
				}
				if (!showDecoration && Random.Range(0, 10) < 2) {
					showDecoration = true;
				}
				// One passed decoration, chosen at random, moves to the first anchor between 0.6
				// screen widths and 0.6 widths + 5 units ahead of the camera, and that anchor is
				// dropped.
				if (showDecoration) {
					GetDecoration(ref tmpIntList);
					if (tmpIntList.Count > 0) {
						LeftBound = ActionCam.position.x + GetScreen.width*0.6f;
						for (var a = 0; a < DecorPlaces.Count; a++) {
							if (DecorPlaces[a].position.x > LeftBound) {
								if(DecorPlaces[a].position.x < LeftBound + 5) {
									Decorations[tmpIntList[Random.Range(0, tmpIntList.Count)]].Reposition(DecorPlaces[a].position);
									showDecoration = false;
									DecorPlaces.RemoveAt(a);
									break;
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Runs after the frame's physics steps: during the race it eases the camera, then clears
	/// AccDeltaTime so the next easing uses only the fixed time summed since then.
	/// </summary>
	public void LateUpdate() {
		if (move) {
			MoveCamera(players[playerID].playerTransform.position);
			AccDeltaTime = 0;
		}
		// During the drive-in, once the current rider reaches its stop, its lights take the
		// current level and the next rider sets off.
		if (startDrive && MovingPlayer < players_order.Length && players[players_order[MovingPlayer]].playerTransform.position.x >= order_bound) {
			players[players_order[MovingPlayer]].SetBikeLights(BikeLights);
			DriveToStart();
		}
	}

	/// <summary>
	/// Gives speed to the rider at PlayerToMove, or to every rider for -1, and 0 to the rest; an
	/// index that matches no rider, such as players.Length from GetMovingPlayer, stops them all.
	/// </summary>
	private void MovePlayers(int PlayerToMove = -1) {
		for (var a = 0; a < players.Length; a++) {
			var velocity = (PlayerToMove == a || PlayerToMove == -1) ? speed : 0;
			players[a].Move(velocity);
		}
	}

	/// <summary>
	/// During the race every rider is pushed and the fixed time is summed for the camera; during
	/// the drive-in only the current rider is pushed.
	/// </summary>
	public void FixedUpdate() {
		if (self.activeInHierarchy && move) {
			MovePlayers();
			AccDeltaTime += Time.fixedDeltaTime;
		}
		if (startDrive) {
			MovePlayers(GetMovingPlayer());
		}
	}

	private int GetMovingPlayer() {
		if (MovingPlayer < players_order.Length) {
			return players_order[MovingPlayer];
		}
		return players.Length;
	}

	/// <summary>
	/// The camera follows only once the player is right of x -4. Its target x is the player's x +
	/// 4, and its target y is the player's y - 2 above 2, else 0; the lerp factor is AccDeltaTime *
	/// 3, so one 0.02 s step covers 6 percent of the gap.
	/// </summary>
	private void MoveCamera(Vector2 offset) {
		tmpv3 = ActionCam.position;
		if (players[playerID].playerTransform.position.x > (camOffset.x * -1f)) {
			tmpv3.x = offset.x + camOffset.x;
			if (players[playerID].playerTransform.position.y > camOffset.y) {
				tmpv3.y = offset.y - camOffset.y;
			}
			else {
				tmpv3.y = 0;
			}
			ActionCam.position = Vector3.Lerp (ActionCam.position, tmpv3, AccDeltaTime*3f);
			MoveBackground();
		}
	}

	/// <summary>
	/// Parallax: the background group shifts left by the camera step * secondPlanParallax *
	/// AccDeltaTime, so a 0.5 step after 0.02 s gives 0.5 * 2 * 0.02 = 0.02 units.
	/// </summary>
	private void MoveBackground() {
		tmpf = ActionCam.position.x - secondPlanShift;
		if (tmpf > 0) {
			tmpv3 = BackgroundGroup.position;
			tmpv3.x -= (tmpf*secondPlanParallax*AccDeltaTime);
			BackgroundGroup.position = tmpv3;
		}
		secondPlanShift = ActionCam.position.x;
		SpawnBackground();
	}
	#endregion

	private void SpriteChange() {
		ActiveSprite = Random.Range(0, BackgroundSprites.Length);
	}

	/// <summary>
	/// Tiles are recycled in a loop: when the tile at ActiveBackground is a screen width behind the
	/// camera, it jumps forward by GroundShift times the tile count, takes the chosen sprite, and
	/// the next tile becomes the one to watch.
	/// </summary>
	private void SpawnBackground() {
		LeftBound = ActionCam.position.x - GetScreen.width;
		if (Backgrounds[ActiveBackground].position.x < LeftBound) {
			tmpv3 = Backgrounds[ActiveBackground].localPosition;
			tmpv3.x += (GroundShift*(Backgrounds.Length));
			Backgrounds[ActiveBackground].localPosition = tmpv3;
			BackgroundRenderers[ActiveBackground].sprite = BackgroundSprites[ActiveSprite];
			ActiveBackground = (ActiveBackground + 1) % Backgrounds.Length;
		}
		// Fires when the camera has just crossed a multiple of backChangeInterval: moving from
		// 59.8 to 60.1 gives tmpf 0.3, and 60.1 % 30 = 0.1 < 0.3. The new sprite appears on the
		// next recycled tile.
		if (ActionCam.position.x % backChangeInterval < tmpf) {
			if (ActionCam.position.x > 0) {
				SpriteChange();
			}
		}
	}

	/// <summary>
	/// A tap after the podium congratulation leaves for the menu; otherwise taps act only while
	/// racing, unpaused and enabled.
	/// </summary>
	public void OnTap(Vector3 position, bool jump = false) {
		if (PrisesController.Instance.CongratulationsFinished()) {
			GameManager.Instance.LayoutTransition(GameManager.Scenes.Menu);
		}
		else if (move && !pause && tapEnabled) {
			// The worm's position is taken relative to the camera's x and y before it is compared
			// with the tap.
			if (Vector3.Distance(position, Worm.position - (ActionCam.position - Vector3.forward * ActionCam.position.z)) < 10.11) {
				WormAnim.SetTrigger("Animate");
			}
			// Outside tap mode every tap jumps; in tap mode the caller's jump flag decides.
			jump = tapMode ? jump : true;
			if (!jump) {
				// Taps at 1.00 s and 1.15 s are 0.15 s apart, under 0.22, so the second one
				// boosts.
				var boost = (Time.time - lastTap) < tapDelay;
				players[playerID].ModifyMotorTorque(0.06f, boost);
				lastTap = Time.time;
			}
			else {
				players[playerID].Jump(position.x);
			}
		}
	}

	public void OnEsc() {
		pauseButton.PauseButton();
	}

	public void EnablePause(bool param, bool showMenu) {
		pause = param;
		if (showMenu) {
			ShowPauseMenu();
		}
		GameManager.Instance.Pause(param);
	}
	private void ShowPauseMenu() {
		// Tweens created while paused run independently of Time.timeScale. The menu slides to y
		// -3.7 when paused and back to 0 otherwise, and any slide still running is killed first.
		DOTween.defaultTimeScaleIndependent = IsPaused();
		if (IsPaused()) {
			tmpv3.y = -3.7f;
		}
		else {
			tmpv3.y = 0;
		}
		PauseMenu.DOKill();
		PauseMenu.DOLocalMoveY(tmpv3.y, 0.5f).SetEase(Ease.OutSine);
	}

	public void OnPausePressed() {
		EnablePause(!IsPaused(), true);
	}

	private void Awake() {
		Instance = this;
	}

	/// <summary>
	/// Instantiates obj under this controller's object at pos, or at the prefab's own position when
	/// defaultPos is false.
	/// </summary>
	private GameObject CreateGameObject(GameObject obj, bool defaultPos = true, Vector3 pos = default(Vector3)) {
		if (!defaultPos) {
			pos = obj.transform.position;
		}
		var tmp = Instantiate(obj, pos, Quaternion.identity) as GameObject;
		tmp.transform.SetParent(this.self.transform);
		return tmp;
	}

	public float GetPlayersPosX() {
		return players[playerID].playerTransform.position.x;
	}
	/// <summary>
	/// Undoes Init's per-race state: kills pending tweens, unpauses, restores the camera, destroys
	/// the ground and its anchors, parks the worm and decorations at x -15, and releases the
	/// riders, scrollbar and podium.
	/// </summary>
	public override void Release() {
		TutorialController.Instance.Release();
		foreach (Tween tmp in TweensToKill) {
			tmp.Kill();
		}
		TweensToKill.Clear();
		EnableButtons(true);
		// Unpausing goes through the pause button.
		if (pause) {
			pauseButton.PauseButton();
		}
		Main_cam.clearFlags = DefaultMainCamClearFlag;
		Main_cam.cullingMask = Default_Cam_Layer.value;
		move = false;
		finish = false;
		tapEnabled = true;
		tmpv3 = ActionCam.position;
		tmpv3.x = 0;
		tmpv3.y = 0;
		ActionCam.position = tmpv3;
		ActionCam.gameObject.SetActive(false);
		foreach (var tmp in Grounds) {
			Destroy(tmp.gameObject);
		}
		Grounds.Clear();
		WormPlaces.Clear();
		finish_order.Clear();
		Worm.position = Vector3.left*15f;
		foreach (var tmp in Decorations) {
			tmp.SeflTransform.position = Vector3.left*15f;
		}
		DecorPlaces.Clear();
		foreach (var tmp in players) {
			tmp.Release();
		}
		ScrollbarController.Instance.Release();
		PrisesController.Instance.Release();
	}
}
