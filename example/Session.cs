// Runs the loaded scene on commands, one a line; the frame is 1/30 s.
//   wait S                 run S seconds of game time
//   tap NAME               touch the centre of the active object of that name and let go
//   tap X Y                touch the world point (X, Y) of the main camera's view and let go
//   swipe X1 Y1 X2 Y2      touch at the first point, move to the second, let go
//   back                   press the back key
//   show                   the open layout and every active text label
//   show NAME              one object: active, position, scale, angle, sprite, alpha, text
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class Session
{
    public const float Frame = 1f / 30;

    /// <summary>A fresh engine with the game's scene built and loaded.</summary>
    public static Session Start()
    {
        Engine.Reset();
        Scene.Build();
        Engine.LoadScene();
        return new Session();
    }

    static TextWriter Out { get { return Engine.Out; } }

    public void Run(string line)
    {
        string[] w = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return;
        string rest = line.Trim().Substring(w[0].Length).Trim();
        try
        {
            switch (w[0])
            {
                case "wait": Wait(Number(w[1])); return;
                case "tap":
                    if (w.Length == 3 && float.TryParse(w[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float x))
                        Touch(new Vector2(x, Number(w[2])));
                    else Tap(rest);
                    return;
                case "swipe": Touch(new Vector2(Number(w[1]), Number(w[2])), new Vector2(Number(w[3]), Number(w[4]))); return;
                case "back": Input.FeedKey(KeyCode.Escape); Step(); return;
                case "show":
                    if (w.Length == 1) ShowAll();
                    else Show(rest);
                    return;
            }
            Out.WriteLine("unknown command: " + line + " (wait S, tap NAME, tap X Y, swipe X1 Y1 X2 Y2, back, show, show NAME)");
        }
        catch (IndexOutOfRangeException)
        {
            Out.WriteLine("missing argument: " + line);
        }
        catch (FormatException)
        {
            Out.WriteLine("not a number: " + line);
        }
    }

    static float Number(string s) { return float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture); }

    public void Wait(float seconds)
    {
        for (int i = (int)Math.Round(seconds / Frame); i > 0 && !Engine.QuitRequested; i--) Step();
    }

    static void Step() { if (!Engine.QuitRequested) Engine.Step(Frame); }

    static Vector2 ScreenPoint(Vector2 world) { return Camera.main.WorldToScreenPoint(world); }

    /// <summary>Touches each world point in turn, one frame each, and lets go at the last.</summary>
    static void Touch(params Vector2[] points)
    {
        for (int i = 0; i < points.Length; i++)
            Input.Feed(i == 0 ? TouchPhase.Began : TouchPhase.Moved, ScreenPoint(points[i]));
        Input.Feed(TouchPhase.Ended, ScreenPoint(points[points.Length - 1]));
        while (Input.Pending) Step();
    }

    static Vector2 Centre(GameObject go)
    {
        var box = go.GetComponent<BoxCollider2D>();
        return box ? (Vector2)go.transform.TransformPoint(box.offset) : (Vector2)go.transform.position;
    }

    static bool OnScreen(GameObject go)
    {
        Vector2 p = ScreenPoint(Centre(go));
        return p.x >= 0 && p.x <= Screen.width && p.y >= 0 && p.y <= Screen.height;
    }

    /// <summary>The object of that name: an active one before an inactive one, one on screen before one off it.</summary>
    public static GameObject Find(string name)
    {
        return Engine.SceneObjects.Where(go => go.name == name)
            .OrderByDescending(go => go.activeInHierarchy).ThenByDescending(OnScreen).FirstOrDefault();
    }

    void Tap(string name)
    {
        GameObject go = Find(name);
        if (go == null || !go.activeInHierarchy)
        {
            Out.WriteLine("no active object named " + name);
            return;
        }
        var toggle = go.GetComponent<Toggle>();
        if (toggle)
        {
            toggle.isOn = !toggle.isOn;
            Step();
        }
        else Touch(Centre(go));
    }

    static string Num(float f) { return Math.Round(f, 2).ToString(CultureInfo.InvariantCulture); }
    static string Text(Text t) { return t.text.Replace("\n", " "); }

    static void ShowAll()
    {
        Out.WriteLine("layout: " + GameManager.Instance.gSceneName);
        foreach (GameObject go in Engine.SceneObjects)
        {
            var label = go.GetComponent<Text>();
            if (label && go.activeInHierarchy) Out.WriteLine(go.name + ": " + Text(label));
        }
    }

    public static string Describe(GameObject go)
    {
        Transform t = go.transform;
        Vector3 euler = t.eulerAngles;
        string line = go.name + ": " + (go.activeInHierarchy ? "active" : "inactive")
            + ", position (" + Num(t.position.x) + ", " + Num(t.position.y) + ")"
            + ", scale (" + Num(t.lossyScale.x) + ", " + Num(t.lossyScale.y) + ")"
            + ", angle " + Num(euler.z) + (Math.Abs(euler.y) > 0.01f ? ", turned " + Num(euler.y) : "");
        var sprite = go.GetComponent<SpriteRenderer>();
        if (sprite) line += ", sprite " + (sprite.sprite ? sprite.sprite.name : "none") + ", alpha " + Num(sprite.color.a);
        var label = go.GetComponent<Text>();
        if (label) line += ", text \"" + Text(label) + "\"";
        var toggle = go.GetComponent<Toggle>();
        if (toggle) line += ", " + (toggle.isOn ? "on" : "off");
        var animator = go.GetComponent<Animator>();
        if (animator && animator.state != null) line += ", animation " + animator.state;
        return line;
    }

    static void Show(string name)
    {
        GameObject go = Find(name);
        Out.WriteLine(go == null ? "no object named " + name : Describe(go));
    }
}
