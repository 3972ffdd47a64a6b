// The game's scene, built in code as the engine would load it: every controller with the fields its
// jobs read, blank placeholder art (named sprites) and named sound clips with lengths. Buttons are
// named after their ButtonController.Button type, other objects after the field that holds them.
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the whole scene by side effect. Small static helpers create GameObjects, attach
/// components and fill controller fields, and Build runs the sections in a fixed order. The menu's
/// colliders and the race's cameras are handed on to the weather and tutorial sections that need
/// them.
/// </summary>
public static class Scene
{
    /// <summary>
    /// These numbers serve both as GameObject.layer values and, shifted, as masks: 1 &lt;&lt; 5 =
    /// 32 for touch input, 1 &lt;&lt; 8 = 256 for ground checks and 1 &lt;&lt; 9 = 512 for
    /// barriers.
    /// </summary>
    public const int TouchLayer = 5, GroundLayer = 8, BarrierLayer = 9;

    /// <summary>
    /// Sprites are cached by name, so every request for the same name returns the same Sprite
    /// instance. Build clears this cache first, so a rebuild starts from an empty set.
    /// </summary>
    static readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();
    /// <summary>
    /// Clips are cached by name as well, and the first call's length wins. Clip("Quack", 0.5f)
    /// asked for twice gives one object, and a later call under that name with another length would
    /// still return the first clip.
    /// </summary>
    static readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
    /// <summary>
    /// Button reads this shared click sound when it makes each button, so Build has to assign it
    /// before any section runs.
    /// </summary>
    static AudioClip click;

    #region Helpers
    static Sprite Art(string name)
    {
        // Lookup or create: on a miss, the chained assignment stores the new sprite in the cache
        // and also leaves it in s for the return.
        if (!sprites.TryGetValue(name, out Sprite s)) sprites[name] = s = new Sprite(name);
        return s;
    }

    static AudioClip Clip(string name, float length = 1)
    {
        if (!clips.TryGetValue(name, out AudioClip c)) clips[name] = c = new AudioClip(name, length);
        return c;
    }

