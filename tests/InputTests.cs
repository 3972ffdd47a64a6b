// The rules input rests on: InputManager's focus routing, touch mask, tap fallback, lock and back
// key, and ButtonController's radio looks, cancelled releases and missing click sound. Touch
// phases are fed one frame at a time; probes record what reaches them.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class InputTests
{
    /// <summary>
    /// Shared by both probe kinds and by every test; Place clears it, and the harness turns off
    /// test parallelism, so runs do not interleave.
    /// </summary>
    static readonly List<string> log = new List<string>();

    class Probe : InputBase
    {
        /// <summary>
        /// Sets the inherited focus flag and also registers with InputManager, whose focus list
        /// then routes moves and releases here.
        /// </summary>
        public void Focus() { focus = true; InputManager.Instance.SetFocus(this); }
        public override bool OnTouchDown(Vector2 p) { log.Add("down"); return true; }
        public override bool OnTouchMove(Vector2 p) { log.Add("move"); return true; }
        public override bool OnTouchUp(Vector2 p) { log.Add("up"); return true; }
        public override bool OnTouchExit(Vector2 p) { log.Add("exit"); return true; }
    }

    /// <summary>
    /// Invariant culture keeps the dot as decimal mark, and 0.## drops trailing zeros, so (2, 2.5)
    /// prints as "2 2.5" in the log.
    /// </summary>
    static string At(Vector2 p) { return System.FormattableString.Invariant($"{p.x:0.##} {p.y:0.##}"); }

    class TapProbe : TapController
    {
        public override bool OnTap(Vector2 p) { log.Add("tap " + At(p)); return false; }
        public override bool OnTouchMove(Vector2 p) { log.Add("tap move " + At(p)); return false; }
        /// <summary>
        /// Defers to the base class after logging, so the game's own back-key handling still runs;
        /// the lock test sees the exit dialogue come down.
        /// </summary>
        public override bool OnEsc() { log.Add("esc"); return base.OnEsc(); }
    }

    /// <summary>A probe with a 1x1 box at (x, y) on the layer, and a TapController probe in place of the game's.</summary>
    static Probe Place(float x, float y, int layer)
    {
        var go = new GameObject("Probe");
        go.transform.position = new Vector3(x, y, 0);
        go.layer = layer;
        go.AddComponent<BoxCollider2D>();
        new GameObject("TapProbe").AddComponent<TapProbe>();
        // Cleared after the objects are made, since the static log still holds the previous test's
        // entries.
        log.Clear();
        return go.AddComponent<Probe>();
    }

    /// <summary>Feeds one touch phase at a world point, then runs a few frames.</summary>
    static string Touch(Game game, TouchPhase phase, Vector2 world)
    {
        // Input.Feed takes screen coordinates, so the world point goes through the main camera
        // first; the 0.1-second wait lets the phase be handled.
        Input.Feed(phase, Camera.main.WorldToScreenPoint(world));
        return game.Run("wait 0.1");
    }

    static string Log() { return string.Join(", ", log); }

    [Fact]
    public void FocusedObjectsGetMovesAndEndsOnlyThroughTheFocusList()
    {
        var game = Game.AtMenu();
        Probe probe = Place(2, 2, Scene.TouchLayer);
        Vector2 on = new Vector2(2, 2), off = new Vector2(2, -2);

        // Unfocused, each phase reaches the probe by position: Began gives down, Moved move, Ended
        // up and Canceled exit.
        foreach (TouchPhase phase in new[] { TouchPhase.Began, TouchPhase.Moved, TouchPhase.Ended, TouchPhase.Canceled })
            Touch(game, phase, on);
        Assert.Equal("down, move, up, exit", Log());

        probe.Focus();
        log.Clear();
        // Once focused, Began on the probe logs nothing, while a move off its box at (2, -2) still
        // reaches it and also reaches the tap controller.
        Touch(game, TouchPhase.Began, on);
        Assert.Equal("", Log());
        Touch(game, TouchPhase.Moved, on);
        Assert.Equal("move", Log());
        Touch(game, TouchPhase.Moved, off);
        Assert.Equal("move, move, tap move 2 -2", Log());
        Touch(game, TouchPhase.Ended, on);
        Assert.Equal("move, move, tap move 2 -2, up", Log());
    }

    [Fact]
    public void TouchesOffTheMaskFallBackToTheTapController()
    {
        var game = Game.AtMenu();
        // Layer 0 is outside the touch mask, so the tap controller gets a tap at Began and a move
        // at Moved, and Ended logs nothing.
        Probe probe = Place(2, 2, 0);
        Touch(game, TouchPhase.Began, new Vector2(2, 2));
        Touch(game, TouchPhase.Moved, new Vector2(2, 2.5f));
        Touch(game, TouchPhase.Ended, new Vector2(2, 3));
        Assert.Equal("tap 2 2, tap move 2 2.5", Log());

        // On the touch layer the same box takes the press.
        probe.gameObject.layer = Scene.TouchLayer;
        log.Clear();
        Touch(game, TouchPhase.Began, new Vector2(2, 2));
        Assert.Equal("down", Log());
    }

    [Fact]
    public void LockedListenerReadsNoInputAndTheBackKeyReachesTheTapController()
    {
        var game = Game.AtMenu();
        Place(2, 2, Scene.TouchLayer);
        Vector2 play = game.Find("Play").transform.position;

        // While locked, the Escape key and the touches do nothing: Play keeps its up sprite, no
        // click plays, the probe logs nothing and the exit dialogue stays above y 5.
        InputManager.Instance.LockListener(true);
        Input.FeedKey(KeyCode.Escape);
        string locked = Touch(game, TouchPhase.Began, play);
        Assert.Contains("sprite PlayUp", game.Show("Play"));
        locked += Touch(game, TouchPhase.Ended, play) + Touch(game, TouchPhase.Began, new Vector2(2, 2)) + game.Run("wait 1");
        Assert.Equal("", Log());
        Assert.DoesNotContain("one-shot plays Click", locked);
        Assert.True(game.Find("ExitDialogue").transform.position.y > 5);

        InputManager.Instance.LockListener(false);
        // After unlocking, one back logs exactly one esc, so the Escape fed during the lock was
        // not kept, and the base handler brings the dialogue down to y 0.
        game.Run("back", "wait 1");
        Assert.Equal("esc", Log());
        Assert.Equal(0, game.Find("ExitDialogue").transform.position.y, 1);
    }

    [Fact]
    public void RadioButtonLooksFollowItsStateWhilePressedAndReleased()
    {
        var game = Game.AtMenu();
        game.Run("tap ShowMenu", "wait 1");
        Vector2 music = game.Find("Music").transform.position;

        // The radio button shows its state while pressed: first MusicDown, then MusicOffDown after
        // the release toggles it, and dragging two units off and back swaps Up and Down.
        Touch(game, TouchPhase.Began, music);
        Assert.Contains("sprite MusicDown", game.Show("Music"));
        Touch(game, TouchPhase.Ended, music);
        Touch(game, TouchPhase.Began, music);
        Assert.Contains("sprite MusicOffDown", game.Show("Music"));
        Touch(game, TouchPhase.Moved, music + new Vector2(0, -2));
        Assert.Contains("sprite MusicOffUp", game.Show("Music"));
        Touch(game, TouchPhase.Moved, music);
        Assert.Contains("sprite MusicOffDown", game.Show("Music"));
    }

    [Fact]
    public void ReleaseOffTheButtonCancelsAndAMissingClickSoundOnlyWarns()
    {
        var game = Game.AtMenu();
        Vector2 play = game.Find("Play").transform.position;
        Vector2 baby = game.Find("CharacterSelectMenuBaby").transform.position;

        // Pressing Play and dragging onto the Baby button lets Play go up without pressing Baby;
        // releasing there does nothing: no click, still the menu, ModeSelectMenu at local y 0 and
        // no focused object left.
        string output = Touch(game, TouchPhase.Began, play);
        Assert.Contains("sprite PlayDown", game.Show("Play"));
        output += Touch(game, TouchPhase.Moved, baby);
        Assert.Contains("sprite PlayUp", game.Show("Play"));
        Assert.Contains("sprite CharacterSelectMenuBabyUp", game.Show("CharacterSelectMenuBaby"));
        output += Touch(game, TouchPhase.Ended, baby) + game.Run("wait 1", "show");
        Assert.DoesNotContain("one-shot plays Click", output);
        Assert.Contains("layout: Menu", output);
        Assert.Equal(0, game.Find("ModeSelectMenu").transform.localPosition.y, 1);
        Assert.False(InputManager.Instance.HasFocusedObjects());

        game.Get<ButtonController>("ShowMenu").click_sound = null;
        Assert.DoesNotContain("one-shot plays Click", game.Run("tap ShowMenu"));
        Assert.Contains("angle 0,", game.Show("Menu_btn")); // the action still runs
    }
}
