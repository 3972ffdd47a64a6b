// Starts the game as the example does, on a PlayerPrefs file of its own, with no network (a proxy
// on a closed local port) unless a test points it at the replacement weather server.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class Game
{
    readonly StringWriter output = new StringWriter();
    int seen;
    public readonly Session Session;
    public readonly string Prefs;

    /// <summary>A fresh start; pass the Prefs of an earlier game to start again on its settings.</summary>
    public Game(string prefs = null, int seed = 1, int proxyPort = 1)
    {
        Prefs = prefs ?? Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid() + ".txt");
        PlayerPrefs.path = Prefs;
        Engine.Out = output;
        HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + proxyPort);
        UnityEngine.Random.InitState(seed);
        // A new process starts AudioController with sound and music on at full volume.
        foreach (FieldInfo f in typeof(AudioController).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
            if (f.FieldType == typeof(bool) || f.FieldType == typeof(float)) f.SetValue(null, f.FieldType == typeof(bool) ? (object)true : 1f);
        Session = Session.Start();
    }

    /// <summary>Runs the commands and returns what they printed.</summary>
    public string Run(params string[] commands)
    {
        foreach (string c in commands) Session.Run(c);
        string all = output.ToString(), fresh = all.Substring(seen);
        seen = all.Length;
        return fresh;
    }

    public string Show(string name) { return Session.Describe(Session.Find(name)); }
    public GameObject Find(string name) { return Session.Find(name); }
    public T Get<T>(string name) { return Find(name).GetComponent<T>(); }

    /// <summary>The number that follows the label in an object's description, e.g. "alpha".</summary>
    public float Value(string name, string label)
    {
        return float.Parse(Regex.Match(Show(name), label + @" \(?(-?[\d.]+)").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>From the start to the open menu.</summary>
    public static Game AtMenu(string prefs = null, int seed = 1)
    {
        var game = new Game(prefs, seed);
        game.Run("wait 4");
        return game;
    }
}
