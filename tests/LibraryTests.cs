// The rules of two libraries inside the game, on objects of the test's own with no scene:
// AudioController (enable, volume, tracked sources, pause, Init) and GEffects with GTransitions
// (tweens, delays, callbacks, cancel, complete, pause, destroyed objects, Fade, Show/HideItem).
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class LibraryTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test captures into its own empty writer.
    /// </summary>
    readonly StringWriter output = new StringWriter();

    /// <summary>
    /// Resets the engine, points PlayerPrefs at a new file and re-runs both Inits, then turns music
    /// and sounds on at full volume, so no test inherits AudioController's static settings from
    /// another.
    /// </summary>
    public LibraryTests()
    {
        Engine.Reset();
        PlayerPrefs.path = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid() + ".txt");
        Engine.Out = output;
        Engine.LoadScene();
        GTransitions.Init();
        AudioController.Init();
        Settings(true, 1, true, 1);
    }

    static void Settings(bool music, float musicVolume, bool sounds, float soundsVolume)
    {
        AudioController.EnableMusic(music);
        AudioController.SetMusicVolume(musicVolume);
        AudioController.EnableSounds(sounds);
        AudioController.SetSoundsVolume(soundsVolume);
    }

    /// <summary>
    /// Returns everything printed since the last call and empties the writer, so a check sees only
    /// new lines.
    /// </summary>
    string Take()
    {
        string s = output.ToString();
        output.GetStringBuilder().Clear();
        return s;
    }

    static AudioSource Source(string name, string clip)
    {
        var src = new GameObject(name).AddComponent<AudioSource>();
        src.clip = new AudioClip(clip, 10);
        return src;
    }

    static SpriteRenderer Sprite(string name, Transform parent = null)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        return go.AddComponent<SpriteRenderer>();
    }

    // A frame, then the tweens, as GameManager does.
    static void Run(float dt) { Engine.Step(dt); GTransitions.Update(); }

    /// <summary>
    /// Compares the three components exactly, and a failure prints them all.
    /// </summary>
    static void Same(Vector3 e, Vector3 a) { Assert.Equal((e.x, e.y, e.z), (a.x, a.y, a.z)); }

    [Fact]
    public void VolumeAndEnableReachOnlyTrackedSourcesAndKeepTheLevel()
    {
        // Music at 0.5 and sounds at 0.8; a started source takes its category's level.
        Settings(true, 0.5f, true, 0.8f);
        var music = Source("Music", "Tune");
        var stream = Source("Engine", "Motor");
        AudioController.PlayMusic(music);
        AudioController.PlayMusic(music);
        AudioController.PlayStream(stream, null, true);
        Assert.Equal(0.5f, music.volume);
        Assert.Equal(0.8f, stream.volume);

        AudioController.EnableMusic(false);
        Assert.Equal(0, music.volume);
        Assert.Equal(0.8f, stream.volume);
        // With sounds disabled, a new level is stored but not applied: the stream stays at 0, a
        // stream started now starts at 0, and PlaySound prints no one-shot.
        AudioController.EnableSounds(false);
        AudioController.SetSoundsVolume(0.6f);
        Assert.Equal(0, stream.volume);
        var late = Source("Late", "Horn");
        AudioController.PlayStream(late);
        Assert.Equal(0, late.volume);
        AudioController.PlaySound(new AudioClip("Click", 1));
        Assert.DoesNotContain("one-shot", Take());

        // Enabling again applies the last stored level, 0.6 rather than the earlier 0.8, and music
        // returns to 0.5.
        AudioController.EnableSounds(true);
        AudioController.EnableMusic(true);
        Assert.Equal(0.6f, stream.volume);
        Assert.Equal(0.5f, music.volume);
        AudioController.PlaySound(new AudioClip("Click", 1));
        Assert.Contains("sound: one-shot plays Click (loop False, volume 0.6)", Take());

        // Played twice, stopped once: forgotten all the same.
        AudioController.StopMusic(music);
        AudioController.StopStream(stream);
        Assert.Contains("sound: Music stops Tune", Take());
        // Once stopped, the sources are no longer tracked, so these changes leave them at 0.5 and
        // 0.6.
        AudioController.SetMusicVolume(0.3f);
        AudioController.EnableMusic(false);
        AudioController.EnableSounds(false);
        Assert.Equal(0.5f, music.volume);
        Assert.Equal(0.6f, stream.volume);
    }

    [Fact]
    public void PauseResumesEveryCategorySoAMutedOneIsHeardOnceEnabledAndInitReadsTheSettingsBack()
    {
        var music = Source("Music", "Tune");
        var stream = Source("Engine", "Motor");
        AudioController.PlayMusic(music);
        AudioController.PlayStream(stream, null, true);
        Take();
        AudioController.Pause(true);
        string paused = Take();
        Assert.Contains("sound: Music pauses Tune", paused);
        Assert.Contains("sound: Engine pauses Motor", paused);

        // Resuming while sounds are muted still restarts the stream, so enabling sounds later
        // makes it heard at once, at volume 1.
        AudioController.EnableSounds(false);
        AudioController.Pause(false);
        Assert.Contains("sound: Music plays Tune", Take());
        AudioController.EnableSounds(true);
        Assert.True(stream.isPlaying);
        Assert.Equal(1, stream.volume);

        // Saves music off at 0.4 and sounds on at 0.7, then changes them without saving; after the
        // reset Init gives music 0 and sounds 0.7, the saved values, and enabling music brings
        // back 0.4.
        Settings(false, 0.4f, true, 0.7f);
        PlayerPrefs.Save();
        Settings(true, 1, false, 1);
        Engine.Reset();
        Engine.Out = output;
        Engine.LoadScene();
        AudioController.Init();
        var again = Source("Music", "Tune");
        var sound = Source("Engine", "Motor");
        AudioController.PlayMusic(again);
        AudioController.PlayStream(sound);
        Assert.Equal(0, again.volume);
        Assert.Equal(0.7f, sound.volume);
        AudioController.EnableMusic(true);
        Assert.Equal(0.4f, again.volume);
    }

    [Fact]
    public void EachKindOfTweenGoesFromItsStartToItsTargetAfterItsDelay()
    {
        var mover = Sprite("Mover");
        mover.transform.position = new Vector3(1, 2, 5);
        var turner = Sprite("Turner");
        turner.transform.rotation = Quaternion.Euler(0, 0, 350);
        var grower = Sprite("Grower");
        grower.transform.localScale = new Vector3(1, 1, 4);
        var fader = Sprite("Fader");
        fader.color = new Color(1, 0.5f, 0.25f, 1);
        var late = Sprite("Late");
        // Move is relative and MoveTo absolute: mover goes by (3, -1) from (1, 2) to (4, 1),
        // keeping z 5, and is at (2.5, 1.5) halfway.
        GEffects.Move(mover.gameObject, 1, 3, -1);
        // Rotate adds 30 degrees to 350, passing through 0: halfway eulerAngles.z reads 365 - 360
        // = 5, at the end 20.
        GEffects.Rotate(turner.gameObject, 1, 30);
        // Scale goes from (1, 1) to (3, 5), is (2, 3) halfway, and leaves z at 4.
        GEffects.Scale(grower.gameObject, 1, 3, 5);
        GEffects.FadeOut(fader.gameObject, 1);
        // With a 0.5 delay and 0.5 duration, late stays at zero for the first 0.5 s, is halfway at
        // (2, 2) after 0.75 s and lands on (4, 4) after 1 s.
        GEffects.MoveTo(late.gameObject, 0.5f, 4, 4, 0.5f);

        Run(0.5f);
        Same(new Vector3(2.5f, 1.5f, 5), mover.transform.position);
        Assert.Equal(5, turner.transform.eulerAngles.z, 2);
        Same(new Vector3(2, 3, 4), grower.transform.localScale);
        Assert.Equal(new Color(1, 0.5f, 0.25f, 0.5f), fader.color);
        Same(Vector3.zero, late.transform.position);

        Run(0.25f);
        Same(new Vector3(2, 2, 0), late.transform.position);
        Run(0.25f);
        Same(new Vector3(4, 1, 5), mover.transform.position);
        Assert.Equal(20, turner.transform.eulerAngles.z, 2);
        Same(new Vector3(3, 5, 4), grower.transform.localScale);
        Assert.Equal(new Color(1, 0.5f, 0.25f, 0), fader.color);
        Same(new Vector3(4, 4, 0), late.transform.position);
    }

    [Fact]
    public void StartRunsOnceAfterTheDelayAndEndsRunInCreationOrderAfterTheTarget()
    {
        var log = new StringBuilder();
        SpriteRenderer a = Sprite("A"), b = Sprite("B"), c = Sprite("C");
        GEffects.MoveTo(a.gameObject, 0.5f, 1, 0, 0, () => log.Append("a-start "), () => log.Append("a-end@" + a.transform.position.x + " "));
        GEffects.MoveTo(b.gameObject, 0.25f, 1, 0, 0.25f, () => log.Append("b-start "), () => log.Append("b-end "));
        GEffects.Scale(c.gameObject, 0.5f, 2, 2, 0, null, () =>
        {
            log.Append("c-end ");
            GEffects.MoveTo(c.gameObject, 0.25f, 5, 0, 0, null, () => log.Append("chain-end "));
        });

        // At 0.25 s only a has started; b's delay is just over but its start comes on the next
        // update.
        Run(0.25f);
        Assert.Equal("a-start ", log.ToString());
        // In the second update b starts before any end callback, then the ends run a, b, c in
        // creation order, and a already sees its target x 1.
        Run(0.25f);
        Assert.Equal("a-start b-start a-end@1 b-end c-end ", log.ToString());
        // The MoveTo chained in c's end callback does not move c in that update; it lands on (5,
        // 0, 0) one 0.25 s update later.
        Same(Vector3.zero, c.transform.position);
        Run(0.25f);
        Assert.EndsWith("c-end chain-end ", log.ToString());
        Same(new Vector3(5, 0, 0), c.transform.position);
    }

    [Fact]
    public void CancelCompletePauseAndADestroyedObject()
    {
        var log = new StringBuilder();
        SpriteRenderer cancelled = Sprite("Cancelled"), completed = Sprite("Completed"),
            paused = Sprite("Paused"), doomed = Sprite("Doomed"), held = Sprite("Held");
        GEffects.MoveTo(cancelled.gameObject, 1, 4, 0, 0, null, () => log.Append("cancelled "));
        GEffects.Rotate(cancelled.gameObject, 1, 90, 0, null, () => log.Append("cancelled "));
        GEffects.MoveTo(completed.gameObject, 1, 4, 0, 0, null, () => log.Append("completed "));
        GEffects.MoveTo(paused.gameObject, 1, 4, 0, 0, null, () => log.Append("paused "));
        GEffects.MoveTo(doomed.gameObject, 1, 4, 0, 0, null, () => log.Append("doomed "));
        GEffects.MoveTo(held.gameObject, 1, 4, 0, 0, null, () => log.Append("held "));
        // After one 0.25 s update every mover is at x 1 and cancelled's rotation at 22.5.
        Run(0.25f);
        GEffects.PauseTransition(held.gameObject, true);

        // One cancel stops both tweens on the object, so the second call finds none and returns
        // false, and no end callback runs.
        Assert.True(GEffects.CancelTransition(cancelled.gameObject));
        Assert.False(GEffects.CancelTransition(cancelled.gameObject));
        Assert.True(GEffects.CompleteTransition(completed.gameObject));
        Assert.True(GEffects.CompleteTransition(held.gameObject)); // paused: completing still lands it
        // Completing does not move the object at once; the next update lands completed and held,
        // paused or not, on x 4 and runs their end callbacks.
        Assert.Equal(1, completed.transform.position.x);
        GEffects.PauseTransition(paused.gameObject, true);
        // The destroyed object's tween ends with no callback.
        UnityEngine.Object.Destroy(doomed.gameObject);
        Run(0.25f);
        Assert.Equal(1, cancelled.transform.position.x);
        Assert.Equal(22.5f, cancelled.transform.eulerAngles.z, 2);
        Assert.Equal(4, completed.transform.position.x);
        Assert.Equal(4, held.transform.position.x);
        Assert.Equal("completed held ", log.ToString());
        Assert.Equal(1, paused.transform.position.x);

        // Resumed, paused carries on from its quarter: x 2 after another 0.25 s, then the end and
        // its callback 0.5 s later.
        GEffects.PauseTransition(paused.gameObject, false);
        Run(0.25f);
        Assert.Equal(2, paused.transform.position.x);
        Run(0.5f);
        Assert.Equal("completed held paused ", log.ToString());
        // Take has not run earlier in this test, so this counts the warnings of the whole test:
        // exactly one.
        Assert.Single(Regex.Matches(Take(), "WARNING: .* id '5' doesn`t exist"));
    }

    [Fact]
    public void FadeWritesItsStartAtOnceAndShowHideItemCallBackOnce()
    {
        var single = Sprite("Single");
        // Fade writes its start alpha 0 at once, before the 0.5 s delay; 0.25 s into the fade it
        // reads 0.5, and it reaches 1 at the end.
        GEffects.Fade(single.gameObject, 0.5f, 0, 1, 0.5f);
        Assert.Equal(0, single.color.a);
        Run(0.25f);
        Assert.Equal(0, single.color.a);
        Run(0.5f);
        Assert.Equal(0.5f, single.color.a, 3);
        Run(0.25f);
        Assert.Equal(1, single.color.a);

        int calls = 0;
        // With duration 0, HideItem and ShowItem set the alpha and call back before returning,
        // once each.
        GEffects.HideItem(single.gameObject, 0, () => calls++);
        Assert.Equal(0, single.color.a);
        Assert.Equal(1, calls);
        GEffects.ShowItem(single.gameObject, 0, () => calls++);
        Assert.Equal(1, single.color.a);
        Assert.Equal(2, calls);
        GEffects.HideItem(single.gameObject, 0.5f, () => calls++);
        Run(0.5f);
        Assert.Equal(0, single.color.a);
        Assert.Equal(3, calls);

        var parent = Sprite("Parent");
        var child = Sprite("Child", parent.transform);
        var grandchild = Sprite("Grandchild", child.transform);
        SpriteRenderer[] all = { parent, child, grandchild };
        // With the last argument true the whole subtree fades, but the callback runs once per
        // call, not per renderer: 4 after the instant hide, still 4 midway through the show, 5
        // when it ends.
        GEffects.HideItem(parent.gameObject, 0, () => calls++, true);
        Assert.All(all, r => Assert.Equal(0, r.color.a));
        Assert.Equal(4, calls);
        GEffects.ShowItem(parent.gameObject, 0.5f, () => calls++, true);
        Run(0.25f);
        Assert.All(all, r => Assert.Equal(0.5f, r.color.a, 3));
        Assert.Equal(4, calls);
        Run(0.25f);
        Assert.All(all, r => Assert.Equal(1, r.color.a));
        Assert.Equal(5, calls);
    }
}
