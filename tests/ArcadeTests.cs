// The arcade run, the character unlocks, the pause in both games, and the arcade's rules:
// speed-up, scores and lives.
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ArcadeTests
{
    /// <summary>
    /// Starts at the menu on a fresh prefs file, taps Play and gives the run 1.5 seconds; the seed
    /// reaches UnityEngine.Random through the harness.
    /// </summary>
    static Game Arcade(int seed = 1)
    {
        var game = Game.AtMenu(null, seed);
        game.Run("tap Play", "wait 1.5");
        return game;
    }

    /// <summary>
    /// int.Parse fails the test at once if the label shows anything but a whole number.
    /// </summary>
    static int Stars(Game game) { return int.Parse(game.Get<Text>("StarsLabel").text); }

    /// <summary>A jump and a double jump, then time to land; returns what was printed.</summary>
    static string Hop(Game game) { return game.Run("tap 0 0", "wait 0.4", "tap 0 0", "wait 1.2"); }

    /// <summary>Runs until the game-over screen is up, at most a minute.</summary>
    static void RunOut(Game game)
    {
        // Above y 5 the screen is still parked out of view; after 60 one-second waits the loop
        // stops without failing, leaving an endless run to the caller's asserts.
        for (int i = 0; i < 60 && game.Find("GameOverScreen").transform.position.y > 5; i++) game.Run("wait 1");
        game.Run("wait 1");
    }

    [Fact]
    public void ArcadeRunScrollsJumpsCountsAndEndsOnTheThirdHit()
    {
        var game = Arcade();
        // Value reads the first number after "position", the x, so a smaller x half a second later
        // means the trees scroll left.
        float trees = game.Value("FirstPlan0", "position");
        game.Run("wait 0.5");
        Assert.True(game.Value("FirstPlan0", "position") < trees);

        Assert.Contains("one-shot plays Jump1", game.Run("tap 0 0", "wait 0.3"));
        Assert.True(game.Find("Player(Clone)").transform.position.y > -3);
        // A second tap in the air is the double jump, which plays Wheee and tilts the player; two
        // seconds later it has landed at y -3.3, level again.
        Assert.Contains("PlayerSounds plays Wheee", game.Run("tap 3 0", "wait 0.5"));
        Assert.NotEqual(0, game.Value("Player(Clone)", "angle"));
        game.Run("wait 2");
        Assert.Equal(-3.3f, game.Find("Player(Clone)").transform.position.y, 2);
        Assert.Equal(0, game.Value("Player(Clone)", "angle"), 1);

        // Hops up to eight times, so the test does not rest on where the first star lies.
        for (int i = 0; i < 8 && Stars(game) == 0; i++) Hop(game);
        Assert.True(Stars(game) > 0);
        Assert.Distinct(PlaygroundController.Instance.InactiveStars); // a parked star is queued once

        string hit = "";
        // Run returns only output printed since its last call, so each check sees one half-second.
        for (int i = 0; i < 120 && !hit.Contains("one-shot plays Hit ("); i++) hit = game.Run("wait 0.5");
        game.Run("wait 0.6");
        // One hit leaves Life0 full and empties Life2: lives go from the last icon.
        Assert.Equal(1, game.Value("Life0", "scale"));
        Assert.Equal(0, game.Value("Life2", "scale"));

        RunOut(game);
        Assert.True(game.Value("Life0", "scale") < 1);
        Assert.Equal(0, Time.timeScale);
        int stars = Stars(game);
        // A first run on fresh prefs sets the high score, so the screen says Well Done and
        // PlayerPrefs holds the score.
        string over = game.Run("show");
        Assert.Contains("GameoverLabel: Well Done", over);
        Assert.Contains("YourScoreLabel: Your score " + stars, over);
        Assert.Contains("HighScoreLabel: High score " + stars, over);
        Assert.Equal(stars, PlayerPrefs.GetInt("HighScore"));

        // Play on the game-over screen resets stars, time and all three lives, and parks the
        // screen above y 5 again.
        game.Run("tap Play", "wait 2.5");
        Assert.Equal(0, Stars(game));
        Assert.Equal(1, Time.timeScale);
        for (int i = 0; i < 3; i++) Assert.Equal(1, game.Value("Life" + i, "scale"));
        Assert.True(game.Find("GameOverScreen").transform.position.y > 5);
        RunOut(game);
        game.Run("tap Menu", "wait 2");
        Assert.Contains("layout: Menu", game.Run("show"));

        PlayerPrefs.SetInt("HighScore", 99); // below the high score: Game Over, and the high score is kept
        game.Run("tap Play", "wait 1.5");
        RunOut(game);
        over = game.Run("show");
        Assert.Contains("GameoverLabel: Game Over", over);
        Assert.Contains("HighScoreLabel: High score 99", over);
        Assert.Equal(0, game.Value("NewHighScore", "scale"));
        Assert.Equal(99, PlayerPrefs.GetInt("HighScore"));
    }

    [Fact]
    public void StarsOpenCharactersAndTheLastOneIsWellDone()
    {
        var game = Arcade(2);
        for (int i = 0; i < 10 && Stars(game) < 3; i++) Hop(game);
        Assert.Contains("sprite Max", game.Show("OpenedCharacter"));
        game.Run("tap Achievements", "wait 3");
        // The comma after the name tells the unlocked sprite Max from MaxLocked; slot i pairs with
        // Scene.Riders[i + 1].
        Assert.Contains("sprite Max,", game.Show("Unlock0"));
        for (int i = 1; i < 4; i++) Assert.Contains("sprite " + Scene.Riders[i + 1] + "Locked", game.Show("Unlock" + i));
        game.Run("tap Continue", "wait 2");
        for (int i = 0; i < 10 && Stars(game) < 12; i++) Hop(game);
        Assert.True(Stars(game) >= 12);

        // Twelve stars unlock every slot; the screen stops time, shows the background opaque,
        // plays fireworks and grows Well Done to full scale.
        string screen = game.Run("tap Achievements", "wait 6");
        Assert.Equal(0, Time.timeScale);
        Assert.Equal(1, game.Value("Background", "alpha"));
        for (int i = 0; i < 4; i++) Assert.Contains("sprite " + Scene.Riders[i + 1] + ",", game.Show("Unlock" + i));
        Assert.Contains("particles: Firework plays", screen);
        Assert.Equal(1, game.Value("WellDoneScreen", "scale"), 1);

        game.Run("tap Continue", "wait 2");
        Assert.Equal(1, Time.timeScale);
        Assert.Equal(0, game.Value("Background", "alpha"));
        float trees = game.Value("FirstPlan0", "position");
        game.Run("wait 0.5");
        Assert.NotEqual(trees, game.Value("FirstPlan0", "position"));
    }

    [Fact]
    public void PauseStopsTimeAndSoundInBothGamesAndMenuLeaves()
    {
        var game = Arcade();
        // Pause stops time and music, drops the pause menu to y 2.8 and shows the off sprite; the
        // tree x read while paused is checked again after resuming.
        string paused = game.Run("tap Pause", "wait 1");
        Assert.Equal(0, Time.timeScale);
        Assert.Contains("BackMusic pauses ArcadeMusic", paused);
        Assert.Equal(2.8f, game.Find("PauseMenu").transform.position.y, 1);
        float trees = game.Value("FirstPlan0", "position");
        Assert.Contains("sprite PauseOffUp", game.Show("Pause"));

        string resumed = game.Run("back", "wait 1");
        Assert.Equal(1, Time.timeScale);
        Assert.Contains("BackMusic plays ArcadeMusic", resumed);
        Assert.Equal(6.5f, game.Find("PauseMenu").transform.position.y, 1);
        Assert.NotEqual(trees, game.Value("FirstPlan0", "position"));

        // Leaving through Menu from the pause sets time back to 1.
        game.Run("back", "wait 1", "tap Menu", "wait 2");
        Assert.Contains("layout: Menu", game.Run("show"));
        Assert.Equal(1, Time.timeScale);

        // In the Baby character's game, back pauses and tapping Pause again resumes.
        game.Run("tap CharacterSelectMenuBaby", "wait 1", "tap Play2", "wait 5");
        Assert.Contains("BackMusic pauses", game.Run("back", "wait 1"));
        Assert.Equal(0, Time.timeScale);
        Assert.Equal(2.8f, game.Find("PauseMenu").transform.position.y, 1);
        game.Run("tap Pause", "wait 1");
        Assert.Equal(1, Time.timeScale);
        game.Run("tap Pause", "wait 1", "tap Menu", "wait 2");
        Assert.Contains("layout: Menu", game.Run("show"));
    }

    [Fact]
    public void SpeedRisesWithDistanceAndSpeedUpUpToItsCap()
    {
        var game = Arcade();
        // Each Hop waits 1.6 seconds, so 13 hops are about 21 seconds of play and read 20km/h;
        // three more read 21km/h.
        for (int i = 0; i < 13; i++) Hop(game);
        Assert.Contains(" speed: 20km/h", game.Run("show"));
        for (int i = 0; i < 3; i++) Hop(game);
        Assert.Contains(" speed: 21km/h", game.Run("show"));
        // 31 SpeedUp taps reach 52km/h and a 32nd changes nothing: the cap.
        for (int i = 0; i < 31; i++) game.Run("tap SpeedUp");
        Assert.Contains(" speed: 52km/h", game.Run("show"));
        game.Run("tap SpeedUp");
        Assert.Contains(" speed: 52km/h", game.Run("show"));
    }
}
