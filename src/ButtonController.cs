/*
 * Turns touches on a sprite-based on-screen button into game actions. The InputBase touch
 * callbacks track focus and swap between pressed and released sprites. A release that lands inside
 * the button's collider calls OnButtonPress, which plays the click sound and uses the
 * inspector-set type to pick a handler. Handlers forward to the shared singletons for audio, game
 * flow, menus, playgrounds, ads and billing. Radio buttons also show an on/off state held in
 * is_enabled. Init reads that state from the audio settings or the race mode, and toggling
 * handlers refresh it through SetButtonState.
 */
using UnityEngine;

public class ButtonController : InputBase
{
    /// <summary>
    /// Chosen per button in the inspector and read only by OnButtonPress. Unity stores enum fields
    /// by their integer value, so inserting a value in the middle shifts the action of every button
    /// already set to a later value.
    /// </summary>
    public enum Button
    {
        Sounds,
        Music,
        Play,
        Play2,
        Settings,
        Pause,
        Resume,
        Menu,
        Restart,
        Purchase,
        ShowMenu,

        Exit,
        CancelExit,

        SpeedUp,
        SpeedDown,

        Achievements,

        Rate,
        OtherGames,
        Continue,
        DoNothing,

        NoAds,

        RefreshSmallBanner,

        WormTouch,
        NextCharacter,
        PrevCharacter,
        CharacterSelectMenuBaby,
        PlayModeMenu,

        RaceModeSelect,

        Jump,
        ShowTutorial,
        CharacterSelectMenuPro
    }

    public Button type;

    /// <summary>
    /// Index 0 is the released look and index 1 the pressed look. Radio buttons also need index 2
    /// (released, off) and index 3 (pressed, off). An empty array leaves the renderer's sprite
    /// untouched.
    /// </summary>
    public Sprite[] sprites;

    /// <summary>
    /// When true, the button shows an on/off state from is_enabled. Init seeds that state only for
    /// the Music, Sounds and RaceModeSelect types.
    /// </summary>
    public bool radio;

    private SpriteRenderer button_renderer;
    /// <summary>
    /// On/off state for radio buttons. It chooses between sprite pair 0/1 and pair 2/3, and it is
    /// ignored when radio is false.
    /// </summary>
    public bool is_enabled = true;

    public AudioClip click_sound;

    void Awake()
    {
        // Cached in Awake so the renderer exists before Start calls Init. A button that has
        // sprites but no SpriteRenderer fails in ButtonUp.
        button_renderer = gameObject.GetComponent<SpriteRenderer>();
    }

    void Start()
    {
        Init();
    }

    /// <summary>
    /// Copies the current audio setting or race mode into is_enabled, then ButtonUp draws the
    /// matching released sprite. The RaceModeSelect type needs Playground2Controller.Instance to
    /// exist when this runs.
    /// </summary>
    public void Init()
    {
        if (radio)
        {
            if (type == Button.Music)
            {
                SwitchRadio(AudioController.IsMusicEnabled());
            } else
            if (type == Button.Sounds)
            {
                SwitchRadio(AudioController.IsSoundsEnabled());
            }else
            if (type == Button.RaceModeSelect)
            {
                SwitchRadio(Playground2Controller.Instance.GetMode());
            }
        }
        ButtonUp();
    }

    /// <summary>
    /// Called by the toggling handlers after a setting changes, so the released sprite shows the
    /// new state immediately.
    /// </summary>
    public void SetButtonState(bool enable)
    {
        is_enabled = enable;
        ButtonUp();
    }

    /// <summary>
    /// Only sets the flag. The sprite is redrawn when Init calls ButtonUp afterwards.
    /// </summary>
    private void SwitchRadio(bool enable)
    {
        is_enabled = enable;
    }

    public void SoundsButton()
    {
        // Flips the stored setting first, then reads it back, so the sprite matches what
        // AudioController actually holds.
        AudioController.EnableSounds(!AudioController.IsSoundsEnabled());
        SetButtonState(AudioController.IsSoundsEnabled());

    }

    public void MusicButton()
    {
        AudioController.EnableMusic(!AudioController.IsMusicEnabled());
        SetButtonState(AudioController.IsMusicEnabled());

    }

    public void PlayButton()
    {
        // A paused arcade playground is unpaused before the fullscreen ad is requested and the
        // Arcade scene transition starts.
        if (PlaygroundController.Instance.IsPaused())
        {
            PlaygroundController.Instance.EnablePause(false);
        }
        AdmobManager.Instance.ShowInterstitial();
        GameManager.Instance.LayoutTransition(GameManager.Scenes.Arcade);
    }

