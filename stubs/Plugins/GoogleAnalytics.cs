// Stand-in for the Google Analytics plug-in: it sends nothing, it prints `analytics: ` and the hit.
// Own code, written from the callers.
using UnityEngine;

public class GoogleAnalytics
{
    static readonly GoogleAnalytics instance = new GoogleAnalytics();
    public static GoogleAnalytics Instance { get { return instance; } }

    public void LogEvent(string category, string action, string label, long value)
    {
        Debug.Log("analytics: event " + category + " | " + action + " | " + label + " | " + value);
    }

    public void LogScreen(string title)
    {
        Debug.Log("analytics: screen " + title);
    }
}
