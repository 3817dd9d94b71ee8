/*
 * Tests the data layer's server calls against StandInServer: signing in, announced personal
 * exercises, classroom mounts, path updates, a language change and aborting a folder fetch. Each
 * test starts a server and a TestGame bound to it, and signs in first. Downloads complete on later
 * frames, so the tests poll with WaitUntil for an exercise to become locally available or a name
 * to change before asserting.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Data;
using Xunit;

/// <summary>The data handler's server calls against the exercise server stand-in.</summary>
public class ServerDataTests
{
    [Fact]
    public async Task SigningInMergesTheServersDemoTreeAndDownloadsItsExercises()
    {
        await using (StandInServer server = await StandInServer.StartAsync())
        using (TestGame game = new TestGame(server))
        {
            game.SignIn();
            // Signing in must merge the server's demo tree, adding exercisen2 after the two
            // bundled exercises of g-molecules.
            Assert.Equal(new List<string> { "exerciseco2", "exercisewater", "exercisen2" }, DH.I.ExerciseGroupById("g-molecules").ExerciseIds);
            Assert.Equal("Nitrogen", DH.I.ExerciseById("exercisen2").Name);
            Assert.True(DH.I.ExerciseIsValid("exercisen2"));
            // A newer version on the server replaces the bundled exercise.
            game.WaitUntil(() => DH.I.ExerciseLocallyAvailable("reaction1") && DH.I.ExerciseById("reaction1").Version == 2, "the server's reaction");
            // The server's version 2 of reaction1 has five step transformations.
            Assert.Equal(5, DH.I.ExerciseById("reaction1").Data.stepTransformations.Count);
            game.AssertNoScriptErrors();
        }
    }

    [Fact]
    public async Task PersonalExercisesAreFetchedWhenAnnounced()
    {
        await using (StandInServer server = await StandInServer.StartAsync())
        using (TestGame game = new TestGame(server))
        {
            game.SignIn();
            // The folder g-my doesn't exist until the server pushes new. It then holds personal1
            // and personal2, in that order.
            Assert.Null(DH.I.ExerciseGroupById("g-my"));
            await server.PushAsync("new");
            game.WaitUntil(() => DH.I.ExerciseLocallyAvailable("personal2"), "the new personal exercise");
            Assert.Equal(new List<string> { "personal1", "personal2" }, DH.I.ExerciseGroupById("g-my").ExerciseIds);
        }
    }

    [Fact]
    public async Task MountingAClassroomCreatesItsFolderAndAnotherMountReplacesIt()
    {
        await using (StandInServer server = await StandInServer.StartAsync())
        using (TestGame game = new TestGame(server))
        {
            game.SignIn();
            // The mount fills the folder with id CLASSROOM_ID, named Classroom, with subfolder
            // g-class-7a-acids and exercise class1. class2 is not listed directly in the classroom
            // folder, yet it is waited for before the folder is read.
            DH.I.MountFromServer("g-class-7a");
            game.WaitUntil(() => DH.I.ExerciseLocallyAvailable("class2"), "the classroom's exercises");
            ExerciseGroup classroom = DH.I.ExerciseGroupById(JsonDataHandler.CLASSROOM_ID);
            Assert.Equal("Classroom", classroom.Name);
            Assert.Equal(new List<string> { "g-class-7a-acids" }, classroom.ExerciseGroupIds);
            Assert.Equal(new List<string> { "class1" }, classroom.ExerciseIds);

            // A second mount replaces the classroom's content rather than adding to it: the old
            // subfolder is gone and only class3 remains.
            DH.I.MountFromServer("g-class-8b");
            game.WaitUntil(() => DH.I.ExerciseLocallyAvailable("class3"), "the other classroom's exercise");
            classroom = DH.I.ExerciseGroupById(JsonDataHandler.CLASSROOM_ID);
            Assert.Empty(classroom.ExerciseGroupIds);
            Assert.Equal(new List<string> { "class3" }, classroom.ExerciseIds);
            Assert.Null(DH.I.ExerciseGroupById("g-class-7a-acids"));
        }
    }

    [Fact]
    public async Task UpdatingAPathRefreshesThatFolderFromTheServer()
    {
        await using (StandInServer server = await StandInServer.StartAsync())
        using (TestGame game = new TestGame(server))
        {
            game.SignIn();
            DH.I.MountFromServer("g-class-7a");
            game.WaitUntil(() => DH.I.ExerciseLocallyAvailable("class2"), "the classroom's exercises");
            DH.I.SetExerciseState(DH.I.ExerciseById("class2"), ExerciseState.ES_SOLVED_VALID);

            // Paths are passed as a list of objects, from the classroom down to its subfolder. The
            // refresh must reset the solved class2 to ES_NEW and leave class1 at ES_NEW.
            DH.I.UpdatePaths(new List<object> { "g-class-7a", "g-class-7a-acids" });
            game.WaitUntil(() => DH.I.ExerciseLocallyAvailable("class2") && DH.I.ExerciseById("class2").State == ExerciseState.ES_NEW, "the refreshed exercise");
            Assert.Equal(ExerciseState.ES_NEW, DH.I.ExerciseById("class1").State);

            // With the server gone, the refresh fails without a script error.
            await server.StopAsync();
            DH.I.UpdatePaths(new List<object> { "g-class-7a", "g-class-7a-acids" });
            // With nothing to wait for, WaitUntil is given a one-second deadline so the failed
            // refresh has time to run before errors are checked.
            DateTime end = DateTime.Now.AddSeconds(1);
            game.WaitUntil(() => DateTime.Now > end, "the failed refresh");
            game.AssertNoScriptErrors();
        }
    }

    [Fact]
    public async Task ANewLanguageFetchesTheFolderNamesItLacks()
    {
        await using (StandInServer server = await StandInServer.StartAsync())
        using (TestGame game = new TestGame(server))
        {
            game.SignIn();
            // Both folders are loaded in English first, so the language change has server folders
            // whose names it lacks.
            DH.I.DownloadMyExercisesFromServer();
            DH.I.MountFromServer("g-class-7a");
            game.WaitUntil(() => DH.I.ExerciseGroupById("g-my") != null && DH.I.ExerciseLocallyAvailable("class2"), "the personal and classroom folders");

            // Switching to German must fetch the names of g-my and the classroom subfolder. The
            // bundled folder, the classroom folder and class2 must also show German names.
            SmartLocalization.LanguageManager.Instance.ChangeLanguage("de");
            game.WaitUntil(() => DH.I.ExerciseGroupById("g-my").Name == "Meine Aufgaben" && DH.I.ExerciseGroupById("g-class-7a-acids").Name == "Säuren", "the German names");
            Assert.Equal("Moleküle", DH.I.ExerciseGroupById("g-molecules").Name);
            Assert.Equal("Klassenzimmer", DH.I.ExerciseGroupById(JsonDataHandler.CLASSROOM_ID).Name);
            game.WaitUntil(() => DH.I.ExerciseById("class2").Name == "Schwefelwasserstoff", "the exercise's German name");
        }
    }

    [Fact]
    public async Task AnAbortedTwoStepFetchReportsDownloadAborted()
    {
        await using (StandInServer server = await StandInServer.StartAsync())
        using (TestGame game = new TestGame(server))
        {
            game.SignIn();
            Exception reported = null;
            ExerciseFolder delivered = null;
            // The handle in the returned Option is aborted at once. The callback must then report
            // DOWNLOAD_ABORTED and deliver no folder.
            Option<IRequestHandle> request = ExerciseFolderProvider.FetchRemoteDemoExerciseGroup("en", (e, folder) => { reported = e; delivered = folder; });
            request.ExecSome(h => h.Abort());
            game.WaitUntil(() => reported != null, "the callback");
            Assert.Equal("DOWNLOAD_ABORTED", reported.Message);
            Assert.Null(delivered);
        }
    }
}
