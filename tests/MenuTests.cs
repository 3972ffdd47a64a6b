// The start, the menu, sounds and music, the back key and exit, the character choice
// and the race mode, driven through the example's scene and commands.
using System.IO;
using UnityEngine;
using Xunit;

public class MenuTests
{
    [Fact]
    public void StartShowsTheSplashThenFadesToTheMenu()
    {
        var game = new Game();
        string splash = game.Run("wait 1", "show");
        Assert.Contains("analytics: event StartApplication", splash);
        Assert.Contains("analytics: screen Splash", splash);
        Assert.Contains("layout: Splash", splash);
        // After one second the fade overlay is still inactive, so the splash appears without
        // fading in.
        Assert.StartsWith("FadeScreen: inactive", game.Show("FadeScreen"));

        // At 2.3 s the menu is not yet reported, but the fade alpha is strictly between 0.1 and
        // 0.9, so the change from splash to menu is mid-way.
        Assert.DoesNotContain("screen Menu", game.Run("wait 1.3"));
        Assert.InRange(game.Value("FadeScreen", "alpha"), 0.1f, 0.9f);

        // By 3.3 s the menu is logged and the overlay is inactive again, so the fade has ended and
        // switched itself off.
        string menu = game.Run("wait 1", "show");
        Assert.Contains("analytics: screen Menu", menu);
        Assert.Contains("layout: Menu", menu);
        Assert.StartsWith("FadeScreen: inactive", game.Show("FadeScreen"));
    }

    [Fact]
    public void MenuPlaysItsMusicSlidesInAndWalksTheDuck()
    {
        var game = new Game();
        string intro = game.Run("wait 3");
        // The intro plays once (loop False). The looping menu music must not start in the next 4
        // s, but does start by 8.5 s in all.
        Assert.Contains("sound: BackMusic plays MenuIntro (loop False", intro);
        Assert.DoesNotContain("MenuMusic", game.Run("wait 4"));
        // By then the mode-select panel has slid in to local y 0, checked to one decimal place.
        Assert.Equal(0, game.Find("ModeSelectMenu").transform.localPosition.y, 1);
        Assert.Contains("sound: BackMusic plays MenuMusic (loop True", game.Run("wait 1.5"));

        // The duck first walks left, so its position falls. Within the next 14 s it turns 180
        // degrees, and then it walks right.
        float start = game.Value("Duck", "position");
        Assert.Contains("one-shot plays Quack", game.Run("wait 2"));
        Assert.True(game.Value("Duck", "position") < start);
        game.Run("wait 14");
        Assert.Contains("turned 180", game.Show("Duck"));
        float turned = game.Value("Duck", "position");
        game.Run("wait 2");
        Assert.True(game.Value("Duck", "position") > turned);

        // Each cloud is sampled every 5 s for up to 200 s. It must either drift left or jump right
        // by more than 20 units, which counts as wrapping back. At least one wrap must happen
        // before the loop ends.
        bool wrapped = false;
        for (int s = 0; s < 200 && !wrapped; s += 5)
        {
            float[] clouds = new float[3];
            for (int i = 0; i < 3; i++) clouds[i] = game.Value("Cloud" + i, "position");
            game.Run("wait 5");
            for (int i = 0; i < 3; i++)
            {
                float now = game.Value("Cloud" + i, "position");
                wrapped |= now > clouds[i] + 20;
                Assert.True(now < clouds[i] || now > clouds[i] + 20);
            }
        }
        Assert.True(wrapped);

        // ShowMenu toggles. The first tap lowers its button to y -2.8 and the second brings it
        // back to 0.
        game.Run("tap ShowMenu", "wait 1");
        Assert.Equal(-2.8f, game.Find("ShowMenuButton").transform.localPosition.y, 2);
        game.Run("tap ShowMenu", "wait 1");
        Assert.Equal(0, game.Find("ShowMenuButton").transform.localPosition.y, 2);
    }

    [Fact]
    public void SoundsAndMusicTurnOffAndTheNextStartShowsIt()
    {
        var game = Game.AtMenu();
        game.Run("tap ShowMenu", "wait 1");
        // Music switches the BackMusic volume between 0 and 0.5 and swaps the button sprite to
        // match.
        Assert.Contains("sound: BackMusic volume 0", game.Run("tap Music"));
        Assert.Contains("sprite MusicOffUp", game.Show("Music"));
        Assert.Contains("sound: BackMusic volume 0.5", game.Run("tap Music"));
        Assert.Contains("sprite MusicUp", game.Show("Music"));

        game.Run("tap Sounds");
        Assert.Contains("sprite SoundsOffUp", game.Show("Sounds"));
        // With sounds off, a ShowMenu tap plays no Click one-shot.
        Assert.DoesNotContain("one-shot plays Click", game.Run("tap ShowMenu", "wait 1"));
        // After quitting, a new Game built on the same prefs file shows that sounds stayed off and
        // music, switched back on, stays on.
        Application.Quit();

        var again = Game.AtMenu(game.Prefs);
        Assert.Contains("sprite SoundsOffUp", again.Show("Sounds"));
        Assert.Contains("sprite MusicUp", again.Show("Music"));
    }

