using System;
using System.IO;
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

    public TestGame(string dataPath = null)
    {
        DataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataPath);
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", DataPath);
        Start();
    }

    void Start()
    {
        ResetStatics();
        Session = new GameSession(Output) { RealMillisecondsPerFrame = 0 };
        Session.Start();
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

    public void Do(params string[] commands)
    {
        foreach (string command in commands) Session.Execute(command);
    }

    public string Screen()
    {
        return ScreenPrinter.Print();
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