    /// <summary>
    /// Passing false to SetParent makes x and y local offsets from the parent rather than world
    /// coordinates. With no parent, the object stays at the root and x and y are world positions.
    /// </summary>
    static GameObject Node(string name, Transform parent = null, float x = 0, float y = 0)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, 0);
        return go;
    }

    /// <summary>
    /// The sprite name defaults to the object's own name, so Sprite("Logo", ...) draws the sprite
    /// "Logo". An alpha of 0 is used for full-screen backgrounds that start invisible.
    /// </summary>
    static SpriteRenderer Picture(GameObject go, string sprite = null, float alpha = 1)
    {
        var r = go.AddComponent<SpriteRenderer>();
        r.sprite = Art(sprite ?? go.name);
        r.color = new Color(1, 1, 1, alpha);
        return r;
    }

    /// <summary>
    /// Shorthand for a node that shows a sprite named after itself; most visible objects in the
    /// scene are made this way.
    /// </summary>
    static GameObject Sprite(string name, Transform parent, float x = 0, float y = 0, float alpha = 1)
    {
        GameObject go = Node(name, parent, x, y);
        Picture(go, null, alpha);
        return go;
    }

    /// <summary>
    /// ox and oy shift the box away from the object's pivot. A trigger box only reports overlaps,
    /// while a non-trigger box blocks other bodies.
    /// </summary>
    static BoxCollider2D Box(GameObject go, float w, float h, bool trigger = false, float ox = 0, float oy = 0)
    {
        var b = go.AddComponent<BoxCollider2D>();
        b.size = new Vector2(w, h);
        b.offset = new Vector2(ox, oy);
        b.isTrigger = trigger;
        return b;
    }

    /// <summary>
    /// The object takes the enum's text as its name and starts on the "&lt;type&gt;Up" sprite. A
    /// radio button gets four sprites and a plain one gets two, so Sounds gives SoundsUp,
    /// SoundsDown, SoundsOffUp and SoundsOffDown. The 1.2×1.2 trigger sits on the touch layer, so
    /// the input mask of 32 can hit it.
    /// </summary>
    static ButtonController Button(ButtonController.Button type, Transform parent, float x, float y, bool radio = false)
    {
        GameObject go = Node(type.ToString(), parent, x, y);
        go.layer = TouchLayer;
        Picture(go, type + "Up");
        Box(go, 1.2f, 1.2f, true);
        var b = go.AddComponent<ButtonController>();
        b.type = type;
        b.radio = radio;
        b.sprites = radio
            ? new[] { Art(type + "Up"), Art(type + "Down"), Art(type + "OffUp"), Art(type + "OffDown") }
            : new[] { Art(type + "Up"), Art(type + "Down") };
        b.click_sound = click;
        return b;
    }

    static Text Label(string name, Transform parent, float x, float y, string text = "")
    {
        var t = Node(name, parent, x, y).AddComponent<Text>();
        t.text = text;
        return t;
    }

    static AudioSource Source(string name, Transform parent) { return Node(name, parent).AddComponent<AudioSource>(); }

    /// <summary>
    /// Defaults make a looping system that waits to be played. A Renderer is added to the same
    /// object before the ParticleSystem is attached.
    /// </summary>
    static ParticleSystem Particles(string name, Transform parent, bool playOnAwake = false, bool loop = true)
    {
        GameObject go = Node(name, parent);
        go.AddComponent<Renderer>();
        var p = go.AddComponent<ParticleSystem>();
        p.playOnAwake = playOnAwake;
        p.loop = loop;
        return p;
    }

    /// <summary>
    /// loop is the clip stored as the idle loop. One-shot clips go into the clips table keyed by
    /// their own name, so a duplicate name replaces the earlier clip.
    /// </summary>
    static Animator Animated(GameObject go, AnimationClip loop = null, params AnimationClip[] oneShots)
    {
        var a = go.AddComponent<Animator>();
        a.loop = loop;
        foreach (AnimationClip c in oneShots) a.clips[c.name] = c;
        return a;
    }

    /// <summary>
    /// Calls GetComponent on each object in order, so the returned array lines up index for index
    /// with the objects passed in.
    /// </summary>
    static T[] Components<T>(IEnumerable<GameObject> objects)
    {
        var list = new List<T>();
        foreach (GameObject go in objects) list.Add(go.GetComponent<T>());
        return list.ToArray();
    }
    #endregion

    /// <summary>
    /// A rider's index here is its ID throughout the scene: prefab slot, progress icon, sorting
    /// offset and sprite names. The achievements screen uses only indices 1 to 4.
    /// </summary>
    public static readonly string[] Riders = { "Rosie", "Max", "Lily", "Ben", "Zoe" };

    /// <summary>Builds the whole scene; Engine.LoadScene then wakes it.</summary>
    public static void Build()
    {
        // Emptying both caches makes the sprites and clips of this build separate from those of
        // any earlier build.
        sprites.Clear();
        clips.Clear();
        // The click clip is made first because every Button call below copies it.
        click = Clip("Click", 0.2f);

        var camera = Node("Main Camera");
        // Camera.main finds the camera by this tag, and BuildRacing reads Camera.main, so the
        // camera must exist before BuildRacing runs.
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0, 0, -10);
        var main = camera.AddComponent<Camera>();
        // An orthographic size of 5 shows 10 units of height, from y -5 to 5. The 18×10
        // full-screen sprites in this file are scaled to cover that height, and 18 units of width
        // covers views up to an aspect of 1.8.
        main.orthographicSize = 5;
        main.clearFlags = CameraClearFlags.SolidColor;

        var gameManager = Node("GameManager").AddComponent<GameManager>();
        gameManager.fadeScreen = Sprite("FadeScreen", null);
        gameManager.fadeScreen.transform.localScale = new Vector3(18, 10, 1);

        // Touch input only hits colliders on layer 5, which is why buttons, the swipe area, the
        // duck and the tree are all placed on TouchLayer.
        Node("InputManager").AddComponent<InputManager>().touchInputMask = 1 << TouchLayer;
        Node("TapController").AddComponent<TapController>();
        Node("LocationManager").AddComponent<LocationManager>();
        Node("AdmobManager").AddComponent<AdmobManager>();
        Node("BillingManager").AddComponent<BillingManager>();

        // Both lights are made here and passed to BuildWeather, which hands them to the weather
        // and clouds controllers.
        Light general = Node("GeneralLight").AddComponent<Light>();
        Light foreground = Node("ForegroundLight").AddComponent<Light>();

        var splash = Node("Splash");
        splash.AddComponent<SplashController>().self = splash;
        Sprite("Logo", splash.transform);

        // The order matters: BuildMenu returns the colliders the tutorial needs, and BuildRacing
        // returns the cameras and HUD that both BuildWeather and BuildTutorial take.
        List<Collider2D> menuButtons = BuildMenu();
        BuildArcade();
        Racing race = BuildRacing();
        BuildWeather(race, general, foreground);
        BuildTutorial(menuButtons, race);
    }

    /// <summary>
    /// Returns the colliders of every button added to the list plus the swipe area. The same set is
    /// stored as menu.ButtonsToDisable.
    /// </summary>
    static List<Collider2D> BuildMenu()
    {
        var root = Node("Menu");
        var menu = root.AddComponent<MenuController>();
        menu.self = root;
        Transform r = root.transform;
        menu.Music = Clip("MenuMusic", 60);
        menu.Intro = Clip("MenuIntro", 3);
        menu.BackMusic = Source("BackMusic", r);
        menu.Characters = new Sprite[Riders.Length];
        for (int i = 0; i < Riders.Length; i++) menu.Characters[i] = Art(Riders[i]);
        menu.CharactersLtext = (string[])Riders.Clone();
        // With the view spanning y -5 to 5, the label at y 10, the mode menu at y -8 and the
        // character select at y 10 all start outside the view.
        menu.Label = Sprite("Label", r, 0, 10).transform;

        var buttons = new List<ButtonController>();
        var modes = Node("ModeSelectMenu", r, 0, -8).transform;
        menu.ModeSelectMenu = modes;
        buttons.Add(Button(ButtonController.Button.Play, modes, -4, 0));
        menu.PlayButton = buttons[0].transform;
        buttons.Add(Button(ButtonController.Button.CharacterSelectMenuBaby, modes, 0, 0));
        buttons.Add(Button(ButtonController.Button.CharacterSelectMenuPro, modes, 4, 0));

        var select = Node("CharacterSelectMenu", r, 0, 10).transform;
        menu.CharacterSelectMenu = select;
        menu.CharactersT = new Transform[2];
        // Two holders are built, each with a name label 1.6 units below its picture.
        for (int i = 0; i < 2; i++)
        {
            GameObject holder = Sprite("Character" + i, select, 0, 0.5f);
            Label("CharacterName" + i, holder.transform, 0, -1.6f);
            menu.CharactersT[i] = holder.transform;
        }
        // Only the first holder is visible at first, because the second starts at zero scale.
        menu.CharactersT[1].localScale = Vector3.zero;
        // The swipe area is a 5×3.4 touch-layer trigger centred on the character pictures.
        var swipe = Node("SwipeArea", select, 0, 0.5f);
        swipe.layer = TouchLayer;
        Box(swipe, 5, 3.4f, true);
        var swipeController = swipe.AddComponent<SwipeController>();
        swipeController.HorisontalLimit = 1;
        swipeController.HorisontalCheck = true;
        buttons.Add(Button(ButtonController.Button.PrevCharacter, select, -4.5f, 0.5f));
        buttons.Add(Button(ButtonController.Button.NextCharacter, select, 4.5f, 0.5f));
        buttons.Add(Button(ButtonController.Button.Play2, select, 4.5f, -2.8f));
        buttons.Add(Button(ButtonController.Button.PlayModeMenu, select, -4.5f, -2.8f));
        buttons.Add(Button(ButtonController.Button.RaceModeSelect, select, 0, -2.8f, true));

        var side = Node("ShowMenuButton", r);
        menu.ShowMenuButton = side;
        // The show-menu button sits at x 8 near the right edge. Its sibling buttons at y 5.9 start
        // just above the top of the view at 5.
        ButtonController showMenu = Button(ButtonController.Button.ShowMenu, side.transform, 8, 4.2f);
        buttons.Add(showMenu);
        // Menu_btn is a child of the show-menu button, so it follows that button's transform.
        menu.Menu_btn = Sprite("Menu_btn", showMenu.transform).transform;
        // The sounds and music buttons are radio buttons kept in menu fields, and they are also
        // added to the list of colliders.
        menu.sounds_btn = Button(ButtonController.Button.Sounds, side.transform, 0.4f, 5.9f, true);
        menu.music_btn = Button(ButtonController.Button.Music, side.transform, 1.8f, 5.9f, true);
        buttons.Add(menu.sounds_btn);
        buttons.Add(menu.music_btn);
        buttons.Add(Button(ButtonController.Button.ShowTutorial, side.transform, 3.2f, 5.9f));
        buttons.Add(Button(ButtonController.Button.Rate, side.transform, 4.6f, 5.9f));
        buttons.Add(Button(ButtonController.Button.OtherGames, side.transform, 6, 5.9f));
        // NoAds and RefreshSmallBanner hang directly under the menu root rather than the side
        // group, at the left corners (x -7.8, y 4.2 and -4.3).
        ButtonController noAds = Button(ButtonController.Button.NoAds, r, -7.8f, 4.2f);
        menu.NoAds_btn = noAds.transform;
        buttons.Add(noAds);
        buttons.Add(Button(ButtonController.Button.RefreshSmallBanner, r, -7.8f, -4.3f));

        var duck = Sprite("Duck", r, 8.4f, -3.6f);
        duck.layer = TouchLayer;
        Box(duck, 1, 1, true);
        menu.Duck = duck;
        // The cache makes this call and the one for TouchSound return the same Quack clip
        // instance.
        duck.AddComponent<DuckController>().Duck_Sound = Clip("Quack", 0.5f);
        var touch = duck.AddComponent<TouchController>();
        touch.isDuck = true;
        touch.TouchSound = Clip("Quack", 0.5f);
        touch.Feathers = Particles("Feathers", duck.transform, false, false);
        // Walking is 2 seconds long and fires PlayIdleSound at the 1-second mark. The animator
        // starts disabled.
        Animated(duck, new AnimationClip("DuckWalk", 2).AddEvent(1, "PlayIdleSound")).enabled = false;

        var tree = Sprite("Tree", r, -6.5f, -3.2f);
        tree.layer = TouchLayer;
        Box(tree, 1.5f, 2, true);
        tree.AddComponent<TouchController>().TouchSound = Clip("Rustle", 0.5f);

        // This is a full-screen 18×10 backdrop that starts at alpha 0.
        GameObject back = Sprite("ExitBack", r, 0, 0, 0);
        back.transform.localScale = new Vector3(18, 10, 1);
        menu.ExitBack = back.GetComponent<SpriteRenderer>();
        // The exit dialogue hangs from an anchor at y 8.5, above the view. Its Exit and CancelExit
        // buttons are not in the returned collider list.
        var dialogue = Sprite("ExitDialogue", Node("ExitAnchor", r, 0, 8.5f).transform);
        menu.ExitDialogue = dialogue.transform;
        Button(ButtonController.Button.Exit, dialogue.transform, -1.5f, -0.8f);
        Button(ButtonController.Button.CancelExit, dialogue.transform, 1.5f, -0.8f);

        menu.Clouds = new Transform[3];
        for (int i = 0; i < 3; i++)
        {
            GameObject cloud = Sprite("Cloud" + i, r);
            // A gravity scale of 0 keeps the clouds' rigidbodies from falling.
            cloud.AddComponent<Rigidbody2D>().gravityScale = 0;
            menu.Clouds[i] = cloud.transform;
        }

        var colliders = new List<Collider2D>();
        // collider2D on each button is the 1.2×1.2 trigger that Button added.
        foreach (ButtonController b in buttons) colliders.Add(b.collider2D);
        colliders.Add(swipe.collider2D);
        // ToArray copies the list, so the stored array and the returned list are separate
        // collections.
        menu.ButtonsToDisable = colliders.ToArray();
        return colliders;
    }

    static void BuildArcade()
    {
        var root = Node("Arcade");
        var game = root.AddComponent<PlaygroundController>();
        game.self = root;
        Transform r = root.transform;
        game.jumpHeight = 400;
        game.doubleJumpHeight = 350;
        game.starsToOpenCharacter = 3;
        game.col = new Color(1, 0.8f, 0.1f);
        // Ground checks use a mask of 256, which matches the layer set on the ground object below.
        game.GroundLayer = 1 << GroundLayer;

        // The ground box is 60 wide and 1 tall, centred at y -4.7, so its top surface is at y
        // -4.2.
        var ground = Node("Ground", r, 0, -4.7f);
        ground.layer = GroundLayer;
        Box(ground, 60, 1);

        game.FirstPlanSprites = new[] { Art("Trees0"), Art("Trees1") };
        game.SecondPlanSprites = new[] { Art("Hills0"), Art("Hills1") };
        game.FirstPlan = new Transform[2];
        game.SecondPlan = new Transform[2];
        game.ThirdPlan = new Transform[2];
        for (int i = 0; i < 2; i++)
        {
            // The first and second plans place two tiles 19.1 units apart (x 0 and 19.1). The
            // third plan's pair is twice as far apart (x 0 and 38.2).
            game.FirstPlan[i] = Sprite("FirstPlan" + i, r, 19.1f * i, -1).transform;
            game.SecondPlan[i] = Sprite("SecondPlan" + i, r, 19.1f * i, 1).transform;
            game.ThirdPlan[i] = Sprite("ThirdPlan" + i, r, 19.1f * 2 * i, 3.5f).transform;
        }
        // The renderer arrays line up with FirstPlan and SecondPlan index for index, because
        // Components keeps the input order.
        game.FirstPlanSR = Components<SpriteRenderer>(new[] { game.FirstPlan[0].gameObject, game.FirstPlan[1].gameObject });
        game.SecondPlanSR = Components<SpriteRenderer>(new[] { game.SecondPlan[0].gameObject, game.SecondPlan[1].gameObject });
        game.ObjectsToFade = new SpriteRenderer[0];

        game.StarsLabel = Label("StarsLabel", r, -6.6f, 4.3f, "0");
        // The achievements button also serves as StarSprite, so both fields refer to one object.
        ButtonController achievements = Button(ButtonController.Button.Achievements, r, -7.8f, 4.3f);
        game.StarSprite = achievements.transform;
        game.Speedometer = Label("Speedometer", r, -2, 4.3f);
        game.DistanceLabel = Label("DistanceLabel", r, 1, 4.3f);
        game.Lifes = new Transform[3];
        // Three life icons sit 0.8 apart at x 4.2, 5.0 and 5.8.
        for (int i = 0; i < 3; i++) game.Lifes[i] = Sprite("Life" + i, r, 4.2f + 0.8f * i, 4.3f).transform;
        game.pauseButton = Button(ButtonController.Button.Pause, r, 8.1f, 4.2f, true);
        ButtonController speedUp = Button(ButtonController.Button.SpeedUp, r, 7.2f, -4.2f);
        // Only the pause, speed-up and achievements colliders are listed here. The pause menu's
        // own buttons are not.
        game.ButtonsToDisable = new[] { game.pauseButton.collider2D, speedUp.collider2D, achievements.collider2D };

        // The pause menu hangs from an anchor at y 6.5, above the top of the view.
        var pauseMenu = Sprite("PauseMenu", Node("PauseAnchor", r, 0, 6.5f).transform);
        game.PauseMenu = pauseMenu.transform;
        Button(ButtonController.Button.Menu, pauseMenu.transform, -1.5f, 0);
        game.musicButton = Button(ButtonController.Button.Music, pauseMenu.transform, 0, 0, true);
        game.soundsButton = Button(ButtonController.Button.Sounds, pauseMenu.transform, 1.5f, 0, true);

        game.BackMusic = Source("BackMusic", r);
        game.BarrierSounds = Source("BarrierSounds", r);
        game.PlayerSounds = Source("PlayerSounds", r);
        game.BikeSounds = Source("BikeSounds", r);
        game.Music = new[] { Clip("ArcadeMusic0", 90), Clip("ArcadeMusic1", 90) };
        game.Jump1 = Clip("Jump1", 0.4f);
        game.Jump2 = Clip("Jump2", 0.4f);
        game.BikeChain = Clip("BikeChain", 2);
        game.PeppaHit = Clip("Hit", 0.5f);

        // Each template is built at the root by its helper and then passed to Engine.Prefab.
        game.peppaPrefab = Engine.Prefab(Arcader());
        game.starPrefab = Engine.Prefab(StarPiece());
        game.barriersPrefab = new List<GameObject>
        {
            Engine.Prefab(Barrier("Puddle", "Water", -4, 1.2f, 0.4f)),
            Engine.Prefab(Barrier("Pumpkin", "Pumpkin", -3.8f, 0.8f, 0.8f)),
            Engine.Prefab(Barrier("Parrot", "Parrot", -2.6f, 0.8f, 0.6f)),
            Engine.Prefab(FireBarrier()),
        };

        BuildAchievements(r);
    }

    /// <summary>
    /// The player stands at (-5, -3.3). Its 1.4×2.6 solid box is raised by 0.4, so the box bottom
    /// is at -3.3 + 0.4 - 1.3 = -4.2, the ground's top.
    /// </summary>
    static GameObject Arcader()
    {
        GameObject player = Sprite("Player", null, -5, -3.3f);
        player.tag = "Player";
        Box(player, 1.4f, 2.6f, false, 0, 0.4f);
        // A gravity scale of 1.5 makes the player fall half again as fast as default gravity.
        player.AddComponent<Rigidbody2D>().gravityScale = 1.5f;
        var props = player.AddComponent<PlayerProperties>();
        props.Wheels = new[] { Node("FrontWheel", player.transform, 0.5f, -0.6f).transform, Node("BackWheel", player.transform, -0.5f, -0.6f).transform };
        props.WheelsAnim = Animated(Node("Wheels", player.transform));
        props.PedalsAnim = Animated(Node("Pedals", player.transform));
        props.MouthProperties = Mouth(player.transform);
        return player;
    }

    /// <summary>
    /// Both the arcade player and every race rider get a mouth from here. Smile is the 4-second
    /// idle loop that calls PlayLoughAnimation at 2 seconds. The jump and lough one-shots call
    /// their sound methods 0.1 seconds in.
    /// </summary>
    static MouthAnimationScript Mouth(Transform parent)
    {
        GameObject mouth = Sprite("Mouth", parent, 0.3f, 0.5f);
        var script = mouth.AddComponent<MouthAnimationScript>();
        script.Jump = Clip("Wheee", 0.6f);
        script.Lough = Clip("Laugh", 0.8f);
        Animated(mouth, new AnimationClip("Smile", 4).AddEvent(2, "PlayLoughAnimation"),
            new AnimationClip("jump", 0.5f).AddEvent(0.1f, "PlayJumpSound"),
            new AnimationClip("lough", 0.5f).AddEvent(0.1f, "PlayLoughSound"));
        return script;
    }

    static GameObject StarPiece()
    {
        // The star starts at x -12.5, beyond the left edge of a view about 9 units wide on each
        // side.
        GameObject star = Sprite("Star", null, -12.5f, 0);
        star.tag = "Star";
        Box(star, 0.8f, 0.8f, true);
        star.AddComponent<BarrierController>().anim = Animated(star, new AnimationClip("Shine", 1));
        return star;
    }

    /// <summary>
    /// The name chooses the sprite and the hit clip, while the tag is set separately. Puddle, for
    /// example, is tagged Water and gets the clip PuddleHit. Every barrier starts at x -12.5 with
    /// an empty sprite array.
    /// </summary>
    static GameObject Barrier(string name, string tag, float y, float w, float h)
    {
        GameObject barrier = Sprite(name, null, -12.5f, y);
        barrier.tag = tag;
        Box(barrier, w, h, true);
        var controller = barrier.AddComponent<BarrierController>();
        controller.frequency = 2;
        controller.sprites = new Sprite[0];
        controller.OnHitSound = Clip(name + "Hit", 0.5f);
        Animated(barrier, null, new AnimationClip("HitDetected", 1));
        return barrier;
    }

    /// <summary>
    /// Fire reuses the plain barrier and adds two trigger children that both point back to its
    /// controller. The Check box, 0.8×2.4 and raised by 2, covers y -3.0 to -0.6 above a fire at
    /// -3.8. The Activator box, 4×3 and shifted by -3.5, spans local x -5.5 to -1.5 and so lies to
    /// the fire's left.
    /// </summary>
    static GameObject FireBarrier()
    {
        GameObject fire = Barrier("Fire", "Fire", -3.8f, 0.8f, 0.8f);
        var controller = fire.GetComponent<BarrierController>();
        controller.IdleSound = Clip("Crackle", 2);
        var check = Node("Check", fire.transform);
        Box(check, 0.8f, 2.4f, true, 0, 2);
        var barrierCheck = check.AddComponent<BarrierCheck>();
        barrierCheck.Controller = controller;
        barrierCheck.NoHitSound = Clip("Phew", 0.5f);
        var activator = Node("Activator", fire.transform);
        Box(activator, 4, 3, true, -3.5f, 0.5f);
        var barrierActivator = activator.AddComponent<BarrierActivator>();
        barrierActivator.Controller = controller;
        // The activator also holds the check, which ties the two children together.
        barrierActivator.Check = barrierCheck;
        return fire;
    }

    static void BuildAchievements(Transform r)
    {
        var root = Node("AchievementsScreen", r);
        var screen = root.AddComponent<AchievementsController>();
        Transform a = root.transform;
        screen.Background = Sprite("Background", a, 0, 0, 0).GetComponent<SpriteRenderer>();
        screen.Background2 = Sprite("Background2", a, 0, 0, 0).GetComponent<SpriteRenderer>();
        // Four unlock slots cover Riders[1] to Riders[4], at x -3, -1, 1 and 3.
        screen.characters = new AchievementsController.Character[4];
        for (int i = 0; i < 4; i++)
        {
            string rider = Riders[i + 1];
            screen.characters[i] = new AchievementsController.Character
            {
                spriteRenderer = Picture(Node("Unlock" + i, a, -3 + 2 * i, 1), rider + "Locked", 0),
                sprites = new[] { Art(rider + "Locked"), Art(rider) },
            };
        }
        screen.OpenedCharacterRnd = Sprite("OpenedCharacter", a, 0, 0).GetComponent<SpriteRenderer>();
        // The opened-character picture, the well-done screen and the new-high-score badge all
        // start at zero scale.
        screen.OpenedCharacterRnd.transform.localScale = Vector3.zero;
        screen.WellDoneScreen = Sprite("WellDoneScreen", a, 0, -1.5f).transform;
        screen.WellDoneScreen.localScale = Vector3.zero;
        screen.Firework = Particles("Firework", a, false, false);
        screen.smallFirework = Particles("SmallFirework", a);
        screen.CharacterAppare = Clip("CharacterAppears", 1);
        screen.WellDoneSound = Clip("WellDone", 3);
        screen.HighScoreSound = Clip("HighScore", 1);
        Button(ButtonController.Button.Continue, a, 7.5f, -4.2f);

        // The game-over screen starts at y 12, above the view.
        var over = Sprite("GameOverScreen", a, 0, 12);
        screen.GameOverScreen = over.transform;
        screen.GameoverLabel = Label("GameoverLabel", over.transform, 0, 2);
        // ScoresLabels is inactive, so its children stay hidden until it is switched on.
        screen.ScoresLabels = Node("ScoresLabels", over.transform);
        screen.ScoresLabels.SetActive(false);
        // r is the arcade root, so the score labels fill PlaygroundController fields while living
        // under the game-over screen.
        var game = r.GetComponent<PlaygroundController>();
        game.YourScoreLabel = Label("YourScoreLabel", screen.ScoresLabels.transform, -2, 0.5f);
        game.HighScoreLabel = Label("HighScoreLabel", screen.ScoresLabels.transform, 2, 0.5f);
        screen.NewHighScore = Sprite("NewHighScore", over.transform, 0, 3.5f);
        screen.NewHighScore.transform.localScale = Vector3.zero;
        Button(ButtonController.Button.Play, over.transform, -2, -2.5f);
        Button(ButtonController.Button.Menu, over.transform, 2, -2.5f);
    }

    /// <summary>What the weather and the tutorial take from the race.</summary>
    class Racing
    {
        /// <summary>
        /// The racing camera's transform; weather art and effects are parented to it.
        /// </summary>
        public Transform actionCam;
        public Camera camera;
        public Transform clouds;
        /// <summary>
        /// This is the same array object as the race's ButtonsToDisable.
        /// </summary>
        public Collider2D[] hud;
    }

    static Racing BuildRacing()
    {
        var root = Node("Racing");
        var race = root.AddComponent<Playground2Controller>();
        race.self = root;
        Transform r = root.transform;
        // The racing controller reads ground with mask 256 and UI with mask 32.
        race.GroundLayer = 1 << GroundLayer;
        race.UI_Layer = 1 << TouchLayer;
        race.track_length = 8;
        race.speed = 20;
        // Camera.main is the camera tagged at the start of Build.
        race.Main_cam = Camera.main;
        race.MainCamClearFlag = CameraClearFlags.Depth;

        var cam = Node("ActionCam", r);
        cam.transform.position = new Vector3(0, 0, -10);
        Camera actionCamera = cam.AddComponent<Camera>();
        // The action camera sits at z -10 like the main camera but starts inactive.
        cam.SetActive(false);
        race.ActionCam = cam.transform;

        race.pauseButton = Button(ButtonController.Button.Pause, r, 8.1f, 4.2f, true);
        // The jump button hangs from an anchor at y -8, below the view.
        ButtonController jump = Button(ButtonController.Button.Jump, Node("JumpAnchor", r, 7.6f, -8).transform, 0, 0);
        race.JumpBtn = jump.transform;
        race.ButtonsToDisable = new[] { race.pauseButton.collider2D, jump.collider2D };
        // The speedometer body starts at x 11, beyond the right edge. Its needle is a child and
        // moves with it.
        race.SpeedometerBody = Sprite("SpeedometerBody", r, 11, -4).transform;
        race.Speedometer = Sprite("Speedometer", race.SpeedometerBody).transform;
        var pauseMenu = Sprite("PauseMenu", Node("PauseAnchor", r, 0, 6.5f).transform);
        race.PauseMenu = pauseMenu.transform;
        Button(ButtonController.Button.Menu, pauseMenu.transform, 0, 0);

        race.StartF = Sprite("StartF", r).transform;
        GameObject finish = Sprite("FinishF", r);
        // The finish trigger is 12 tall, more than the 10-unit view height.
        Box(finish, 0.6f, 12, true);
        finish.AddComponent<FinishCaption>();
        race.FinishF = finish.transform;

        race.BackgroundGroup = Node("BackgroundGroup", r).transform;
        race.Backgrounds = new Transform[3];
        for (int i = 0; i < 3; i++) race.Backgrounds[i] = Sprite("Background" + i, race.BackgroundGroup).transform;
        race.BackgroundSprites = new[] { Art("Fields"), Art("Forest"), Art("Village") };
        race.GroundMaterial = new PhysicsMaterial2D();

        // The worm starts at x -15, off to the left. Its WormTouch button is a child 0.5 above it,
        // so the button follows the worm.
        GameObject worm = Sprite("Worm", r, -15, 0);
        Animated(worm, null, new AnimationClip("Animate", 1), new AnimationClip("Hide", 0.5f));
        race.Worm = worm.transform;
        Button(ButtonController.Button.WormTouch, worm.transform, 0, 0.5f);
        race.Decorations = new DecorationController[3];
        for (int i = 0; i < 3; i++)
        {
            GameObject d = Sprite("Decoration" + i, r, -15, 0);
            var decoration = d.AddComponent<DecorationController>();
            decoration.SeflTransform = d.transform;
            // Only the third decoration gets rotate set to true. Each decoration has a single leaf
            // bone.
            decoration.rotate = i == 2;
            decoration.bones = new[] { Node("Leaf", d.transform).transform };
            race.Decorations[i] = decoration;
        }

        race.FriendsPrefabs = new GameObject[Riders.Length];
        // Prefab slot i holds the rider built with ID i.
        for (int i = 0; i < Riders.Length; i++) race.FriendsPrefabs[i] = Engine.Prefab(Rider(i));
        race.BarrierPrefab = new[] { Engine.Prefab(RaceBarrier()) };
        // GroundStart is a single 40-wide box shifted 10.4 to the left. The two decorated pieces
        // are 19.15 wide, just over the 19.1 tile spacing used elsewhere, and carry worm and
        // decoration marker nodes. All of their boxes sit 2.9 above the item origin.
        race.GroundItems = new[] { Engine.Prefab(GroundItem("GroundStart", false)), Engine.Prefab(GroundItem("GroundA", true)), Engine.Prefab(GroundItem("GroundB", true)) };

        race.BackMusic = Source("BackMusic", r);
        race.Sounds = Source("Sounds", r);
        race.birds = Clip("Birds", 20);
        race.crickets = Clip("Crickets", 20);
        race.rain = Clip("Rain", 20);
        race.background = Clip("RaceMusic", 60);

        var bar = Node("Scrollbar", r, -7, 4.3f);
        var scrollbar = bar.AddComponent<ScrollbarController>();
        scrollbar.BarStart = Sprite("BarStart", bar.transform).transform;
        scrollbar.BarEnd = Sprite("BarEnd", bar.transform).transform;
        // The end marker of the progress bar gets an Alignment with margin 1. The bar has one icon
        // per rider, in rider order.
        scrollbar.BarEnd.gameObject.AddComponent<Alignment>().margin = 1;
        scrollbar.Players = new Transform[Riders.Length];
        for (int i = 0; i < Riders.Length; i++) scrollbar.Players[i] = Sprite("ProgressIcon" + i, bar.transform).transform;

        GameObject gazelle = Sprite("Gazelle", r, 6, -1.8f);
        var countdown = gazelle.AddComponent<GazelleAnimation>();
        countdown.Sounds = new[] { Clip("Ready", 0.8f), Clip("Steady", 0.8f), Clip("Go", 0.8f) };
        // The 3-second countdown calls PlaySound at 0.2, 1.2 and 2.2 seconds with arguments 0, 1
        // and 2, which index the three clips in Sounds.
        countdown.Anim = Animated(gazelle, null, new AnimationClip("Countdown", 3)
            .AddEvent(0.2f, "PlaySound", 0).AddEvent(1.2f, "PlaySound", 1).AddEvent(2.2f, "PlaySound", 2));

        BuildPodium(r);
        var clouds = Node("RaceClouds", r).transform;
        return new Racing { actionCam = cam.transform, camera = actionCamera, clouds = clouds, hud = race.ButtonsToDisable };
    }

    /// <summary>
    /// A rider starts at (-10, -10), out of view, with a solid 1.6×1.4 box and a rigidbody. Its
    /// ground mask is 256 and its barrier mask is 512.
    /// </summary>
    static GameObject Rider(int id)
    {
        GameObject rider = Sprite(Riders[id], null, -10, -10);
        rider.tag = Riders[id];
        Box(rider, 1.6f, 1.4f);
        rider.AddComponent<Rigidbody2D>();
        var p = rider.AddComponent<PlayerParams>();
        p.ID = id;
        p.jumpForce = 330;
        p.doubleJumpForce = 280;
        p.maxSpeed = 3.5f;
        p.Ground = 1 << GroundLayer;
        p.Barriers = 1 << BarrierLayer;
        p.CenterOfMass = Node("CenterOfMass", rider.transform, 0, -0.2f).transform;
        p.DistanceChecker = Node("DistanceChecker", rider.transform, 1, 0).transform;
        p.WheelsT = new Transform[2];
        p.Motors = new HingeJoint2D[2];
        for (int i = 0; i < 2; i++)
        {
            // Index 0 is the front wheel at x 0.55 and index 1 the back wheel at x -0.55. Both sit
            // 0.5 below the body, each with a hinge motor set to speed 300 and torque 12.
            GameObject wheel = Sprite(i == 0 ? "FrontWheel" : "BackWheel", rider.transform, i == 0 ? 0.55f : -0.55f, -0.5f);
            p.WheelsT[i] = wheel.transform;
            p.Motors[i] = wheel.AddComponent<HingeJoint2D>();
            p.Motors[i].motor = new JointMotor2D { motorSpeed = 300, maxMotorTorque = 12 };
        }
        p.PedalsA = Animated(Sprite("Pedals", rider.transform, 0, -0.3f));
        GameObject eyes = Sprite("Eyes", rider.transform, 0.3f, 0.7f);
        // The 3-second Look loop calls Clip at 1.5 seconds, and ClipEyes is a 0.2-second one-shot
        // stored by name.
        Animator blink = Animated(eyes, new AnimationClip("Look", 3).AddEvent(1.5f, "Clip"), new AnimationClip("ClipEyes", 0.2f));
        eyes.AddComponent<PlayerClipEyes>().Anim = blink;
        p.EyesA = blink;
        p.MouthController = Mouth(rider.transform);
        p.SpriteOrderer = rider.AddComponent<SpriteOrdering>();
        // The offsets are id + 1, from 1 to 5, so every rider gets its own sorting offset.
        p.SpriteOrderer.OrderInLayerOffset = id + 1;
        // The bike lights start at alpha 0.
        p.bike_lights = Sprite("BikeLights", rider.transform, 0.8f, 0, 0).GetComponent<SpriteRenderer>();
        p.jumpSound = Clip("Hop", 0.4f);
        // Each rider's laugh clip is named after that rider, for example Riders[0] + "Laugh".
        p.selfSound = Clip(Riders[id] + "Laugh", 0.8f);
        p.playerJump = Clip("Jump", 0.4f);
        return rider;
    }

    /// <summary>
    /// The outer box is a barrier-layer trigger on a rigidbody. The Base child has a solid box of
    /// the same size, also on layer 9, which other bodies collide with. The Detector child is a 2×4
    /// trigger shifted 3 units left and tagged Detector.
    /// </summary>
    static GameObject RaceBarrier()
    {
        GameObject barrier = Sprite("RaceBarrier", null, -15, 0);
        barrier.tag = "Barrier";
        barrier.layer = BarrierLayer;
        Box(barrier, 0.8f, 0.8f, true);
        barrier.AddComponent<Rigidbody2D>();
        var foot = Node("Base", barrier.transform);
        foot.layer = BarrierLayer;
        Box(foot, 0.8f, 0.8f);
        var detector = Node("Detector", barrier.transform);
        detector.tag = "Detector";
        Box(detector, 2, 4, true, -3, 1);
        return barrier;
    }

    /// <summary>
    /// The decorated flag picks the collider size and whether the two marker children are added.
    /// </summary>
    static GameObject GroundItem(string name, bool decorated)
    {
        GameObject item = Sprite(name, null);
        item.layer = GroundLayer;
        if (decorated)
        {
            Box(item, 19.15f, 1, false, 0, 2.9f);
            Node("worm", item.transform, 3, 3.4f);
            Node("decoration", item.transform, -4, 3.4f);
        }
        else Box(item, 40, 1, false, -10.4f, 2.9f);
        return item;
    }

    static void BuildPodium(Transform r)
    {
        var root = Node("Prises", r);
        var prises = root.AddComponent<PrisesController>();
        Transform p = root.transform;
        prises.Background = Sprite("PrisesBackground", p, 0, 0, 0).GetComponent<SpriteRenderer>();
        prises.pedestal = Sprite("Pedestal", p, 0, -2.5f).transform;
        // Slot 0 is centred and highest at y 1.5, with slots 1 and 2 at x ∓2.5 and heights 0.8 and
        // 0.3. Each prize sits 1.6 below its face.
        float[] x = { 0, -2.5f, 2.5f }, y = { 1.5f, 0.8f, 0.3f };
        prises.Faces = new Transform[3];
        prises.Prises = new Transform[3];
        for (int i = 0; i < 3; i++)
        {
            GameObject face = Sprite("Face" + i, p, x[i], y[i]);
            Label("FaceName" + i, face.transform, 0, -1);
            prises.Faces[i] = face.transform;
            prises.Prises[i] = Sprite("Prise" + i, p, x[i], y[i] - 1.6f).transform;
        }
        prises.Firework = Particles("PodiumFirework", p);
        // Only the bubbles play as soon as they wake.
        prises.Bubbles = Particles("Bubbles", p, true).gameObject;
        prises.Hurray = Clip("Hurray", 2);
        prises.PeppaLough = Clip("WinnerLaugh", 2);
    }

    static void BuildWeather(Racing race, Light general, Light foreground)
    {
        // These lists group short string codes into cloud, rain, snow, thunder and fog categories
        // for the weather controller.
        var weather = Node("Weather").AddComponent<WeatherController>();
        weather.Clouds = new List<string> { "02d", "02n", "03d", "03n", "04d", "04n" };
        weather.Rain = new List<string> { "10d", "10n", "09d", "09n" };
        weather.Snow = new List<string> { "13d", "13n" };
        weather.Thunder = new List<string> { "11d", "11n" };
        weather.Fog = new List<string> { "50d", "50n" };
        weather.ActionCamera = race.camera;
        weather.GeneralLight = general;
        weather.ForegroundLight = foreground;
        weather.max_height = 3;
        weather.x_padding = 1;
        // The sun, moon, stars and weather effects are children of the action camera, so they move
        // with it.
        weather.Sun_obj = Sprite("Sun", race.actionCam).transform;
        weather.Moon_obj = Sprite("Moon", race.actionCam).transform;
        weather.Stars_particle = Particles("Stars", race.actionCam);
        weather.WeatherParticlesList = new List<WeatherController.WeatherParticlesDictionary>();
        foreach (string effect in new[] { "LightRain", "HeavyRain", "Snow", "Fog" })
        {
            // Each effect plays as soon as it wakes but starts inactive, and its name is its key
            // in the list.
            ParticleSystem p = Particles(effect, race.actionCam, true);
            p.gameObject.SetActive(false);
            weather.WeatherParticlesList.Add(new WeatherController.WeatherParticlesDictionary { key = effect, value = p });
        }

        var thunder = Node("Thunder", race.actionCam);
        weather.ThunderCtr = thunder.AddComponent<ThunderController>();
        weather.ThunderCtr.Thunderbolts = new[] { Particles("Thunderbolt0", thunder.transform, false, false), Particles("Thunderbolt1", thunder.transform, false, false) };
        // The storm animator starts disabled. When it runs, it calls SpawnThunder at 0.5 seconds
        // in each 1-second loop.
        Animated(thunder, new AnimationClip("Storm", 1).AddEvent(0.5f, "SpawnThunder")).enabled = false;

        var clouds = Node("CloudsController").AddComponent<CloudsControler>();
        clouds.ActionCamera = race.actionCam;
        clouds.GeneralLight = general;
        // Cloud clones go under the race's RaceClouds node. There are four of them, kept between y
        // 2.5 and 4.5.
        clouds.ParentObj = race.clouds;
        GameObject cloud = Sprite("RaceCloud", null);
        cloud.AddComponent<Rigidbody2D>().gravityScale = 0;
        clouds.CloudPrefabs = new[] { Engine.Prefab(cloud) };
        clouds.CloudsCount = 4;
        clouds.min_y = 2.5f;
        clouds.max_y = 4.5f;
        weather.CloudsCtr = clouds;
    }

    static void BuildTutorial(List<Collider2D> menuButtons, Racing race)
    {
        var root = Node("Tutorial");
        var tutorial = root.AddComponent<TutorialController>();
        // The full-screen tutorial backdrop starts at alpha 0, and the holder starts at zero
        // scale, so the tutorial is hidden at first.
        GameObject back = Sprite("TutorialBack", root.transform, 0, 0, 0);
        back.transform.localScale = new Vector3(18, 10, 1);
        tutorial.ExitBack = back.GetComponent<SpriteRenderer>();
        var holder = Node("Holder", root.transform);
        holder.transform.localScale = Vector3.zero;
        tutorial.Holder = holder.transform;
        tutorial.Pannel = Sprite("Pannel", holder.transform).transform;
        tutorial.mode1 = Sprite("mode1", holder.transform, 0, 0.5f);
        tutorial.mode2 = Sprite("mode2", holder.transform, 0, 0.5f);
        GameObject toggle = Sprite("Toggle", holder.transform, 0, -1);
        tutorial.Toggle = toggle.transform;
        tutorial.toggle_btn = toggle.AddComponent<Toggle>();
        // The listener ignores the new value, so both checking and unchecking the toggle call
        // DontShow.
        tutorial.toggle_btn.onValueChanged.AddListener(on => tutorial.DontShow());
        // The menu list is copied first, so adding the race HUD here does not change the list the
        // menu returned.
        var disabled = new List<Collider2D>(menuButtons);
        disabled.AddRange(race.hud);
        tutorial.ObjToDisable = disabled.ToArray();
    }
}