    [Fact]
    public void BackOpensTheExitDialogueAndExitQuitsWithPrefsSaved()
    {
        var game = Game.AtMenu();
        // Back slides the exit dialogue to y 0 and disables the Play collider, so taps behind the
        // dialogue do nothing. Cancelling reverses both and moves the dialogue above y 5.
        game.Run("back", "wait 1");
        Assert.Equal(0, game.Find("ExitDialogue").transform.position.y, 1);
        Assert.False(game.Get<Collider2D>("Play").enabled);

        game.Run("tap CancelExit", "wait 1");
        Assert.True(game.Get<Collider2D>("Play").enabled);
        Assert.True(game.Find("ExitDialogue").transform.position.y > 5);

        game.Run("back", "wait 1");
        // Exit logs the close event and ends its output with quit. It also sets
        // Engine.QuitRequested and leaves AdmobDisabled=0 written in the prefs file.
        string quit = game.Run("tap Exit");
        Assert.Contains("analytics: event CloseApplication", quit);
        Assert.EndsWith("quit\n", quit.Replace("\r", ""));
        Assert.True(Engine.QuitRequested);
        Assert.Contains("AdmobDisabled=0", File.ReadAllText(game.Prefs));
    }

    [Fact]
    public void CharacterChoiceFollowsTheButtonsAndSwipesAndWraps()
    {
        var game = Game.AtMenu();
        // The Baby character menu starts at player 0. Next gives 1, Max, shown both as the sprite
        // and as the name text.
        game.Run("tap CharacterSelectMenuBaby", "wait 1");
        game.Run("tap NextCharacter", "wait 1");
        Assert.Equal(1, Playground2Controller.Instance.playerID);
        Assert.Contains("sprite Max", game.Show("Character0"));
        Assert.Contains("CharacterName0: Max", game.Run("show"));

        game.Run("tap PrevCharacter", "wait 1");
        Assert.Equal(0, Playground2Controller.Instance.playerID);
        // Prev from 0 wraps round to the last character, 4 (Zoe).
        game.Run("tap PrevCharacter", "wait 1");
        Assert.Equal(4, Playground2Controller.Instance.playerID);
        Assert.Contains("sprite Zoe", game.Show("Character0"));

        // A 3-unit swipe to the left acts as Next, so 4 wraps to 0. A swipe to the right acts as
        // Prev, so 0 wraps to 4. A 0.6-unit swipe is too short and leaves the choice at 4.
        game.Run("swipe 1.5 0.5 -1.5 0.5", "wait 1");
        Assert.Equal(0, Playground2Controller.Instance.playerID);
        game.Run("swipe -1.5 0.5 1.5 0.5", "wait 1");
        Assert.Equal(4, Playground2Controller.Instance.playerID);
        game.Run("swipe -0.3 0.5 0.3 0.5", "wait 1");
        Assert.Equal(4, Playground2Controller.Instance.playerID);
    }

    [Fact]
    public void RaceModeIsStoredAndTheToggleFlipsIt()
    {
        var game = Game.AtMenu();
        // Choosing Pro sets race mode true and swaps the panels: the character menu comes to y 0
        // and the mode menu drops to -8.
        game.Run("tap CharacterSelectMenuPro", "wait 1");
        Assert.True(Playground2Controller.Instance.GetMode());
        Assert.Equal(0, game.Find("CharacterSelectMenu").transform.localPosition.y, 1);
        Assert.Equal(-8, game.Find("ModeSelectMenu").transform.localPosition.y, 1);

        // Going back to the modes and choosing Baby sets race mode false.
        game.Run("tap PlayModeMenu", "wait 1");
        Assert.False(Playground2Controller.Instance.GetMode());
        Assert.Equal(0, game.Find("ModeSelectMenu").transform.localPosition.y, 1);
        game.Run("tap CharacterSelectMenuBaby", "wait 1");
        Assert.False(Playground2Controller.Instance.GetMode());

        // Each RaceModeSelect tap flips the mode, swaps the sprite and stores RacingMode in
        // PlayerPrefs as 1 or 0.
        game.Run("tap RaceModeSelect");
        Assert.True(Playground2Controller.Instance.GetMode());
        Assert.Contains("sprite RaceModeSelectUp", game.Show("RaceModeSelect"));
        Assert.Equal(1, PlayerPrefs.GetInt("RacingMode"));
        game.Run("tap RaceModeSelect");
        Assert.False(Playground2Controller.Instance.GetMode());
        Assert.Contains("sprite RaceModeSelectOffUp", game.Show("RaceModeSelect"));
        Assert.Equal(0, PlayerPrefs.GetInt("RacingMode"));
    }
}
