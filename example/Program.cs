// The start: loads the game's scene on the engine stand-in and runs it on commands typed on
// standard input, one a line. End of input quits as Application.Quit does.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        PlayerPrefs.path = Path.Combine(Environment.CurrentDirectory, "playerprefs.txt");
        Engine.Out = Console.Out;
        Session session = Session.Start();
        string line;
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null) session.Run(line);
        Application.Quit();
    }
}