    public void Play2Button()
    {
        AdmobManager.Instance.ShowInterstitial();
        GameManager.Instance.LayoutTransition(GameManager.Scenes.Racing);
    }

    public void Play3Buton()
    {
        // Forces race mode to true before the Racing transition.
        Playground2Controller.Instance.SwitchMode(true);
        AdmobManager.Instance.ShowInterstitial();
        GameManager.Instance.LayoutTransition(GameManager.Scenes.Racing);
    }

    public void SpeedUp()
    {
        PlaygroundController.Instance.IncreaseSpeed();
    }

    public void SpeedDown()
    {
    }

    public void ShowMenu()
    {
        MenuController.Instance.ShowMenu();
    }

    public void Exit()
    {
        Application.Quit();
    }

    public void CancelExit()
    {
    }

    public void AchievementsTap()
    {
        AchievementsController.Instance.ExitScreen();
    }

    public void SettingsButton()
    {
    }

    public void MenuButton()
    {
        // Clears the global pause before the transition to the menu.
        if (GameManager.Instance.gPaused)
        {
            GameManager.Instance.Pause(false);
        }
        GameManager.Instance.LayoutTransition(GameManager.Scenes.Menu);
    }

    public void PauseButton()
    {
        // Each playground is checked on its own, and whichever is active toggles its pause. The
        // sprite shows on while running and off while paused. For example, pressing while running:
        // OnPausePressed pauses, IsPaused returns true, is_enabled becomes false, and sprites[2]
        // is drawn.
        if (PlaygroundController.Instance.self.activeInHierarchy)
        {
            PlaygroundController.Instance.OnPausePressed();
            SetButtonState(!PlaygroundController.Instance.IsPaused());
        }
        if (Playground2Controller.Instance.self.activeInHierarchy)
        {
            Playground2Controller.Instance.OnPausePressed();
            SetButtonState(!Playground2Controller.Instance.IsPaused());            
        }
    }

    public void ResumeButton()
    {
    }

    public void RestartButton()
    {
    }

    public void PurchaseButton()
    {
        // Buys the ad-removal item. If billing is not ready yet, this only starts billing setup
        // (see BillingManager.Purchase).
        BillingManager.Instance.Purchase("admob");
    }

    public void OtherGames()
    {
        Application.OpenURL("market://search?q=pub:Example+Studio");
    }

    public void Rate()
    {
        Application.OpenURL("market://details?id=com.ValnoVik.KidsBicycle");
    }

    public void NoAds()
    {
        Application.OpenURL("market://details?id=com.ValnoVik.KidsBicyclePro");
    }

    public void AchievementsButton()
    {
        PlaygroundController.Instance.ShowCarrierScreen();
    }

    public void Continue()
    {
        AchievementsController.Instance.ExitScreen();
    }

    public void DoNothing()
    {

    }

    public void RefreshSmallBanner()
    {
        AdmobAd.Instance().RefreshBannerAd();
    }

    public void ChangeCharacter(bool next)
    {
        MenuController.Instance.ChangeCharacter(next);
    }

    public void WormTouch()
    {
        if (Playground2Controller.Instance.self.activeInHierarchy)
        {
            Playground2Controller.Instance.HideWorm();            
        }
    }

    public void ShowCharactersSelect(bool show, bool mode = false)
    {
        // mode is stored as the race mode before either menu opens. CharacterSelectMenuBaby passes
        // false and CharacterSelectMenuPro passes true, while PlayModeMenu also resets it to
        // false.
        Playground2Controller.Instance.SwitchMode(mode);
        if (show)
        {
            MenuController.Instance.ShowCharactersSelectMenu();
        }
        else
        {
            MenuController.Instance.ShowPlayModeMenu(0.5f);
        }
    }

    public void Jump()
    {
        if (Playground2Controller.Instance.self.activeInHierarchy)
        {
            // Forwards a tap at Vector2.zero with the flag set to true. It runs only while the
            // racing playground's object is active.
            Playground2Controller.Instance.OnTap(Vector2.zero, true);            
        }
    }

    public void RaceModeSelect()
    {
        // Toggles race mode, stores it under RacingMode as 1 or 0, and shows it on the radio
        // sprite. PlayerPrefs.Save is called later, when the Play2 button is pressed.
        Playground2Controller.Instance.SwitchMode(!Playground2Controller.Instance.GetMode());            
        PlayerPrefs.SetInt("RacingMode", Playground2Controller.Instance.GetMode() ? 1 : 0);
        SetButtonState(Playground2Controller.Instance.GetMode());
    }

    public void ShowTutorial()
    {
        TutorialController.Instance.ShowTutorial(0f);
    }

