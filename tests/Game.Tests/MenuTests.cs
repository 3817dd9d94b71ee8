/*
 * xUnit tests drive the whole game through TestGame. Do runs text commands such as click, type,
 * toggle, scan, key and wait against named scene objects. Line returns one object's screen line,
 * or null when it is not shown, and #n tells apart objects that share a name. Anything that waits
 * on the server or a socket goes through WaitUntil with a condition and a description. Several
 * tests rely on Restart keeping saved preferences and files. Tests that need the network start a
 * StandInServer first; the nested using disposes the game before the server.
 */
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Data;
using UnityEngine;
using Xunit;

/// <summary>The main menu's jobs (J1-J6, J18-J25), through the scene the start builds.</summary>
public class MenuTests
{
    [Fact]
    public void FirstStartShowsTheStartScreenInTheSystemLanguageAndKeepsIt()
    {
        // The caller's culture is saved and put back in finally, so the German culture does not
        // carry over into later tests.
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            using (TestGame game = new TestGame())
            {
                Assert.NotNull(game.Line("LoginButton"));
                // Before sign-in or the offline choice only the start screen is up, so neither the
                // menu header nor the level title is shown.
                Assert.Null(game.Line("HeaderText"));
                Assert.Null(game.Line("LevelTitle"));
                game.Do("click LoginButton");
                // With an empty user name the first check fails, and its message is in German
                // because of the de-DE culture.
                Assert.Equal("StartError: \"Bitte gib deinen Benutzernamen ein.\"", game.Line("StartError"));

                // An English culture and a restart still give German, so the language picked at
                // the first start is saved and not read from the system again.
                CultureInfo.CurrentCulture = new CultureInfo("en-GB");
                game.Restart();
                game.Do("click LoginButton");
                Assert.Equal("StartError: \"Bitte gib deinen Benutzernamen ein.\"", game.Line("StartError"));
            }
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public async Task OfflineUseListsTheBundledExercisesOrThePublicDemoSet()
    {
        using (TestGame game = new TestGame())
        {
            // Without a server, going offline lists only the bundled exercises: the first folder
            // counts 0 of its 2 as solved, and the connection button shows flight mode.
            game.Do("click OfflineButton", "wait 1");
            Assert.Equal("FolderSolved#1: \"0/2\"", game.Line("FolderSolved#1"));
            Assert.Equal("ConnectionStateButton: button [flightMode]", game.Line("ConnectionStateButton"));
        }
        // The second game gets the server; even offline it fetches the public demo set, and the
        // new exercise becomes the third card of the first folder.
        await using (StandInServer server = await StandInServer.StartAsync())
        using (TestGame game = new TestGame(server))
        {
            game.Do("click OfflineButton");
            game.WaitUntil(() => DH.I.ExerciseLocallyAvailable("exercisen2"), "the public demo exercises");
            game.Do("click FolderCard(Clone)#1", "wait 1");
            Assert.Equal("ExerciseCard(Clone)#3: button \"Nitrogen\"", game.Line("ExerciseCard(Clone)#3"));
        }
    }

    [Fact]
    public async Task LoginChecksItsFieldsAndThePassword()
    {
        await using (StandInServer server = await StandInServer.StartAsync())
        using (TestGame game = new TestGame(server))
        {
            // The two empty-field errors show at once, while the refusal of a wrong password comes
            // later and has to be waited for.
            game.Do("click LoginButton");
            Assert.Equal("StartError: \"Please enter your user name.\"", game.Line("StartError"));
            game.Do("type UserName student", "click LoginButton");
            Assert.Equal("StartError: \"Please enter your password.\"", game.Line("StartError"));
            game.Do("type Password wrong", "click LoginButton");
            game.WaitUntil(() => game.Line("StartError") == "StartError: \"User name or password is wrong.\"", "the refusal");

            // After SignIn the connection button reads connected and the user name is stored in
            // the web preferences.
            game.SignIn();
            Assert.Equal("ConnectionStateButton: button [connected]", game.Line("ConnectionStateButton"));
            Assert.Equal("student", Preferences.Instance.WebPreferences.UserName);
            game.AssertNoScriptErrors();
        }
    }

    [Fact]
    public void FacebookLoginFailsWithoutASession()
    {
        using (TestGame game = new TestGame())
        {
            // No server is given and no Facebook session exists, so the button fails after a wait
            // and the OAuth flag stays false.
            game.Do("click FacebookButton", "wait 1");
            Assert.Equal("StartError: \"Signing in with Facebook failed.\"", game.Line("StartError"));
            Assert.False(Preferences.Instance.WebPreferences.FacebookOAuth);
        }
    }

    [Fact]
    public async Task RegistrationValidatesTheFormThenSignsIn()
    {
        await using (StandInServer server = await StandInServer.StartAsync())
        using (TestGame game = new TestGame(server))
        {
            game.Do("click RegisterButton", "wait 1");
            (string command, string message)[] steps =
            {
                ("click RegisterConfirmButton", "Please enter your email address."),
                ("type RegisterEmail not-an-address", "This email address is not valid."),
                ("type RegisterEmail ada@example.org", "Please choose a user name."),
                ("type RegisterUserName a", "The user name needs at least 2 characters."),
                ("type RegisterUserName ada", "Please choose a password."),
                ("type RegisterPassword ab", "The password needs at least 3 characters."),
                ("type RegisterPassword secret", "The passwords do not match."),
                ("type RegisterPasswordRepeat secret", "Please accept the privacy policy."),
            };
            // Each command clears the error the last click showed and brings up the next one, so
            // the table pins the order of the form checks; for example, user name "a" has 1 of the
            // 2 needed characters and password "ab" 2 of the 3.
            foreach ((string command, string message) in steps)
            {
                // The confirm button is clicked after every change, and the RegisterError line
                // must then hold exactly the expected message.
                game.Do(command, "click RegisterConfirmButton");
                Assert.Equal("RegisterError: \"" + message + "\"", game.Line("RegisterError"));
            }
            // With the privacy box ticked, every check passes and the server signs the new user
            // in; this also records the data protection acceptance checked below.
            game.Do("toggle PrivacyPolicyToggle", "click RegisterConfirmButton");
            game.WaitUntil(() => game.Line("HeaderText") == "HeaderText: \"Exercises\"", "the signed-in menu");
            Assert.Equal("ada", Preferences.Instance.WebPreferences.UserName);
            Assert.True(Preferences.Instance.DataProtectionPreferences.AcceptedCurrentDataProtectionRegulation);
        }
    }

    [Fact]
    public void BrowsingShowsFoldersExercisesAndTheirStates()
    {
        using (TestGame game = new TestGame())
        {
            game.Do("click OfflineButton", "wait 1");
            // Offline, the second folder card is Reactions, and the top-level counter covers all 3
            // bundled exercises.
            Assert.Equal("FolderCard(Clone)#2: button \"Reactions\"", game.Line("FolderCard(Clone)#2"));
            Assert.Equal("SolvedCounter: \"0/3\"", game.Line("SolvedCounter"));

            // The water exercise is marked solved straight through DH, without being played,
            // before its folder is opened.
            DH.I.SetExerciseState(DH.I.ExerciseById("exercisewater"), ExerciseState.ES_SOLVED_VALID);
            game.Do("click FolderCard(Clone)#1", "wait 1");
            Assert.Equal("HeaderText: \"Molecules\"", game.Line("HeaderText"));
            // Inside Molecules the counter is 1 of 2; the first exercise still shows New, while
            // the solved one shows an empty state text and an ExerciseSolved mark.
            Assert.Equal("SolvedCounter: \"1/2\"", game.Line("SolvedCounter"));
            Assert.Equal("ExerciseDescription#1: \"Complete CO2.\"", game.Line("ExerciseDescription#1"));
            Assert.Equal("ExerciseState#1: \"New\"", game.Line("ExerciseState#1"));
            Assert.Equal("ExerciseState#2: \"\"", game.Line("ExerciseState#2"));
            Assert.NotNull(game.Line("ExerciseSolved"));

            game.Do("click BackButton", "wait 1");
            Assert.Equal("HeaderText: \"Exercises\"", game.Line("HeaderText"));
            // Escape leaves the Reactions folder just as the back button left Molecules, and the
            // top level then shows 1 of 2 for the first folder.
            game.Do("click FolderCard(Clone)#2", "wait 1", "key escape", "wait 1");
            Assert.Equal("FolderSolved#1: \"1/2\"", game.Line("FolderSolved#1"));
        }
    }

    [Fact]
    public void ChangingTheLanguageRenamesTheMenuAndIsKept()
    {
        using (TestGame game = new TestGame())
        {
            // The path goes through settings to the language list, whose second entry is German.
            game.Do("click OfflineButton", "wait 1", "click SettingsButton", "wait 1", "click LanguageEntry", "wait 1");
            Assert.Equal("LanguageButton(Clone)#2: button \"Deutsch\"", game.Line("LanguageButton(Clone)#2"));
            game.Do("click LanguageButton(Clone)#2", "wait 1", "click BackButton", "wait 1");
            // Back in the menu, the header and folder names are German at once, without a restart.
            Assert.Equal("HeaderText: \"Aufgaben\"", game.Line("HeaderText"));
            Assert.Equal("FolderCard(Clone)#1: button \"Moleküle\"", game.Line("FolderCard(Clone)#1"));

            // After a restart even the exercise names are German, so the choice is saved and
            // applies to exercise data too.
            game.Restart();
            game.Do("click OfflineButton", "wait 1", "click FolderCard(Clone)#1", "wait 1");
            Assert.Equal("ExerciseCard(Clone)#1: button \"Kohlenstoffdioxid\"", game.Line("ExerciseCard(Clone)#1"));
        }
    }

    [Fact]
    public async Task TheSavedLanguageNamesTheExercisesAfterASignedInRestart()
    {
        await using (StandInServer server = await StandInServer.StartAsync())
        using (TestGame game = new TestGame(server))
        {
            game.SignIn();
            game.Do("click SettingsButton", "wait 1", "click LanguageEntry", "wait 1", "click LanguageButton(Clone)#2", "wait 1");

            game.Restart();
            // After the restart the game goes straight to the signed-in menu, so the wait is for
            // the German folder card and not for a login.
            game.WaitUntil(() => game.Line("FolderCard(Clone)#1") == "FolderCard(Clone)#1: button \"Moleküle\"", "the signed-in menu");
            game.Do("click FolderCard(Clone)#1", "wait 1");
            Assert.Equal("ExerciseCard(Clone)#1: button \"Kohlenstoffdioxid\"", game.Line("ExerciseCard(Clone)#1"));
        }
    }

    [Fact]
    public async Task AnAddedServerIsSignedInToAndKept()
    {
        await using (StandInServer server = await StandInServer.StartAsync())
        using (TestGame game = new TestGame())
        {
            game.Do("click OfflineButton", "wait 1", "click SettingsButton", "wait 1", "click ServerEntry", "wait 1");
            // The address line shows the current server entry before a new one is added.
            Assert.Equal("ServerAddress: \"http://127.0.0.1:5080\"", game.Line("ServerAddress"));
            // A mistyped port fails to connect, and the corrected one is used on the next try.
            game.Do("click NewServerButton", "wait 1", "type ServerNameInput School", "type ServerUrlInput http://127.0.0.1",
                "type ServerPortInput 1", "type ServerUserName student", "type ServerPassword chemistry", "click ConnectButton");
            game.WaitUntil(() => game.Line("UserError") == "UserError: \"The server cannot be reached.\"", "the connection error");
            // Only the port is typed again; the other fields keep their values from the failed
            // try.
            game.Do("type ServerPortInput " + server.BaseAddress.Port, "click ConnectButton");
            game.WaitUntil(() => game.Line("AcceptDataProtectionButton") != null, "the data protection overlay");
            // The port is already stored as text in the preferences while the data protection
            // overlay still waits for an answer.
            Assert.Equal(server.BaseAddress.Port.ToString(), Preferences.Instance.WebPreferences.Port);
            game.Do("wait 1", "click AcceptDataProtectionButton");
            game.WaitUntil(() => game.Line("ConnectionStateButton") == "ConnectionStateButton: button [connected]", "the signed-in menu");

            game.Restart();
            // After the restart the signed-in menu comes up without a login, and the list holds
            // School once, as the second entry, though Connect was pressed twice.
            game.WaitUntil(() => game.Line("SettingsButton") != null, "the signed-in menu");
            game.Do("click SettingsButton", "wait 1", "click ServerEntry", "wait 1");
            Assert.Equal("ServerButton(Clone)#2: button \"School\"", game.Line("ServerButton(Clone)#2"));
            Assert.Null(game.Line("ServerButton(Clone)#3"));
            // The first entry opens a form with a user name field but no URL field.
            game.Do("click ServerButton(Clone)#1", "wait 1");
            Assert.Null(game.Line("ServerUrlInput"));
            Assert.NotNull(game.Line("ServerUserName"));
        }
    }

    [Fact]
    public async Task JoiningAClassroomReportsEachAnswerAndItsFolderArrivesWhenMounted()
    {
        await using (StandInServer server = await StandInServer.StartAsync())
        using (TestGame game = new TestGame(server))
        {
            game.SignIn();
            // Each scan sends a classroom code, and each of the server's three answers has its own
            // message: joined, already joined and unknown code.
            game.Do("click SettingsButton", "wait 1", "click JoinClassroomEntry", "scan CHEM-7A");
            game.WaitUntil(() => game.Line("JoinMessage") == "JoinMessage: \"You have joined the classroom.\"", "the join");
            game.Do("click ScanButton", "scan CHEM-7A");
            game.WaitUntil(() => game.Line("JoinMessage") == "JoinMessage: \"You are already in this classroom.\"", "the second join");
            game.Do("click ScanButton", "scan NOPE");
            game.WaitUntil(() => game.Line("JoinMessage") == "JoinMessage: \"This code belongs to no classroom.\"", "the unknown code");

            // Back twice returns to the menu; the mount message travels over the socket, so the
            // test waits for WASWebSocket to connect before the server pushes it.
            game.Do("click BackButton", "wait 1", "click BackButton", "wait 1");
            game.WaitUntil(() => WASWebSocket.Instance.Connected, "the teacher's socket");
            await server.PushAsync("mount g-class-7a");
            // The mounted group appears as a third folder card with no action taken in the game.
            game.WaitUntil(() => game.Line("FolderCard(Clone)#3") == "FolderCard(Clone)#3: button \"Classroom\"", "the classroom folder");

            // With the server stopped, the join reports the connection error instead of a
            // classroom answer.
            await server.StopAsync();
            game.Do("click SettingsButton", "wait 1", "click JoinClassroomEntry", "scan CHEM-7A");
            game.WaitUntil(() => game.Line("JoinMessage") == "JoinMessage: \"The server cannot be reached.\"", "the connection error");
        }
    }

    [Fact]
    public async Task LogoutAsksFirstThenForgetsTheUser()
    {
        await using (StandInServer server = await StandInServer.StartAsync())
        using (TestGame game = new TestGame(server))
        {
            game.SignIn();
            game.Do("click SettingsButton", "wait 1", "click LogoutEntry", "wait 1", "click AbortLogoutButton", "wait 1");
            // Aborting leaves the settings open with the logout entry still shown.
            Assert.NotNull(game.Line("LogoutEntry"));
            game.Do("click LogoutEntry", "wait 1", "click ConfirmLogoutButton", "wait 1");
            // Confirming returns to the start screen and drops the access token.
            Assert.NotNull(game.Line("LoginButton"));
            Assert.False(Preferences.Instance.WebPreferences.HasAccessToken);
            // List.Find gives null when no id matches, so this checks that the server's exercisen2
            // has left the Molecules group.
            Assert.Null(DH.I.ExerciseGroupById("g-molecules").ExerciseIds.Find(id => id == "exercisen2"));
        }
    }

    [Fact]
    public void ClearingFilesReloadsTheBundledExercisesAndResetsExperience()
    {
        using (TestGame game = new TestGame())
        {
            game.Do("click OfflineButton", "wait 1");
            // A solved state and experience are both set before clearing, so the reset of each can
            // be seen.
            DH.I.SetExerciseState(DH.I.ExerciseById("exerciseco2"), ExerciseState.ES_SOLVED_VALID);
            TestGame.Find<ExpHandler>().ExpCalculator(1);
            game.Do("click SettingsButton", "wait 1", "click ClearFilesEntry", "wait 1", "click ConfirmClearFilesButton", "wait 1");
            Assert.Equal(ExerciseState.ES_NEW, DH.I.ExerciseById("exerciseco2").State);
            // Unity's GetInt gives 0 both for a key set to 0 and for a missing key, so either way
            // of resetting the experience passes.
            Assert.Equal(0, PlayerPrefs.GetInt("totalexp_expDataSlot"));
            // The counter is back at 0 of the 3 bundled exercises.
            Assert.Equal("SolvedCounter: \"0/3\"", game.Line("SolvedCounter"));
        }
    }

    [Fact]
    public async Task DecliningDataProtectionLogsOut()
    {
        await using (StandInServer server = await StandInServer.StartAsync())
        using (TestGame game = new TestGame(server))
        {
            game.Do("type UserName student", "type Password chemistry", "click LoginButton");
            // The right password leads to the data protection overlay, and declining it must end
            // the session just as a logout does.
            game.WaitUntil(() => game.Line("DeclineDataProtectionButton") != null, "the data protection overlay");
            game.Do("wait 1", "click DeclineDataProtectionButton", "wait 1");
            Assert.NotNull(game.Line("LoginButton"));
            Assert.False(Preferences.Instance.WebPreferences.HasAccessToken);
        }
    }

    [Fact]
    public void WebsiteAndPrivacyLinksFollowTheLanguage()
    {
        using (TestGame game = new TestGame())
        {
            game.Do("click OfflineButton", "wait 1", "click SettingsButton", "wait 1", "click WebsiteEntry", "click PrivacyPolicyEntry");
            // The English links are opened first, then the language is switched directly through
            // the LanguageManager, not through the settings menu, and the same two entries are
            // clicked again.
            SmartLocalization.LanguageManager.Instance.ChangeLanguage("de");
            game.Do("click WebsiteEntry", "click PrivacyPolicyEntry");
            // Output gathers one OpenURL line per click; the German ones add a de path segment,
            // and removing carriage returns lets the comparison hold with either line ending.
            Assert.Equal("OpenURL: http://www.sample-vendor.example\nOpenURL: http://www.sample-vendor.example/privacy\n" +
                "OpenURL: http://www.sample-vendor.example/de/\nOpenURL: http://www.sample-vendor.example/de/privacy\n",
                game.Output.ToString().Replace("\r", ""));
        }
    }
}
