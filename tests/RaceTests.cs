// The race, its finish and the tutorial, and the rule of the finish order.
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class RaceTests
{
    /// <summary>
    /// Opens the menu with the given prefs file and seed, picks Pro or Baby, then taps Play2 so the
    /// race starts.
    /// </summary>
    static Game Race(bool pro, int seed = 1, string prefs = null)
    {
        var game = Game.AtMenu(prefs, seed);
        game.Run(pro ? "tap CharacterSelectMenuPro" : "tap CharacterSelectMenuBaby", "wait 1");
        game.Run("tap Play2");
        return game;
    }

    /// <summary>
    /// Riders are spawned as clones, so the name from Scene.Riders carries the (Clone) suffix.
    /// </summary>
    static GameObject Rider(Game game, int id) { return game.Find(Scene.Riders[id] + "(Clone)"); }

    /// <summary>
    /// Finds the player's own rider through the controller's playerID.
    /// </summary>
    static Transform Player(Game game) { return Rider(game, Playground2Controller.Instance.playerID).transform; }

    [Fact]
    public void BabyRaceDrivesInCountsDownAndRunsWithTheCameraOnThePlayer()
    {
        var game = Race(false);
        // The first 8 s reach the Ready call. Leaving through back and the menu and then starting
        // again checks that the second race restarts its intro, with no Steady call in its first
        // 1.5 s.
        Assert.Contains("one-shot plays Ready", game.Run("wait 8"));
        game.Run("back", "wait 1", "tap Menu", "wait 3", "tap CharacterSelectMenuBaby", "wait 1", "tap Play2");
        string start = game.Run("wait 1.5");
        Assert.Contains("analytics: screen Baby Racing", start);
        Assert.DoesNotContain("Steady", start);
        // Four of the five riders take part. After 1.5 s exactly one is already past x -10, and
        // after the 9 s countdown all are past -9.
        var riders = Enumerable.Range(0, 5).Select(i => Rider(game, i)).Where(r => r.activeInHierarchy).ToArray();
        Assert.Equal(4, riders.Length);
        Assert.Single(riders, r => r.transform.position.x > -10);
        Assert.Equal(30, riders[0].GetComponent<PlayerParams>().Motors[1].motor.maxMotorTorque);

        string countdown = game.Run("wait 9");
        Assert.Contains("one-shot plays Ready", countdown);
        Assert.Contains("one-shot plays Go", countdown);
        Assert.Contains("BackMusic plays RaceMusic (loop True", countdown);
        Assert.All(riders, r => Assert.True(r.transform.position.x > -9));

        // Over 3 s of racing the player gains more than 5 units. The camera stays 2 to 5 units
        // ahead of the player and the first progress icon moves forward.
        float x = Player(game).position.x, bar = game.Value("ProgressIcon0", "position");
        string race = game.Run("wait 3");
        Assert.True(Player(game).position.x > x + 5);
        Assert.InRange(game.Find("ActionCam").transform.position.x - Player(game).position.x, 2, 5);
        Assert.True(game.Value("ProgressIcon0", "position") > bar);
        // A tap at 0,0 jumps, and 0.3 s later the rider is above y -2.
        Assert.Contains("one-shot plays Jump", game.Run("tap 0 0"));
        game.Run("wait 0.3");
        Assert.True(Player(game).position.y > -2);

        // Waits up to 30 s for the worm to reach x 0, keeping the log so the Hop sound can be
        // found. The worm must then be ahead of the player, and a tap on it plays Hide.
        for (int i = 0; i < 30 && game.Find("Worm").transform.position.x < 0; i++) race += game.Run("wait 1");
        Assert.True(game.Find("Worm").transform.position.x > Player(game).position.x);
        Assert.Contains(game.Find("Racing").GetComponentsInChildren<DecorationController>(), d => d.transform.position.x > 0);
        Assert.Contains("one-shot plays Hop", race);
        game.Run("tap WormTouch");
        Assert.Contains("animation Hide", game.Show("Worm"));
    }

    [Fact]
    public void ProRaceSpeedsUpOnTapsAndJumpsOnSwipeAndTheJumpButton()
    {
        var game = Race(true);
        // 16 s covers the intro and countdown. In Pro mode the Jump button sits at y -4.8.
        Assert.Contains("analytics: screen Pro Racing", game.Run("wait 16"));
        Assert.Equal(-4.8f, game.Find("Jump").transform.position.y, 1);
        var body = Player(game).GetComponent<Rigidbody2D>();
        float slow = body.velocity.x;
        // Twenty taps 0.05 s apart must raise the player's x velocity by more than 0.5.
        for (int i = 0; i < 20; i++) game.Run("tap 0 2", "wait 0.05");
        Assert.True(body.velocity.x > slow + 0.5f);

        game.Run("wait 1.5");
        // An upward swipe jumps. After 2 s to land, the Jump button jumps again.
        Assert.Contains("one-shot plays Jump", game.Run("swipe 0 -2 0 0.5"));
        game.Run("wait 2");
        Assert.Contains("one-shot plays Jump", game.Run("tap Jump"));
    }

    [Fact]
    public void FinishShowsThePodiumAndATapGoesBackToTheMenu()
    {
        var game = Race(false);
        string log = "";
        // Waits up to 90 s for the congratulations to finish, keeping the log to check which sound
        // played.
        for (int i = 0; i < 90 && !PrisesController.Instance.CongratulationsFinished(); i++) log += game.Run("wait 1");
        var order = Playground2Controller.Instance.finish_order;
        // The finish order holds each of the four racers once. The first three appear on the
        // podium, both by name and by face sprite.
        Assert.Equal(4, order.Count);
        Assert.Equal(4, order.Distinct().Count());
        string podium = game.Run("show");
        for (int i = 0; i < 3; i++)
        {
            Assert.Contains("FaceName" + i + ": " + Scene.Riders[order[i]], podium);
            Assert.Contains("sprite " + Scene.Riders[order[i]] + ",", game.Show("Face" + i));
        }
        Assert.Equal(1, game.Value("PrisesBackground", "alpha"));
        // Rider 0 in first place expects the laugh; any other winner expects the cheer.
        Assert.Contains(order[0] == 0 ? "one-shot plays WinnerLaugh" : "one-shot plays Hurray", log);

        // A tap returns to the menu and clears the prize background to alpha 0.
        game.Run("tap 0 0", "wait 2");
        Assert.Contains("layout: Menu", game.Run("show"));
        Assert.Equal(0, game.Value("PrisesBackground", "alpha"));
        // The menu's endless NoAds wobble runs once, however often the menu has opened.
        var tweens = (System.Collections.IEnumerable)typeof(DG.Tweening.Core.TweenManager)
            .GetField("active", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        // DOTween keeps its live tweens in the private static TweenManager.active list and each
        // loop count in the private Tween.loops field. A negative count means looping without end.
        FieldInfo loops = typeof(DG.Tweening.Tween).GetField("loops", BindingFlags.NonPublic | BindingFlags.Instance);
        Assert.Single(tweens.Cast<DG.Tweening.Tween>(), t => (int)loops.GetValue(t) < 0);
    }

    [Fact]
    public void OnceThePlayerIsInTheRestAreOrderedByPosition()
    {
        var game = Race(false);
        // 12 s into the race, the other active riders are placed at x 50, 60 and 70, in the order
        // of others.
        game.Run("wait 12");
        var race = Playground2Controller.Instance;
        int[] others = Enumerable.Range(0, 5).Where(i => i != race.playerID && Rider(game, i).activeInHierarchy).ToArray();
        for (int i = 0; i < others.Length; i++) Rider(game, others[i]).transform.position = new Vector3(50 + 10 * i, -2.3f, 0);
        // When the player finishes, the rest are ranked by x, furthest first: others[2] at 70,
        // others[1] at 60, others[0] at 50. Later, others[0] reaching the finish does not move it
        // up.
        race.PlayerAtFinish(race.playerID);
        race.PlayerAtFinish(others[0]);
        Assert.Equal(new[] { race.playerID, others[2], others[1], others[0] }, race.finish_order);
    }

    [Fact]
    public void TutorialShowsForTheModeHidesOnATapAndDontShowIsKept()
    {
        var game = Game.AtMenu();
        // Opened from the menu, the tutorial shows the mode1 page with holder scale and back alpha
        // at 1, and it blocks Play until a tap hides it.
        game.Run("tap ShowMenu", "wait 1", "tap ShowTutorial", "wait 1");
        Assert.True(TutorialController.Instance.isShown);
        Assert.Equal(1, game.Value("Holder", "scale"));
        Assert.Equal(1, game.Value("TutorialBack", "alpha"));
        Assert.StartsWith("mode1: active", game.Show("mode1"));
        Assert.False(game.Get<Collider2D>("Play").enabled);
        game.Run("tap 0 2.5", "wait 1");
        Assert.False(TutorialController.Instance.isShown);
        Assert.Equal(0, game.Value("Holder", "scale"));
        Assert.True(game.Get<Collider2D>("Play").enabled);

        // In a Pro race the tutorial is still hidden after 4 s but shows the mode2 page by 6 s.
        game.Run("tap CharacterSelectMenuPro", "wait 1", "tap Play2", "wait 4");
        Assert.False(TutorialController.Instance.isShown);
        game.Run("wait 2");
        Assert.True(TutorialController.Instance.isShown);
        Assert.StartsWith("mode2: active", game.Show("mode2"));
        // The Toggle writes DontShow=1 to the prefs, so a new Pro race on the same prefs shows no
        // tutorial after 8 s.
        game.Run("tap Toggle");
        Assert.Contains("DontShow=1", File.ReadAllText(game.Prefs));
        game.Run("tap 0 2.5", "wait 1", "tap Pause", "wait 1", "tap Menu", "wait 2");

        var again = Race(true, 1, game.Prefs);
        again.Run("wait 8");
        Assert.False(TutorialController.Instance.isShown);
        Assert.Equal(0, again.Value("Holder", "scale"));
    }
}
