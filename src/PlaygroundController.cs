/*
 * Runs the gameplay of the riding level. Each Process call checks the wheels against the ground,
 * scrolls three parallax layers, barriers and stars to the left, and spawns new barriers and stars
 * ahead of the last ones placed. Pieces at or left of x = -12 are treated as free for reuse. Taps
 * become single or double jumps, and BarrierDetected either counts a star or calls TakeLife,
 * ending the run and showing the AchievementsController screen when that returns true. The scratch
 * fields tmp and tmpB are shared by several methods, so each reads them only after setting them
 * itself.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;

public partial class PlaygroundController : BaseController {

    #region Self Controllers
    /// <summary>
    /// Set in Awake so the input classes can reach the running level; the last instance to wake
    /// replaces any earlier one.
    /// </summary>
    public static PlaygroundController Instance;
    #endregion

    #region Public to configure
    /// <summary>
    /// FirstPlan, SecondPlan and ThirdPlan each need at least two transforms, because the scrolling
    /// code only uses elements 0 and 1 and moves whichever one leaves the screen after the other.
    /// </summary>
    public Transform[] FirstPlan;
    public Transform[] SecondPlan;
    public Transform[] ThirdPlan;
    /// <summary>
    /// Life icons are shown and hidden by scale. Release sets all of them to zero, and the
    /// animations index 1, 2 and lifes_count, so the array needs at least three entries.
    /// </summary>
    public Transform[] Lifes;
    /// <summary>
    /// Base scroll speed. IncreaseSpeed raises it, and the barrier and star spacing both scale with
    /// velocity/10.
    /// </summary>
    public float velocity = 10.0f;
    /// <summary>
    /// Passed to AddForce as an upward force rather than a height in units; doubleJumpHeight is
    /// applied after the vertical speed has been zeroed.
    /// </summary>
    public float jumpHeight;
    public float doubleJumpHeight;
    /// <summary>
    /// Every multiple of this count asks AchievementsController to open a character; with 30, star
    /// 30 asks for index 0 and star 60 for index 1.
    /// </summary>
    public int starsToOpenCharacter = 30;

    public Collider2D[] ButtonsToDisable;

    public Color col;
    public Transform PauseMenu;

    public Transform StarSprite;

    #endregion

    #region Private members

    private float landPos = -3.3f; //final y-position

    //получение препятствия
    private float minBarrierInterval = 18;
    private float maxBarrierInterval = 30;

    //появление звезд
    private float minStarsInterval = 0.50f;
    private float maxStarsInterval = 3.0f;

    //управление скоростью
    private float minVelocity = 10;
    private float maxVelocity = 26;
    /// <summary>
    /// Added once per speed-up step. The speedometer shows velocity * 2, so each step adds 1 km/h
    /// to the label.
    /// </summary>
    private float velocityShift = 0.5f;

    /// <summary>
    /// Width of one scenery tile. The trailing tile sits this far from the leading one, and a tile
    /// left of -GroundShift is recycled.
    /// </summary>
    private float GroundShift = 19.1f;

    private float groundCheckLength = 0.4f;

    /// <summary>
    /// Distance between speed increases, tested in Process against (distance + 1) % SpeedUpStep.
    /// </summary>
    private int SpeedUpStep = 100;

    private float defaultMenuPos;

    /// <summary>
    /// Stars made for the pool; enough to fill the screen at the closest spacing.
    /// </summary>
    private int starsPoolSize = 30;

    #endregion

    #region Private properties

    /// <summary>
    /// Barriers in spawn order. MoveBarriers removes only the front one, and only once it has
    /// passed x = -12.
    /// </summary>
    public Queue<Transform> ActiveBarriers;
    /// <summary>
    /// Pool that StarsSpawn draws from; Release refills it with every star parked off-screen.
    /// </summary>
    public Queue<Transform> InactiveStars;

    /// <summary>
    /// The next barrier or star is spawned only once the most recent one has moved far enough left,
    /// and the new piece's x is computed from that piece's x.
    /// </summary>
    private Transform lastBarrier;
    private Transform lastStar;

    private SpriteRenderer StarSR;

    public SpriteRenderer[] FirstPlanSR;
    public SpriteRenderer[] SecondPlanSR;
    public SpriteRenderer[] ObjectsToFade;
    private SpriteRenderer[] backgrounds;
    private SpriteRenderer[] playerSRs;

    private List<Transform> stars;
    /// <summary>
    /// Barrier pool grouped in lists. AreBarriersAvailable addresses each barrier by a Vector2 of
    /// (list index, item index).
    /// </summary>
    private List<List<Transform>> barriers;

    public Sprite[] FirstPlanSprites;
    public Sprite[] SecondPlanSprites;

    /// <summary>
    /// Multiplier for the pedal animation speed: CheckIfGrounded sets it to 1 on the ground and 0
    /// in the air.
    /// </summary>
    private float pedalsInAir = 1;

    public LayerMask GroundLayer;

    /// <summary>
    /// Starts true, so nothing scrolls until EnablePause(false, ...) is called.
    /// </summary>
    private bool pause = true;
    /// <summary>
    /// Cleared after a double jump and set again only on landing, so there are at most two jumps
    /// per airtime.
    /// </summary>
    private bool jump = true;

    private bool tmpB;

    private int HighScore;
    private int starsCollected;

    private float newBarrierPointX;
    private float screenRightBound;

    private int lifes_count;

    public GameObject peppaPrefab;
    public GameObject starPrefab;

    public List<GameObject> barriersPrefab;

    private GameObject player;
    private GameObject wheel;
    private GameObject enemy;
    private GameObject background;

    private Animator anim_tmp;

    private PlayerProperties playerProperties;

    public ButtonController pauseButton;
    public ButtonController musicButton;
    public ButtonController soundsButton;
    public Text StarsLabel;

    private Vector3 savedPlayerSpeed;
    /// <summary>
    /// Shared scratch vector. MoveTransform writes into it, ShowPauseMenu uses its y, and the
    /// scenery code reads it straight after setting it.
    /// </summary>
    private Vector3 tmp;

    public Text Speedometer;
    public Text DistanceLabel;
    public Text HighScoreLabel;
    public Text YourScoreLabel;

    /// <summary>
    /// Vertical step toward the next star. It flips to -1.1 once the last star is above 2.5 and
    /// back to 1.1 once it is below -1, so the stars wander up and down.
    /// </summary>
    private float starsShift = 1.1f;

    /// <summary>
    /// Must be true, along with not paused and not game over, for the level to scroll and spawn
    /// barriers.
    /// </summary>
    public bool move;
    private bool initiated = false;
    private bool gameOver;
    /// <summary>
    /// When true, Process shows the carrier screen on its next call and then clears the flag.
    /// </summary>
    private bool carrier;

    private bool onTheGround;
    private bool doubleJump;
    /// <summary>
    /// Latch so that the speed rises only once while distance stays inside the window near a
    /// SpeedUpStep mark.
    /// </summary>
    private bool speedIncreased;

    /// <summary>
    /// Grows by velocity * 0.4 * smoothed frame time on each Process call.
    /// </summary>
    private float distance;

    private float AccDeltaTime;

    #endregion

    #region SOUNDS
    public AudioSource BackMusic;
    public AudioSource BarrierSounds;
    public AudioSource PlayerSounds;
    public AudioSource BikeSounds;
    public AudioClip[] Music;
    public AudioClip Jump1;
    public AudioClip Jump2;
    public AudioClip BikeChain;
    public AudioClip PeppaHit;

    private Sequence playerFade;
    #endregion
    void Awake() {
        Instance = this;
    }

    /// <summary>
    /// Instantiates obj under this level's root. With defaultPos false, the prefab's own position
    /// replaces pos, which defaults to the origin.
    /// </summary>
    private GameObject CreateGameObject (GameObject obj, bool defaultPos = true, Vector3 pos = new Vector3()) {
        if (!defaultPos)
            pos = obj.transform.position;

        GameObject tmp = Instantiate(obj, pos, Quaternion.identity) as GameObject;
        tmp.transform.SetParent(self.transform);
        return tmp;
    }

    /// <summary>
    /// The ground check runs first, so the pedal speed and the jump flags reflect this frame before
    /// anything moves.
    /// </summary>
    public override void Process()
    {
        CheckIfGrounded();
        //Trees parallax moving
        AccDeltaTime = Time.smoothDeltaTime;
        if (this.self.activeInHierarchy)
        {
            // Stays 0 while paused, after game over or while move is false; the scenery and
            // barriers then stand still, but StarsSpawn is still called.
            float Velocity = 0;
            // Peppa Moving
            if (!this.pause && !gameOver && move)
            {
                Velocity = velocity;

                GetBarrier();
            }

            if(!pause && !BikeSounds.isPlaying)
                AudioController.PlayStream(BikeSounds, BikeChain, true);

            PeppaMove(Velocity);
            if (carrier)
            {
                ShowCarrierScreen();
                carrier = false;
            }
        }

        // Fires on the frame that distance passes just under a multiple of SpeedUpStep: with 100,
        // a distance of 99.02 gives 100.02 % 100 = 0.02, less than one frame's travel.
        if ((distance + 1) % SpeedUpStep < velocity * 0.4f * AccDeltaTime) {
            if (!speedIncreased) {
                IncreaseSpeed();
                speedIncreased = true;
            }
        }
        else
            speedIncreased = false;
    }

    /// <summary>
    /// Builds the player and the star and barrier pools the first time (a list of
    /// BarrierController.frequency copies per barrier prefab), then starts a fresh run: speed,
    /// distance, stars and lives reset, every pooled piece parked left of x = -12, and a first
    /// barrier and star placed at the right edge of the screen.
    /// </summary>
    public override void Init()
    {
        if (!initiated)
        {
            initiated = true;
            player = CreateGameObject(peppaPrefab, false);
            playerProperties = player.GetComponent<PlayerProperties>();
            StarSR = StarSprite.GetComponent<SpriteRenderer>();
            ActiveBarriers = new Queue<Transform>();
            InactiveStars = new Queue<Transform>();
            stars = new List<Transform>();
            for (int i = 0; i < starsPoolSize; i++)
                stars.Add(CreateGameObject(starPrefab, false).transform);
            barriers = new List<List<Transform>>();
            foreach (GameObject prefab in barriersPrefab)
            {
                List<Transform> copies = new List<Transform>();
                for (int i = 0; i < Mathf.Max(1, prefab.GetComponent<BarrierController>().frequency); i++)
                    copies.Add(CreateGameObject(prefab, false).transform);
                barriers.Add(copies);
            }
        }

        velocity = minVelocity;
        Speedometer.text = " speed: " + velocity * 2 + "km/h";
        distance = 0;
        starsCollected = 0;
        StarsLabel.text = "" + starsCollected;
        HighScore = PlayerPrefs.GetInt("HighScore", 0);
        lifes_count = 3;
        Lifes[0].localScale = Vector3.one;
        ShowLifesAnimation();
        gameOver = false;
        move = true;
        EnableButtons(true);
        screenRightBound = GetScreen.right;

        ActiveBarriers.Clear();
        foreach (List<Transform> copies in barriers)
        {
            foreach (Transform t in copies)
            {
                t.position = new Vector3(-12.5f, t.position.y);
                t.gameObject.SetActive(false);
            }
        }
        InactiveStars.Clear();
        foreach (Transform t in stars)
        {
            t.position = new Vector3(-12.5f, t.position.y);
            t.GetComponent<BarrierController>().Deactivate(true);
            InactiveStars.Enqueue(t);
        }
        List<Vector2> availableIndexes = new List<Vector2>();
        AreBarriersAvailable(ref availableIndexes);
        Vector2 first = availableIndexes[Random.Range(0, availableIndexes.Count)];
        BarrierSpawn(barriers[(int)first.x][(int)first.y], screenRightBound);
        lastStar = InactiveStars.Dequeue();
        lastStar.position = new Vector3(screenRightBound, 0);
        lastStar.localScale = Vector3.one;
        lastStar.GetComponent<BarrierController>().Deactivate(false);

        PauseMenu.localPosition = Vector3.zero;
        AchievementsController.Instance.Init();
        musicButton.Init();
        soundsButton.Init();
        AudioController.PlayMusic(BackMusic, Music[Random.Range(0, Music.Length)], true);
    }

    /// <summary>
    /// Takes one life and hides its icon (lifes_count is then the icon's index: 2, 1, 0); true
    /// when none is left.
    /// </summary>
    private bool TakeLife()
    {
        lifes_count--;
        HideLifeAnimation();
        return lifes_count <= 0;
    }

    /// <summary>
    /// Resets the level for reuse: hides the life icons, empties the barrier queue, zeroes the star
    /// count, returns all stars to the pool and stops the music.
    /// </summary>
    public override void Release()
    {
        // KillAll stops every DOTween tween in the app, not only this level's.
        DOTween.KillAll();

        foreach (Transform life in Lifes) {
            life.localScale = Vector3.zero;
        }
        ActiveBarriers.Clear();
        starsCollected = 0;
        StarsLabel.text = "" + starsCollected;
        InactiveStars.Clear ();
        foreach (Transform t in stars)
        {
            tmp = t.position;
            // x = -12.5 lies left of the -12 line, so MoveStars leaves these stars in place until
            // they are respawned.
            tmp.x = -12.5f;
            t.position = tmp;
            InactiveStars.Enqueue(t);
        }
        AchievementsController.Instance.Release();
        AudioController.StopMusic(BackMusic);
    }

    /// <summary>
    /// position is the tap's x, which sets the spin direction of a double jump. While the
    /// achievements screen is up, a tap closes it instead of jumping.
    /// </summary>
    public void OnTap(float position)
    {
        if (!AchievementsController.Instance.ScreenShown) {
            PeppaJump (position);
        } else {
            AchievementsController.Instance.ExitScreen();
        }
    }


    public void OnEsc() {
        if (!AchievementsController.Instance.ScreenShown) {
            pauseButton.PauseButton();
        } else
            AchievementsController.Instance.ExitScreen();
    }

    /// <summary>
    /// Ignored after game over, when pause has already been forced on.
    /// </summary>
    public void OnPausePressed () {
        if (!gameOver)
            EnablePause(!IsPaused(), true);
    }
	
	
    /// <summary>
    /// Any tag other than "Star" costs a life through TakeLife. When that returns true, the run
    /// ends: the game pauses, the listed buttons are disabled, barrier and star animations freeze,
    /// and the result screen learns whether a new high score was saved.
    /// </summary>
    public void BarrierDetected(string _tag){
        if (!_tag.Equals ("Star"))
        {
            //Playsound hit!
            AudioController.PlaySound(PeppaHit, Vector3.zero);
            if (TakeLife()) {
                gameOver = true;
                pause = true;
                EnableButtons(false);
                PauseAnimations(true);
                AchievementsController.Instance.ShowScreen(gameOver, UpdateScores());
            }
        }
        else
        {
            starsCollected++;
            StarsLabel.text = "" + starsCollected;
            // The star icon flashes only when the count is an exact multiple of
            // starsToOpenCharacter and CharacterOpened returns true for that index.
            if(starsCollected > 0 && starsCollected % starsToOpenCharacter == 0 && AchievementsController.Instance.CharacterOpened(starsCollected/starsToOpenCharacter - 1))
            {
                Sequence StarRainbow = DOTween.Sequence ();
                StarRainbow.Append(
                    StarSR.DOColor(col, 0.5f)
                          .SetEase(Ease.InOutCirc)
                );
                StarRainbow.Append (
                    StarSR.DOColor(Color.white, 0.5f)
                          .SetEase(Ease.InOutCirc)
                );
                // Five loops of the tint-and-back pair, each loop lasting one second.
                StarRainbow.SetLoops(5);
            }
        }
    }

	/// <summary>
	/// The player counts as grounded if a ray from any wheel hits GroundLayer. A miss returns a hit
	/// with distance 0, which the &gt; 0 test treats as no ground. Landing from the air re-arms the
	/// jump and clears doubleJump.
	/// </summary>
	public void CheckIfGrounded()
	{
        tmpB = false;
        foreach(Transform transform in playerProperties.Wheels)
        {
            Debug.DrawRay(transform.position, -Vector2.up * groundCheckLength, Color.red);
            tmpB = tmpB || Physics2D.Raycast(transform.position, -Vector2.up, groundCheckLength, GroundLayer).distance > 0;
        }
        if (!onTheGround && tmpB) {
            jump = true;
            doubleJump = false;
        }
        onTheGround = tmpB;
        pedalsInAir = onTheGround ? 1 : 0;
	}
    
    public bool IsPaused(){
		return pause;
	}

    private int GetLifes () {
        return lifes_count;
    }

    /// <summary>
    /// Writes both score labels. When the star count beats the stored high score, it saves the new
    /// score to PlayerPrefs under "HighScore" and returns true; a tie returns false.
    /// </summary>
    public bool UpdateScores () {
        bool returned = false;
        YourScoreLabel.text = "Your score\n" + starsCollected;
        if (starsCollected > HighScore) {
            HighScore = starsCollected;
            PlayerPrefs.SetInt ("HighScore", HighScore);
            PlayerPrefs.Save ();
            returned = true;
        }
        HighScoreLabel.text = "High score\n" + HighScore;
        return returned;
    }

    public void EnableButtons(bool param) {
        for (int i = 0; i < ButtonsToDisable.Length; i++)
            ButtonsToDisable[i].enabled = param;
    }

    private void ShowPauseMenu() {
        // While paused, new tweens ignore Time.timeScale. The menu slides to local y -3.7 when
        // paused and back to 0 otherwise, and the star sprite's collider is off while paused.
        DOTween.defaultTimeScaleIndependent = pause;
        tmp.y = pause ? -3.7f : 0;
        StarSprite.collider2D.enabled = !pause;
        // Kills any running menu tween first, so that quick toggles do not fight each other.
        DOTween.Kill(PauseMenu);
        PauseMenu.DOLocalMoveY(tmp.y, 0.50f)
                 .SetEase(Ease.OutSine);
    }

    public void ShowCarrierScreen() {
        AchievementsController.Instance.ShowScreen(false, false);
    }

    /// <summary>
    /// Every active barrier and every star must carry a BarrierController.
    /// </summary>
    private void PauseAnimations(bool pause_param) {
        foreach (Transform bar in ActiveBarriers)
        {
            bar.GetComponent<BarrierController>().PauseAnimation(pause_param);
        }
        foreach (Transform star in stars) {
            star.GetComponent<BarrierController>().PauseAnimation(pause_param);
        }
    }

    /// <summary>
    /// Updates the local flag and GameManager together; with showMenu false, the state changes
    /// without moving the menu.
    /// </summary>
    public void EnablePause(bool param, bool showMenu = false)
    {
        pause = param;
        GameManager.Instance.Pause(param);
        if(showMenu)
            ShowPauseMenu();
    }

    /// <summary>
    /// Starting from 10, it takes 32 steps to reach 26. After that, the label still refreshes but
    /// the speed stays the same.
    /// </summary>
    public void IncreaseSpeed () {
        if (velocity < maxVelocity)
            velocity += velocityShift;
        Speedometer.text = " speed: " + velocity * 2 + "km/h";
    }

	//Move Peppa
	void PeppaMove(float velocity)
    {
        // Wheel speed follows the scroll speed, and pedalsInAir stops the pedals while the player
        // is in the air.
        playerProperties.WheelsAnim.speed = velocity * 1.2f;
        playerProperties.PedalsAnim.speed = velocity * 0.8f * pedalsInAir;
        // Parallax factors: near scenery 0.7, far scenery 0.4 and clouds 0.15. Barriers, stars and
        // distance all use 0.4.
        MoveBackground (velocity, 0.7f, FirstPlan, FirstPlanSR, FirstPlanSprites);
		MoveBackground (velocity, 0.4f, SecondPlan, SecondPlanSR, SecondPlanSprites);
        MoveClouds (velocity, 0.15f, ThirdPlan);
        MoveBarriers (velocity, 0.4f);
        distance+= velocity * 0.4f * AccDeltaTime;
        MoveStars(velocity, 0.4f);
        StarsSpawn();
    }

    /// <summary>
    /// The first tap from the ground pushes up by jumpHeight and arms doubleJump. A second tap
    /// zeroes the velocity, pushes up by doubleJumpHeight and spins the player a full turn (-360
    /// degrees for a positive xPos). It then disarms both flags until CheckIfGrounded sees a
    /// landing.
    /// </summary>
    public void PeppaJump(float xPos)
    {
        if (!pause)
        {
            if (onTheGround || doubleJump)
            {
                if (jump)
                {
                    if (!doubleJump)
                    {
                        player.rigidbody2D.AddForce(new Vector2(0, jumpHeight));
                        doubleJump = true;
                        AudioController.PlaySound(Jump1, Vector3.zero);
                    }
                    else
                    {
                        float side = xPos > 0.0f ? -360.0f : 360.0f;
                        playerProperties.MouthProperties.PlayJumpAnimation();
                        // Zeroing the velocity first makes the second jump's height independent of
                        // how fast the player was rising or falling.
                        player.rigidbody2D.velocity = new Vector2(0, 0);
                        player.rigidbody2D.AddForce(new Vector2(0, doubleJumpHeight));
                        player.transform.DORotate(new Vector3(0, 0, side), 0.8f, RotateMode.FastBeyond360)
                             .SetDelay(0.2f);
                        jump = false;
                        doubleJump = false;
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Lerping toward source moved left by speed, with t equal to the frame time, gives source -
    /// speed * t; for example, speed 7 and t = 0.02 moves the object 0.14 units. Lerp clamps t to
    /// 1.
    /// </summary>
    void MoveTransform (Vector3 source, float speed, ref Vector3 target)
    {
       target = Vector3.Lerp (source, source + Vector3.left * speed, AccDeltaTime);
    }

    //Move Background Elements
    void MoveBackground(float Velocity, float parallax, Transform[] backs, SpriteRenderer[] backsSR, Sprite[] Sprites)
    {

        // Moves tile 0, then places tile 1 exactly GroundShift after it, or before it if tile 0
        // was already right of tile 1. invis is then the index of the left tile.
        float shift = GroundShift;
        MoveTransform (backs [0].position, Velocity * parallax, ref tmp);
        backs[0].position = tmp;
        if (tmp.x > backs[1].position.x)
            shift *= -1;
        
        tmp.x += shift;
        backs[1].position = tmp;
        
        int invis = shift < 0 ? 1 : 0;

        // If position of one of Trees is < than -GroundShift, it moves to the end of element 
        if (backs[invis].position.x < -GroundShift)
        {
            // Example: with the left tile at -19.2 and the other at -0.1, the left tile moves to
            // 19.0 and gets a random sprite.
            tmp = backs[invis].position;
            tmp.x = backs[(invis + 1) % 2].position.x + GroundShift;
            backs[invis].position = tmp;
            backsSR[invis].sprite = Sprites[Random.Range(0, Sprites.Length)];
        }
    }

    void MoveClouds (float Velocity, float parallax, Transform[] backs)
    {

        // The two cloud layers move at 0.4 and 0.5 of the given speed, so they drift apart. A
        // layer past -GroundShift is placed twice GroundShift to the right of the other.
        for (int i = 0; i < 2; i++) {
            tmp = backs[i].position;
            if (i == 0)
                MoveTransform(backs [i].position, Velocity * parallax * 0.4f, ref tmp);
            else
                MoveTransform(backs [i].position, Velocity * parallax * 0.50f, ref tmp);
            backs[i].position = tmp;
        }
        
        for (int i = 0; i < 2; i++)
        {
            // If position of one of Trees is < than -GroundShift, it moves to the end of element 
            if (backs[i].position.x  < -GroundShift)
            {
                tmp = backs[i].position;
                tmp.x = backs[(i + 1) % 2].position.x + GroundShift * 2;
                backs[i].position = tmp;
            }
        }
    }

	/// <summary>
	/// Barriers tagged Duck, Parrot or Dino move 1.4 times as fast as the ground (0.56 instead of
	/// 0.4). A barrier past x = -12 stops moving, and it is hidden and dequeued only when it is at
	/// the front of ActiveBarriers.
	/// </summary>
	void MoveBarriers(float Velocity, float parallax)
    {
		//Move Barriers
		foreach (List<Transform> copies  in barriers) {
			foreach (Transform t in copies) {
                if (t.position.x > -12)
                {
                    if (t.tag.Equals("Duck") || t.tag.Equals("Parrot") || t.tag.Equals("Dino"))
                        MoveTransform(t.position, Velocity * (parallax + parallax / 2.5f), ref tmp);
                    else
                        MoveTransform(t.position, Velocity * parallax, ref tmp);
                    t.position = tmp;
                }
                else if (ActiveBarriers.Count > 0 && ActiveBarriers.Peek() == t)
                {
                    ActiveBarriers.Dequeue();
                    t.gameObject.SetActive(false);
                }

            }
		}
    }

    void MoveStars (float Velocity, float parallax)
    {
        for (int i = 0; i < stars.Count; i++)
        {
            // Stars at or left of x = -12 do not move and go into InactiveStars.
            if (stars[i].position.x > -12)
            {
                MoveTransform(stars[i].position, Velocity * parallax, ref tmp);
                stars[i].position = tmp;
            }
            else if (!InactiveStars.Contains(stars[i]))
                InactiveStars.Enqueue(stars[i]);
        }
    }

    

	//StarsFunctionsSTART
    void StarsSpawn () {
        //Here we spawn stars if it's necessary
        if ((minStarsInterval + lastStar.position.x <= screenRightBound + minStarsInterval / 2))
        {
            //Star position
            Transform spawnedStar = InactiveStars.Dequeue();
            if (spawnedStar != null)
            {
                tmp = spawnedStar.position;
                // Spacing scales with speed. At velocity 10 the gap is 0.5 plus a random value
                // from 0.5 to 3.5; at 20 it is 1.0 plus 0.5 to 4.0.
                tmp.x = minStarsInterval * (velocity/10) + lastStar.position.x + Random.Range(minStarsInterval, maxStarsInterval + velocity / 20);
                if (lastStar.position.y > 2.5f)
                    starsShift = -1.1f;
                if (lastStar.position.y < -1f)
                    starsShift = 1.1f;
                // The new height lies between the last star's y + 0.1 and its y + starsShift.
                tmp.y = Random.Range(lastStar.position.y + 0.1f, lastStar.position.y + starsShift);
                spawnedStar.position = tmp;
                lastStar = spawnedStar;
                lastStar.DOScale(Vector3.one, 0);
                lastStar.GetComponent<BarrierController>().Deactivate(false);
                lastStar.GetComponent<BarrierController>().anim.enabled = true;
            }
        }
  }

    void GetBarrier()
    {
        // Spawns once the last barrier is at least half of minBarrierInterval (9 units) left of
        // screenRightBound.
        if ((minBarrierInterval + lastBarrier.position.x <= screenRightBound + minBarrierInterval/2))
        {
            List<Vector2> availableIndexes = new List<Vector2>();
            if (AreBarriersAvailable(ref availableIndexes))
            {
                //Barrier position
                newBarrierPointX = Random.Range(minBarrierInterval * (velocity/10) + lastBarrier.position.x, maxBarrierInterval * (velocity/10) + lastBarrier.position.x);
                int randomIndex = availableIndexes.Count == 1 ? 0 : Random.Range(0, availableIndexes.Count);
                BarrierSpawn(barriers[(int)availableIndexes[randomIndex].x][(int)availableIndexes[randomIndex].y], newBarrierPointX);
				
			}
			else
				newBarrierPointX += 5;
		}
    }

    /// <summary>
    /// Reuses a pooled barrier: keeps its y, moves it to whereToSpawn, activates it and resets its
    /// sprite and hit state. Barriers with tree_hole set skip Deactivate(false). The animation
    /// speed becomes velocity/minVelocity * 0.3 (0.3 at speed 10, 0.6 at 20).
    /// </summary>
    void BarrierSpawn (Transform barrier, float whereToSpawn)
    {
        lastBarrier = barrier;
        if (barrier.tag.Equals("Star")) {
            barrier.DOScale(Vector3.one, 0);
            barrier.GetComponent<Animator>().enabled = true;
        }
        barrier.position = new Vector3(whereToSpawn, barrier.position.y);
        barrier.gameObject.SetActive(true);
        BarrierController barrierController = barrier.GetComponent<BarrierController> ();
        barrierController.UpdateSprite();
        if (!barrierController.tree_hole)
            barrierController.Deactivate (false);
        barrierController.HitDetected (false);
        barrierController.UpdateSpeed(velocity/minVelocity * 0.3f);
        if(barrierController.anim)
            barrierController.anim.enabled = true;
        ActiveBarriers.Enqueue (barrier);
    }

    /// <summary>
    /// Collects (list, item) pairs for every barrier at or left of x = -12 and returns whether any
    /// were found.
    /// </summary>
    private bool AreBarriersAvailable (ref List<Vector2> availableIndexes) {
        for (int i = 0; i < barriers.Count; i++)
        {
            for (int j = 0; j < barriers[i].Count; j++)
            {
                if (barriers[i][j].position.x <= -12)
                    availableIndexes.Add(new Vector2(i, j));
            }
        }
        if (availableIndexes.Count > 0)
            return true;
        return false;
    }

    private void ShowLifesAnimation() {
        // Grows icon 1, then grows icon 2 once that tween completes.
        Lifes[1].DOScale(Vector3.one, 0.5f)
                .OnComplete(() => {
                    Lifes[2].DOScale(Vector3.one, 0.5f);
                });
    }

    private void HideLifeAnimation() {
        // lifes_count must be a valid index into Lifes when this runs.
        Lifes[lifes_count].DOScale(Vector3.zero, 0.5f);
    }

    private void ShowLastLifeAnimation() {
        Lifes[2].DOScale(Vector3.one, 0.5f);
    }
}
