/*
 * Runs the pause overlay that reveals newly opened characters and then shows the end-of-round
 * panels. CharacterOpened queues a character id and plays a fly-in tween for its opened sprite.
 * ShowScreen pauses the playground and fades the backgrounds and every character renderer in, and
 * the end of that fade starts ShowCharacter. ShowCharacter takes the queue one id at a time with a
 * shake, then hands over to ShowDialogueScreen. ExitScreen fades back out, which unpauses play
 * after a short delay, and Release restores sprites, transparency and panels; Init stores the
 * start position and the first Fader that the others rely on.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections.Generic;

public class AchievementsController : MonoBehaviour
{
    /// <summary>
    /// Index 0 is the sprite Release restores and index 1 the opened sprite that CharacterOpened
    /// and ShowCharacter display.
    /// </summary>
    [System.Serializable]
    public class Character
    {
        public SpriteRenderer spriteRenderer;
        public Sprite[] sprites;
    }
    public static AchievementsController Instance;
    public Character[] characters;
    /// <summary>
    /// True from ShowScreen until the fade-out reaches UnpausePlayground.
    /// </summary>
    public bool ScreenShown;
    
    private bool gameover;
    private bool highScore;
    /// <summary>
    /// Set only when ShowCharacter finds the queue empty, so ExitScreen will not fade out in the
    /// middle of a reveal.
    /// </summary>
    private bool complete;
    /// <summary>
    /// Raised when the last character in the array has been revealed, and cleared by ShowWellDone.
    /// </summary>
    private bool wellDone;

    private float A_Shift;

    private Vector3 OpenedCharacterDefaultPos;
    private Color col;

    public Transform WellDoneScreen;
    public Transform GameOverScreen;
    public GameObject ScoresLabels;
    public GameObject NewHighScore;
    public SpriteRenderer Background;
    public SpriteRenderer Background2;
    public SpriteRenderer OpenedCharacterRnd;
    public Text GameoverLabel;
    public ParticleSystem Firework;
    public ParticleSystem smallFirework;
    
    private Sequence CharacterTweenSequence;

    public AudioClip CharacterAppare;
    public AudioClip WellDoneSound;
    public AudioClip HighScoreSound;

    private Sequence Fader;
    /// <summary>
    /// Ids accepted by CharacterOpened, revealed by ShowCharacter in the order they arrived.
    /// </summary>
    private Queue<int> CharactersQueue = new Queue<int>();
    /// <summary>
    /// Delayed calls that ExitScreen and Release kill, so the music swap cannot fire after the
    /// screen is left.
    /// </summary>
    private List<Tween> TweensToKill = new List<Tween>();

    private float unpauseDelay = 0.5f, fade_duration = 0.5f;
    
    /// <summary>
    /// Builds a new sequence that tweens both backgrounds and every character renderer to alpha at
    /// the same time; alpha 0 ends by unpausing, and any other value ends by starting the reveal.
    /// </summary>
    private void FadeScreen(int alpha)
    {
        // Killing the old sequence keeps a half-finished fade from fighting this one or firing its
        // callback.
        Fader.Kill();
        Fader = DOTween.Sequence();
        Fader.Append(Background.DOFade(alpha, fade_duration));
        Fader.Join(Background2.DOFade(alpha, fade_duration));

        foreach (Character i in characters)
        {
            Fader.Join(i.spriteRenderer.DOFade(alpha,fade_duration));
        }
        
        if (alpha == 0)
        {
            Fader.AppendCallback(() =>
            {

                UnpausePlayground();
            });
        }

        else
        {
            Fader.AppendCallback(() =>
            {
                ShowCharacter();
            });
        }
    }

    private void ShowCharacter()
    {
        // Each shake's completion callback calls this method again, so one queued id is revealed
        // per shake and the call that finds the queue empty ends the chain.
        if (CharactersQueue.Count > 0)
        {
            complete = false;

            // Leaves the clip alone when it is already assigned, so a run of reveals does not
            // restart it; ExitScreen clears the clip so that it plays again next time.
            if (PlaygroundController.Instance.BarrierSounds.clip != CharacterAppare)
            {
                AudioController.PlayStream(PlaygroundController.Instance.BarrierSounds, CharacterAppare, false);
            }

            // The id is only peeked here and stays queued until its shake completes.
            characters[CharactersQueue.Peek()].spriteRenderer.sprite = characters[CharactersQueue.Peek()].sprites[1];

            characters[CharactersQueue.Peek()].spriteRenderer.transform.DOShakeScale(0.7f, 0.5f, 8, 45).OnComplete(() =>
            {
                // The last array index triggers the well-done panel and stops the small firework
                // that CharacterOpened started for it.
                if (CharactersQueue.Peek() == characters.Length - 1)
                {
                    wellDone = true;

                    if (smallFirework.isPlaying)
                    {
                        smallFirework.Stop();
                    }
                }

                CharactersQueue.Dequeue();
                ShowCharacter();
            });
        }

        else
        {
            // This branch is also reached straight away when ShowScreen runs with nothing queued.
            complete = true;
            ShowDialogueScreen();
        }
    }

    public void ExitScreen()
    {
        // Fades out only after a finished reveal on a screen that is not game over, but kills the
        // pending delayed calls in every case.
        if (complete && !gameover)
        {
            FadeScreen(0);
            AudioController.StopStream(PlaygroundController.Instance.BarrierSounds);
            PlaygroundController.Instance.BarrierSounds.clip = null;
            SetDefaults();
        }

        foreach (Tween i in TweensToKill)
        {
            i.Kill();
        }
    }

    /// <summary>
    /// Hides the score labels, collapses the high-score and well-done panels instantly, and slides
    /// the game-over panel up to y = 12.
    /// </summary>
    private void SetDefaults()
    {
        ScoresLabels.SetActive(false);
        NewHighScore.transform.DOScale(Vector3.zero, 0);
        GameOverScreen.DOMoveY(12f, 0.1f);
        WellDoneScreen.DOScale(Vector3.zero, 0);
        Firework.Stop();
    }

    /// <summary>
    /// Forces both backgrounds fully transparent, then waits unpauseDelay before restoring play;
    /// the final true makes the delay ignore time scale, so it still runs while the game is paused.
    /// </summary>
    private void UnpausePlayground()
    {
        col = Background.color;
        col.a = 0;

        Background.color = col;
        Background2.color = col;
        ScreenShown = false;

        DOVirtual.DelayedCall(unpauseDelay, () =>
        {
            SwitchPause();

        }, true);
    }

    void SwitchPause()
    {
        // Tweens created from now on follow the game's time scale again, which undoes ShowScreen.
        DOTween.defaultTimeScaleIndependent = false;

        PlaygroundController.Instance.EnablePause(false);

        PlaygroundController.Instance.EnableButtons(true);
    }

    /// <summary>
    /// Returns false without queuing for ids at or past the array length. A valid id resets the
    /// opened sprite to its saved position and plays a 1.5 s move to local x -3.51, then a 1 s move
    /// in y. During that second move it spins three full turns and shrinks to zero.
    /// </summary>
    public bool CharacterOpened(int character_id)
    {
        if (character_id < characters.Length)
        {
            OpenedCharacterRnd.transform.position = OpenedCharacterDefaultPos;
            OpenedCharacterRnd.transform.DOScale(Vector3.one*0.6f, 0);
            CharactersQueue.Enqueue(character_id);
            OpenedCharacterRnd.sprite = characters[character_id].sprites[1];
            CharacterTweenSequence = DOTween.Sequence();
            CharacterTweenSequence.Append(OpenedCharacterRnd.transform.DOLocalMoveX(-3.51f, 1.5f).SetEase(Ease.OutBack));
            CharacterTweenSequence.Append(OpenedCharacterRnd.transform.DOLocalMoveY(0.03f, 1f));
            CharacterTweenSequence.Insert(1.5f, OpenedCharacterRnd.transform.DOLocalRotate(Vector3.forward * 360f * 3, 1f, RotateMode.LocalAxisAdd));
            CharacterTweenSequence.Insert(1.5f, OpenedCharacterRnd.transform.DOScale(Vector3.zero, 1f));

            if (character_id == characters.Length-1)
            {
                smallFirework.Play();
            }

            return true;
        }

        else
        {
            return false;
        }

    }

    /// <summary>
    /// Stores the outcome flags, pauses the playground and disables its buttons, then makes new
    /// tweens ignore time scale so the fade and the reveal still animate.
    /// </summary>
    public void ShowScreen(bool GameOver, bool highScore)
    {
        this.highScore = highScore;
        gameover = GameOver;
        ScreenShown = true;
        PlaygroundController.Instance.EnablePause(true);
        PlaygroundController.Instance.EnableButtons(false);

        DOTween.defaultTimeScaleIndependent = true;
        FadeScreen(1);
    }

    /// <summary>
    /// Both panels can show together when the last character is revealed on a game-over screen.
    /// </summary>
    public void ShowDialogueScreen()
    {
        if (wellDone)
        {
            ShowWellDone();
        }

        if (gameover)
        {
            ScoresLabels.SetActive(true);
            string label;
           
            if (highScore)
            {
                ShowNewHighScore();
                label = "Well\nDone";
            }
            else
            {
                label = "Game\nOver";
            }
           
            GameoverLabel.text = label;
            // Slides the panel from the y = 12 set by SetDefaults down to 0 over 0.2 s.
            GameOverScreen.DOMoveY(0, 0.2f);
        }
    }

    void ShowNewHighScore()
    {
        AudioController.PlaySound(HighScoreSound);

        Sequence seq = DOTween.Sequence();
        // Grows from the zero scale set by SetDefaults to 0.6 while making four turns in 1 s.
        seq.Append(NewHighScore.transform.DOScale(Vector3.one * 0.6f, 1f));
        seq.Insert(0f, NewHighScore.transform.DOLocalRotate(Vector3.forward * 360f * 4, 1f, RotateMode.LocalAxisAdd));
    }

    /// <summary>
    /// On game over the well-done clip replaces the background music. After the clip's length in
    /// unscaled seconds the looping menu music returns, unless ExitScreen or Release kills the call
    /// first.
    /// </summary>
    public void ShowWellDone()
    {
        Firework.Play();
        WellDoneScreen.DOScale(Vector3.one, 1f).SetEase(Ease.OutElastic);
        wellDone = false;

        if (gameover)
        {
            AudioController.PlayMusic(PlaygroundController.Instance.BackMusic, WellDoneSound, false);
            TweensToKill.Add(DOVirtual.DelayedCall(WellDoneSound.length, () => {
                PlayWellBackground();
            }, true));
        }
    }

    void PlayWellBackground()
    {
        AudioController.PlayMusic(PlaygroundController.Instance.BackMusic, MenuController.Instance.Music, true);
    }

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Starts every overlay renderer transparent, records the opened character's world position for
    /// CharacterOpened, and puts the firework on the Interface layer at order 9.
    /// </summary>
    public void Init()
    {
        col = Background.color;
        col.a = 0;
        Background.color = col;
        Background2.color = col;

        foreach (Character i in characters)
        {
            col = i.spriteRenderer.color;
            col.a = 0;
            i.spriteRenderer.color = col;
        }

        OpenedCharacterDefaultPos = OpenedCharacterRnd.transform.position;
        Fader = DOTween.Sequence();
        wellDone = false;
        highScore = false;
        complete = false;
        ScreenShown = false;
        gameover = false;
        Firework.renderer.sortingLayerName = "Interface";
        Firework.renderer.sortingOrder = 9;
    }

    /// <summary>
    /// Kills and forgets pending delayed calls, puts each character back on sprite 0 at zero alpha,
    /// and resets the backgrounds and panels.
    /// </summary>
    public void Release()
    {
        foreach (Tween i in TweensToKill)
        {
            i.Kill();
        }

        TweensToKill.Clear();

        foreach (Character i in characters)
        {
            i.spriteRenderer.sprite = i.sprites[0];
            col = i.spriteRenderer.color;
            col.a = 0;
            i.spriteRenderer.color = col;
        }

        col = Background.color;
        col.a = 0;
        Background.color = col;
        Background2.color = col;
        Firework.Stop();
        SetDefaults();
    }
}
