/*
 * Runs the app's scripts in a console process. Setup turns environment settings into Host folders,
 * the screen size and the stored card ids, and gives the native library a callback before the
 * scenes are registered. Main then loads one scene and drives it. A background thread feeds stdin
 * lines into a blocking collection. The main thread either runs one command or, after 20 ms with
 * none, advances one frame, so commands and frames never overlap. Messages from the native library
 * reach objects through Host.Post.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start: does the Unity player's part (scenes, frame loop, input) and the Android host's part
/// (parameters through SDKUtil, the native library's messages) for the app's scripts.
/// Usage: dotnet run --project example -- [loading|ufo|targets|model|video], then commands on stdin.
/// </summary>
public static class Program
{
    /// <summary>
    /// The native side calls this with the target object's name, the method to invoke and its
    /// string argument, using the C calling convention.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void MessageCallback(string objectName, string method, string arg);

    [DllImport("ZalraVik_Unity")]
    static extern void zalravikHostSetMessageCallback(MessageCallback callback);

    [DllImport("ZalraVik_Unity")]
    public static extern void zalravikHostSeeCard(string name);

    [DllImport("ZalraVik_Unity")]
    static extern bool isPlaying();

    /// <summary>
    /// Kept in a static readonly field so the delegate stays reachable for the whole run. The
    /// native library holds only a function pointer to it, which would dangle if the delegate were
    /// collected.
    /// </summary>
    static readonly MessageCallback unitySendMessage = (objectName, method, arg) =>
        Host.Post(() => GameObject.Find(objectName).SendMessage(method, arg));

    /// <summary>Folders, screen, stored card ids and the native messages, from the settings.</summary>
    public static void Setup()
    {
        // Without ZALRAVIK_DATA the folders go under "run" in the working directory. The path is
        // made absolute so it does not follow later changes of directory.
        string data = Path.GetFullPath(Scenes.Setting("ZALRAVIK_DATA", "run"));
        Host.DataPath = Path.Combine(data, "data");
        Host.PersistentDataPath = Path.Combine(data, "persistent");
        Host.TemporaryCachePath = Path.Combine(data, "cache");
        Host.StreamingAssetsFolder = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        // SCREEN is WIDTHxHEIGHT, so "1280x720" gives 1280 by 720; a value with no 'x' or with
        // non-digit parts throws here and stops startup.
        string[] screen = Scenes.Setting("SCREEN", "1280x720").Split('x');
        Host.SetScreen(int.Parse(screen[0]), int.Parse(screen[1]), ScreenOrientation.LandscapeLeft);
        // Only the persistent folder is created up front.
        Directory.CreateDirectory(Host.PersistentDataPath);
        // Stored before any scene loads, so scripts that read "TargetID" on start already see it.
        PlayerPrefs.SetString("TargetID", Scenes.Setting("TARGET_IDS", "card1"));
        // Registered before the scenes and the first scene load, so messages the library sends
        // during startup have a receiver.
        zalravikHostSetMessageCallback(unitySendMessage);
        Scenes.Register();
    }

    public static void Main(string[] args)
    {
        Setup();
        Host.LoadScene(args.Length > 0 ? args[0] : "loading");
        BlockingCollection<string> commands = new BlockingCollection<string>();
        // At end of input the reader adds "quit", so a piped script ends the loop. As a background
        // thread it does not hold the process open while blocked in ReadLine.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                commands.Add(line);
            }
            commands.Add("quit");
        }) { IsBackground = true }.Start();

        while (!Host.QuitRequested)
        {
            string command;
            // Commands go first, and a frame runs only after 20 ms without one, which gives about
            // 50 frames a second while idle.
            if (commands.TryTake(out command, 20))
            {
                // Empty entries are dropped so repeated spaces add no words; a blank line yields
                // no words, and Run ignores it.
                Run(command.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries));
            }
            else
            {
                Host.Frame();
            }
        }
    }

    static void Run(string[] words)
    {
        if (words.Length == 0)
        {
            return;
        }
        switch (words[0])
        {
            case "frames":
                // Runs N frames 20 ms apart and stops early once a quit is requested. A missing or
                // non-numeric N throws out of Run.
                for (int i = int.Parse(words[1]); i > 0 && !Host.QuitRequested; i--)
                {
                    Host.Frame();
                    Thread.Sleep(20);
                }
                break;
            case "click":
                Host.Click(Number(words[1]), Number(words[2]));
                break;
            case "drag":
                Host.Drag(Number(words[1]), Number(words[2]));
                break;
            case "key":
                // The name must match a KeyCode member exactly, such as Escape; case counts.
                Host.Key((KeyCode)Enum.Parse(typeof(KeyCode), words[1]));
                break;
            case "press":
                GameObject button = GameObject.Find(words[1]);
                // Reports instead of invoking when no object of that name is found, or its Button
                // is missing or disabled.
                if (button == null || button.GetComponent<Button>() == null || !button.GetComponent<Button>().enabled)
                {
                    Console.WriteLine("no active button " + words[1]);
                }
                else
                {
                    // As Unity's event system does, a listener's exception is logged and the player goes on.
                    try
                    {
                        button.GetComponent<Button>().onClick.Invoke();
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e);
                    }
                }
                break;
            case "see":
                // "see none", or "see" alone, passes null to the library.
                zalravikHostSeeCard(words.Length < 2 || words[1] == "none" ? null : words[1]);
                break;
            case "pause":
            case "resume":
                // Both words share one call: true for pause, false for resume.
                Host.Pause(words[0] == "pause");
                break;
            case "print":
                Console.WriteLine(Host.Describe());
                Console.WriteLine("state: scene=" + Host.CurrentScene + " level=" + GameData.level + " score=" + GameData.score
                    + " b_count=" + GameData.b_count + " miss=" + GameData.miss + " win=" + GameData.win + " fail=" + GameData.fail
                    + " bullentSpeed=" + GameData.bullentSpeed + " maxb_count=" + GameData.maxb_count + " levelScore=" + GameData.levelScore
                    + " media playing=" + isPlaying());
                break;
            case "quit":
                Application.Quit();
                break;
            default:
                Console.WriteLine("commands: frames N, click X Y, drag DX DY, key NAME, press OBJECT, see CARD|none, pause, resume, print, quit");
                break;
        }
    }

    static float Number(string text)
    {
        // Parsed with the invariant culture so "12.5" reads the same in every locale.
        return float.Parse(text, CultureInfo.InvariantCulture);
    }
}
