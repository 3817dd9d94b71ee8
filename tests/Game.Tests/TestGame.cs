using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A run of the game through the start's own session, with its saved data in a fresh folder.
/// </summary>
public sealed class TestGame : IDisposable
{
    public readonly string DataPath;
    public readonly StringWriter Output = new StringWriter();
    public GameSession Session { get; private set; }
    readonly string firstScene;

    public TestGame(StandInServer server = null, string firstScene = "MainMenu")
    {
        this.firstScene = firstScene;
        DataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataPath);
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", DataPath);
        // The chosen server is a setting: it points the game at the stand-in on this machine, or at a closed port.
        File.WriteAllText(Path.Combine(DataPath, "preferences.json"),
            "{\"WebPreferences\": {\"Hostname\": \"http://127.0.0.1\", \"Port\": \"" + (server != null ? server.BaseAddress.Port : 1) + "\"}}");
        Start();
    }

    void Start()
    {
        ResetStatics();
        Session = new GameSession(Output) { RealMillisecondsPerFrame = 0 };
        Session.Start(firstScene);
    }

    /// <summary>
    /// A new program starts with fresh static state: the start screen flag is set again and the lazily made
    /// instances are made anew from the saved data.
    /// </summary>
    static void ResetStatics()
    {
        MainMenu.showStart = true;
        foreach (Type type in new[] { typeof(Preferences), typeof(ServerList), typeof(SmartLocalization.LanguageManager), typeof(Elements), typeof(FacebookInterop) })
            type.GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
    }

    /// <summary>Ends this run and starts the program again on the same saved data.</summary>
    public void Restart()
    {
        Session.Stop();
        Start();
    }

    /// <summary>Runs frames, letting real time pass for the server's replies, until the condition holds.</summary>
    public void WaitUntil(Func<bool> condition, string what)
    {
        DateTime end = DateTime.Now.AddSeconds(15);
        while (!condition() && DateTime.Now < end)
        {
            Session.Frame();
            System.Threading.Thread.Sleep(5);
        }
        Assert.True(condition(), "waited in vain for " + what);
    }

    /// <summary>Signs in as the stand-in server's student and accepts the data protection regulation.</summary>
    public void SignIn()
    {
        Do("type UserName student", "type Password chemistry", "click LoginButton");
        WaitUntil(() => Line("AcceptDataProtectionButton") != null, "the data protection overlay");
        Do("click AcceptDataProtectionButton");
        WaitUntil(() => Data.DH.I.ExerciseLocallyAvailable("exercisen2") && Data.DH.I.ExerciseLocallyAvailable("reaction1")
            && Data.DH.I.ExerciseById("reaction1").Version == 2, "the server's demo exercises");
    }

    public void Do(params string[] commands)
    {
        foreach (string command in commands) Session.Execute(command);
    }

    public string Screen()
    {
        return ScreenPrinter.Print();
    }

    /// <summary>The printed line of the object with this name.</summary>
    public string Line(string name)
    {
        return Screen().Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.StartsWith(name + ":"));
    }

    /// <summary>The screen point printed for a 3D object.</summary>
    public Vector2 PositionOf(string name)
    {
        string[] words = Line(name).Split(' ');
        int at = Array.IndexOf(words, "at");
        return new Vector2(float.Parse(words[at + 1]), float.Parse(words[at + 2]));
    }

    /// <summary>Plays offline and opens an exercise, as <see cref="Open"/> does.</summary>
    public void OpenOffline(int folder, int card)
    {
        Do("click OfflineButton", "wait 1");
        Open(folder, card);
    }

    /// <summary>Opens the card-th exercise of the folder-th folder, closes its description and waits for the intro
    /// rotation to end.</summary>
    public void Open(int folder, int card)
    {
        Do("click FolderCard(Clone)#" + folder, "wait 1");
        Do(Screen().Contains("ExerciseCard(Clone)#") ? "click ExerciseCard(Clone)#" + card : "click ExerciseCard(Clone)", "wait 1");
        if (Line("CloseDescriptionButton") != null) Do("click CloseDescriptionButton", "wait 3");
    }

    public static T Find<T>() where T : UnityEngine.Object
    {
        return UnityEngine.Object.FindObjectOfType<T>();
    }

    public void AssertNoScriptErrors()
    {
        Assert.True(EngineLoop.Exceptions.Count == 0, string.Join("\n", EngineLoop.Exceptions));
    }

    public void Dispose()
    {
        Session.Stop();
        try { Directory.Delete(DataPath, true); } catch (IOException) { }
    }
}
