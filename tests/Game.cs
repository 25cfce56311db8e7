// Drives the game as the start builds it, through the console's commands.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Console-driven helpers shared by all tests; besides the two temp file paths they keep no state
/// of their own.
/// </summary>
static class Game
{
    /// <summary>
    /// Fixed temp files shared by every test, which is why test parallelization is turned off for
    /// the assembly.
    /// </summary>
    public static readonly string Prefs = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "citygame-test-prefs.txt");
    public static readonly string ServerData = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "citygame-test-server.json");

    /// <summary>A first start: no PlayerPrefs yet, an empty backend.</summary>
    public static void NewStart(bool mobile = false)
    {
        // File.Delete does nothing when the file is missing, so the very first run also starts
        // clean.
        File.Delete(Prefs);
        File.Delete(ServerData);
        Restart(mobile);
    }

    public static void Restart(bool mobile = false)
    {
        // The variables name the two files again before every Scenes.Start, for new starts and
        // restarts alike.
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", Prefs);
        Environment.SetEnvironmentVariable("GAMESERVER_FILE", ServerData);
        Scenes.Start(mobile);
    }

    /// <summary>Runs console commands and returns what they printed.</summary>
    public static string Do(params string[] commands)
    {
        // Console output is captured for the whole batch and restored in finally, even when a
        // command throws; the return value joins what every command printed.
        TextWriter old = Console.Out;
        var sw = new StringWriter();
        Console.SetOut(sw);
        try
        {
            foreach (string c in commands)
                EngineConsole.Execute(c);
        }
        finally
        {
            Console.SetOut(old);
        }
        return sw.ToString();
    }

    /// <summary>
    /// Returns what the console's show command prints; an empty path sends "show " alone.
    /// </summary>
    public static string Show(string path = "") { return Do("show " + path); }

    public static GameObject Find(string path) { return EngineConsole.Find(path); }

    public static T Get<T>(string path) { return Find(path).GetComponent<T>(); }

    /// <summary>
    /// False both for a missing object and for one whose own or a parent's active flag is off.
    /// </summary>
    public static bool Shown(string path) { GameObject go = Find(path); return go != null && go.activeInHierarchy; }

    public static void Register(string name, string password = "secret1", string email = null)
    {
        Do("call GameGUI Show Register", "type GameGUI/Register/regScreen " + name + "Screen", "type GameGUI/Register/regNm " + name,
            "type GameGUI/Register/regEmail " + (email ?? name + "@example.com"), "type GameGUI/Register/regPw " + password);
        // Clicked only while off, so the box ends up ticked whatever state the form kept from an
        // earlier registration.
        if (!Get<UnityEngine.UI.Toggle>("GameGUI/Register/termsToggle").isOn)
            Do("click GameGUI/Register/termsToggle");
        Do("click GameGUI/Register/regButton");
    }

    public static void Login(string name, string password = "secret1")
    {
        Do("type GameGUI/Login/loginNm " + name, "type GameGUI/Login/loginPw " + password, "click GameGUI/Login/loginButton");
    }
}
