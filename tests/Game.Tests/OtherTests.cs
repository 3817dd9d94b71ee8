/*
 * Checks a mix of smaller behaviours: the scanner example scene, the exercise and group loaders
 * against StandInServer, the solved-exercise dictionary, the IUnifiedContainers list, the URL
 * check, the JSON trace writer and texture scaling. Most tests create a TestGame in a using block,
 * so it is disposed even when an assertion fails. The URL, trace-writer and texture tests run
 * without one. Scene checks read the text of game.Screen() or game.Line(name), and game.Do runs
 * its command strings in order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Assets.IUnified;
using Data;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

/// <summary>The code scanner example screen (J29) and the public calls that no screen makes (J30).</summary>
public class OtherTests
{
    [Fact]
    public void TheScannerExampleShowsTheScannedCode()
    {
        using (TestGame game = new TestGame(null, "ScannerExample"))
        {
            Assert.Contains("scene ScannerExample", game.Screen());
            Assert.Contains("gui button \"Launch scanner\"", game.Screen());
            // Before the scanner is launched, a scan must only print a notice to Output. Carriage
            // returns are stripped before comparing, so the check holds with either line ending.
            game.Do("scan EARLY");
            Assert.Equal("no scanner is running\n", game.Output.ToString().Replace("\r", ""));

            game.Do("click Launch scanner", "scan CHEM-7A", "wait 0.1");
            Assert.Contains("gui textarea \"CHEM-7A\"", game.Screen());
            game.Do("key escape");
            Assert.True(game.Session.Ended);
        }
    }

    [Fact]
    public async Task ExerciseAndGroupLoadersFetchFromTheServer()
    {
        // The inner using block closes first, so the game is disposed before the server is
        // disposed asynchronously.
        await using (StandInServer server = await StandInServer.StartAsync())
        using (TestGame game = new TestGame(server))
        {
            game.SignIn();
            Dictionary<string, object> exercise = null, group = null;
            Exception missing = null;
            // The three requests run at once and each callback only stores its result. WaitUntil
            // polls until all three have fired, so the order of the replies does not matter.
            ExerciseLoader.DownloadExercise("exerciseco2", "de", (e, json) => exercise = json);
            // An unknown exercise id must reach the callback as an exception whose message is the
            // HTTP status code, here 404.
            ExerciseLoader.DownloadExercise("nothing", "de", (e, json) => missing = e);
            GroupLoader.DownloadDemoExerciseGroup("en", (e, json) => group = json);
            game.WaitUntil(() => exercise != null && group != null && missing != null, "the loaders' replies");
            // The German reply keeps its texts under a "de" key, so the name is read one
            // dictionary level down.
            Assert.Equal("Kohlenstoffdioxid", ((Dictionary<string, object>)exercise["de"])["name"]);
            Assert.Equal("g-demo", group["id"]);
            Assert.Equal("404", missing.Message);
        }
    }

    [Fact]
    public void TheExerciseDictionaryListsTheSolvedExercisesOnce()
    {
        using (TestGame game = new TestGame())
        {
            // reaction1 solved validly must map to true, while exerciseco2 solved invalidly is
            // left out entirely rather than mapped to false.
            DH.I.SetExerciseState(DH.I.ExerciseById("reaction1"), ExerciseState.ES_SOLVED_VALID);
            DH.I.SetExerciseState(DH.I.ExerciseById("exerciseco2"), ExerciseState.ES_SOLVED_INVALID);
            Assert.Equal(new Dictionary<string, bool> { { "reaction1", true } }, DH.I.BuildExerciseDictionary());
        }
    }

    /// <summary>
    /// An empty sealed subclass is enough to close the generic container type over ITouchable for
    /// the list under test.
    /// </summary>
    sealed class TouchableContainer : IUnifiedContainer<ITouchable> { }

    [Fact]
    public void InterfaceContainersListTheirObjectsAsTheInterface()
    {
        using (TestGame game = new TestGame())
        {
            ITouchable a = new GameObject("A").AddComponent<ElectronBondCreateBtn>();
            ITouchable b = new GameObject("B").AddComponent<ElectronBondCreateBtn>();
            List<TouchableContainer> stored = new List<TouchableContainer>();
            // Items added through the list appear as containers in stored, the list the lambda
            // returns, so the test can inspect stored[0] directly.
            IUnifiedContainers<TouchableContainer, ITouchable> list = new IUnifiedContainers<TouchableContainer, ITouchable>(() => stored);
            list.Add(a);
            // A null entry is accepted and kept as an element, which IndexOf(null) later finds at
            // position 2.
            list.Add(null);
            // Inserting at 0 shifts a and null one place right, giving b, a, null.
            list.Insert(0, b);
            Assert.Equal(new[] { b, a, null }, list);
            Assert.Equal(2, list.IndexOf(null));
            // After a is removed the list is b, null.
            Assert.True(list.Remove(a));
            bool stillListed = list.Contains(a);
            Assert.False(stillListed);
            Assert.Same(b, stored[0].Object);
            ITouchable[] copy = new ITouchable[3];
            // CopyTo starts at index 1 of the target, so b and null fill slots 1 and 2 and slot 0
            // keeps its default null.
            list.CopyTo(copy, 1);
            Assert.Equal(new[] { null, b, null }, copy);
        }
    }

    [Fact]
    public void UrlCheckFindsADottedWordAnywhere()
    {
        // A dotted word must be found inside surrounding text, not only as the whole string; plain
        // words and whitespace alone give false.
        Assert.True(Utility.CheckIsUrlFormat("see www.example.org"));
        Assert.False(Utility.CheckIsUrlFormat("no link here"));
        Assert.False(Utility.CheckIsUrlFormat("  "));
    }

    [Fact]
    public void TheTraceWriterKeepsTheWholeLogInItsFile()
    {
        // GetTempFileName creates an empty file, which the finally block deletes whatever the
        // assertions do.
        string path = Path.GetTempFileName();
        try
        {
            // Serialising a one-item list with CustomWriter as the TraceWriter sends Json.NET's
            // start and finish trace messages to the writer, and both must end up in the file.
            JsonConvert.SerializeObject(new List<int> { 1 }, new JsonSerializerSettings { TraceWriter = new CustomWriter(path) });
            string log = File.ReadAllText(path);
            Assert.Contains("Started serializing", log);
            Assert.Contains("Finished serializing", log);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void TexturesAreScaledToTheRequestedSize()
    {
        Texture2D texture = new Texture2D(2000, 1000);
        // scale resizes the texture in place, while scaled returns a new texture and leaves the
        // source at 1280 by 640.
        GPUTextureScale.scale(texture, 1280, 640);
        Assert.Equal(new[] { 1280, 640 }, new[] { texture.width, texture.height });
        Texture2D copy = GPUTextureScale.scaled(texture, 64, 32);
        Assert.Equal(new[] { 64, 32, 1280 }, new[] { copy.width, copy.height, texture.width });
        // Neither call may leave a render texture active afterwards.
        Assert.Null(RenderTexture.active);

        // Scaling up reads no more of the scaled target into the source than fits.
        List<string> log = new List<string>();
        // The Debug sink is swapped for a list so that any message logged during an 8x8 to 64x64
        // upscale is caught. It is restored in finally so other code keeps the usual sink.
        Action<string> sink = UnityEngine.Debug.Sink;
        UnityEngine.Debug.Sink = log.Add;
        try
        {
            Assert.Equal(64, GPUTextureScale.scaled(new Texture2D(8, 8), 64, 64).width);
        }
        finally
        {
            UnityEngine.Debug.Sink = sink;
        }
        Assert.Empty(log);
    }
}