    public void OnButtonPress()
    {
        // The click plays even for buttons whose handler does nothing. A missing clip only logs a
        // warning, and the action still runs.
        if (click_sound != null)
        {
            AudioController.PlaySound(click_sound, Vector3.zero);            
        }
        else
        {
            print("WARNING: Click sound is not attached to button '" + gameObject.name + "'");
        }
        switch (type)
        {

            case Button.Sounds:
                SoundsButton();
                break;

            case Button.Music:
                MusicButton();
                break;

            case Button.Play:
                PlayButton();
                break;

            case Button.Play2:
                Play2Button();
                // Writes PlayerPrefs to disk, including RacingMode and the sound settings, as
                // racing starts.
                PlayerPrefs.Save();
                break;

            case Button.Settings:
                SettingsButton();
                break;

            case Button.Menu:
                MenuButton();
                break;

            case Button.Pause:
                PauseButton();
                break;

            case Button.Resume:
                ResumeButton();
                break;

            case Button.Restart:
                RestartButton();
                break;

            case Button.Purchase:
                PurchaseButton();      
                break;
            case Button.ShowMenu:
                ShowMenu();
                break;
            case Button.CancelExit:
                MenuController.Instance.ShowExitDialogue();
                break;
            case Button.Exit:
                Exit();
                break;
            case Button.SpeedUp:
                SpeedUp();
                break;
            case Button.SpeedDown:
                SpeedDown();
                break;
            case Button.OtherGames:
                OtherGames();
                break;
            case Button.Rate:
                Rate();
                break;
            case Button.Achievements:
                AchievementsButton();
                break;
            case Button.Continue:
                Continue();
                break;
            case Button.DoNothing:
                DoNothing();
                break;
            case Button.NoAds:
                // NoAds goes to the in-app purchase, not to the NoAds store-link method.
                PurchaseButton();
                break;
            case Button.RefreshSmallBanner:
                RefreshSmallBanner();
                break;
            case Button.WormTouch:
                WormTouch();
                break;
            case Button.NextCharacter:
                ChangeCharacter(true);
                break;
            case Button.PrevCharacter:
                ChangeCharacter(false);
                break;
            case Button.CharacterSelectMenuBaby:
                ShowCharactersSelect(true);
                break;
            case Button.PlayModeMenu:
                ShowCharactersSelect(false);
                break;
            case Button.RaceModeSelect:
                RaceModeSelect();
                break;
            case Button.Jump:
                Jump();
                break;
            case Button.ShowTutorial:
                ShowTutorial();
                break;
            case Button.CharacterSelectMenuPro:
                ShowCharactersSelect(true, true);
                break;
        }
    }

    public void ButtonDown()
    {
        // Pressed look: index 1 when on and index 3 when off for radio buttons, otherwise always
        // index 1.
        if (sprites.Length > 0)
        {
            if (radio)
            {
                button_renderer.sprite = (is_enabled) ? sprites[1] : sprites[3];
            }
            else
            {
                button_renderer.sprite = sprites[1];
            }
        }
    }

    public void ButtonUp()
    {
        // Released look: index 0 when on and index 2 when off for radio buttons, otherwise always
        // index 0.
        if (sprites.Length > 0)
        {
            if (radio)
            {
                button_renderer.sprite = (is_enabled) ? sprites[0] : sprites[2];
            }
            else
            {
                button_renderer.sprite = sprites[0];
            }
        }
    }

    //input events.

    public override bool OnTouchDown(Vector2 point)
    {
        // Registers this component with InputManager as the focus holder and shows the pressed
        // sprite.
        focus = true;
        InputManager.Instance.SetFocus(GetComponent<InputBase>());
        ButtonDown();
        return true;
    }

    public override bool OnTouchUp(Vector2 point)
    {
        // Only a touch that began on this button can fire it. The action runs only if the release
        // point is still inside the collider, so dragging off and letting go cancels the press.
        if (focus)
        {
            focus = false;
            InputManager.Instance.RemoveFocus(GetComponent<InputBase>());
            ButtonUp();
            if (gameObject.collider2D.OverlapPoint(point))
            {
                OnButtonPress();
            }
        }
        return true;
    }

    public override bool OnTouchMove(Vector2 point)
    {
        if (focus)
        {
            // While the finger is held, the sprite tracks whether it is over the button.
            if (gameObject.collider2D.OverlapPoint(point))
            {
                ButtonDown();
            }
            else
            {
                ButtonUp();
            }
        }
        return true;
    }

    public override bool OnTouchExit(Vector2 point)
    {
        // Drops focus and restores the released sprite without firing the action.
        focus = false;
        ButtonUp();
        return true;
    }
}
