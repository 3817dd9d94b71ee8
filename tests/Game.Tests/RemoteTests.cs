/*
 * Tests the teacher's remote control and the connection icon with a StandInServer running in the
 * same process, which pushes text commands to the signed-in game. Push waits until WASWebSocket
 * reports a connection and then asserts that PushAsync returns 1. The game handles each pushed
 * command on later frames, so the tests poll with WaitUntil for a screen line or data value
 * afterwards. Further tests cover flight mode closing and reopening the socket, states reaching
 * /api/states after a reconnect, and pending downloads being aborted once the connection goes.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Threading.Tasks;
using Data;
using Xunit;

/// <summary>The teacher's remote control and the connection state (J16, J17), with the server stand-in in-process.</summary>
public class RemoteTests
{
    static async Task Push(TestGame game, StandInServer server, string line)
    {
        game.WaitUntil(() => WASWebSocket.Instance.Connected, "the teacher's socket");
        Assert.Equal(1, await server.PushAsync(line));
    }

    [Fact]
    public async Task TheTeacherLocksTheMenuOpensAnExerciseAndPosesIt()
    {
        await using (StandInServer server = await StandInServer.StartAsync())
        using (TestGame game = new TestGame(server))
        {
            game.SignIn();
            await Push(game, server, "remote on");
            // remote on must disable the Settings button and put ConnectionStateHandler into
            // remoteMode.
            game.WaitUntil(() => game.Line("SettingsButton") == "SettingsButton: button, disabled \"Settings\"", "the locked menu");
            Assert.Equal(ConnectionStateHandler.ConnectionState.remoteMode, ConnectionStateHandler.Instance.CurrentState);

            // A status line with exercise=exerciseco2 opens that exercise. Back is disabled and no
            // description appears, unlike opening the exercise from the menu.
            await Push(game, server, "status exercise=exerciseco2");
            game.WaitUntil(() => game.Line("HeaderText") == "HeaderText: \"Carbon dioxide\"", "the teacher's exercise");
            Assert.Equal("BackButton: button, disabled \"Back\"", game.Line("BackButton"));
            Assert.Null(game.Line("DescriptionText(Clone)"));

            // The pose is given as key=value pairs with comma-separated numbers. The oxygen slot
            // is expected at 640 400 after the first pose and at 374 400 after the second, so each
            // status line moves it on screen.
            await Push(game, server, "status rotation=90,0,1,0 zoom=2");
            game.WaitUntil(() => game.Line("Sink_2") == "Sink_2: slot O (empty) at 640 400", "the teacher's pose");
            await Push(game, server, "status rotation=0,0,1,0");
            game.WaitUntil(() => game.Line("Sink_2") == "Sink_2: slot O (empty) at 374 400", "the teacher's zoom");

            // remote off must give the controls back, with Back enabled again.
            await Push(game, server, "remote off");
            game.WaitUntil(() => game.Line("BackButton") == "BackButton: button \"Back\"", "the controls back");
            game.AssertNoScriptErrors();
        }
    }

    [Fact]
    public async Task RemoteControlUndoesAHalfDoneBondChangeAndTheSolvedStepsReplayAfterwards()
    {
        await using (StandInServer server = await StandInServer.StartAsync())
        using (TestGame game = new TestGame(server))
        {
            game.SignIn();
            game.Open(2, 1);
            // The bond at 630 400 is opened halfway, leaving electron slot A1E2 on screen, before
            // the teacher takes over.
            game.Do("click AtomPanelButton", "wait 1", "dragcard AtomCard(Clone) 755 400", "wait 1", "click NextStepButton 1.2", "wait 8", "tap 630 400", "wait 3");
            Assert.NotNull(game.Line("A1E2"));

            // Taking remote control must rewind the timeline to 0 and undo the opened bond: A1E2
            // disappears and Bond_12 is back at order 1, shown at 793 400.
            await Push(game, server, "remote on");
            game.WaitUntil(() => DH.I.ExerciseById("reaction1").Data.stateIndex == 0, "the timeline's start");
            game.Do("wait 3");
            Assert.Null(game.Line("A1E2"));
            Assert.Equal("Bond_12: bond of order 1 at 793 400", game.Line("Bond_12"));
            // Under remote control sequence items can't be clicked and the interaction mode is
            // None, so the index stays 0.
            game.Do("click SequenceItem(Clone)#3", "wait 4");
            Assert.Equal("SequenceItem(Clone)#3: not clickable", game.Line("SequenceItem(Clone)#3"));
            Assert.Equal(0, DH.I.ExerciseById("reaction1").Data.stateIndex);
            Assert.Equal(GameLogic.InteractionMode.None, TestGame.Find<GameLogic>().IMode);

            // sequence=0,5 is expected to move the timeline to index 5.
            await Push(game, server, "status sequence=0,5");
            game.WaitUntil(() => DH.I.ExerciseById("reaction1").Data.stateIndex == 5, "the teacher's sequence");
            game.Do("wait 3");

            await Push(game, server, "remote off");
            // After remote off the steps solved before are replayed, ending at index 3 in bond
            // placement rather than at the teacher's index 5.
            game.WaitUntil(() => DH.I.ExerciseById("reaction1").Data.stateIndex == 3, "the replay of the solved steps");
            game.WaitUntil(() => TestGame.Find<GameLogic>().IMode == GameLogic.InteractionMode.BondPlacement, "the bond change again");
        }
    }

    [Fact]
    public async Task TheIconFollowsTheStateAndFlightModeDisconnectsAndReconnects()
    {
        // This first game never signs in. Offline shows the flightMode icon, and clicking the icon
        // brings back the login button.
        using (TestGame game = new TestGame())
        {
            game.Do("click OfflineButton", "wait 1");
            Assert.Equal("ConnectionStateButton: button [flightMode]", game.Line("ConnectionStateButton"));
            game.Do("click ConnectionStateButton", "wait 1");
            Assert.NotNull(game.Line("LoginButton"));
        }
        await using (StandInServer server = await StandInServer.StartAsync())
        using (TestGame game = new TestGame(server))
        {
            game.SignIn();
            game.WaitUntil(() => game.Line("ConnectionStateButton") == "ConnectionStateButton: button [connected]", "the connection");
            // exerciseco2 is set while connected and exercisewater while in flight mode. After
            // reconnecting, /api/states must hold both, the first with state 3 and the second as
            // true.
            DH.I.SetExerciseState(DH.I.ExerciseById("exerciseco2"), ExerciseState.ES_SOLVED_VALID);

            game.Do("click ConnectionStateButton", "wait 1");
            Assert.Equal("ConnectionStateButton: button [flightMode]", game.Line("ConnectionStateButton"));
            Assert.False(WASWebSocket.Instance.Connected);
            DH.I.SetExerciseState(DH.I.ExerciseById("exercisewater"), ExerciseState.ES_SOLVED_VALID);

            game.Do("click ConnectionStateButton");
            game.WaitUntil(() => game.Line("ConnectionStateButton") == "ConnectionStateButton: button [connected]", "the connection again");
            using (HttpClient http = new HttpClient())
            {
                // The request carries the game's own access token as a Bearer header.
                http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Preferences.Instance.WebPreferences.AccessToken);
                string states = await http.GetStringAsync(new Uri(server.BaseAddress, "/api/states"));
                Assert.Contains("\"exerciseco2\":{\"state\":3", states);
                Assert.Contains("\"exercisewater\":true", states);
            }

            // A socket lost during remote control gives the control back.
            await Push(game, server, "remote on");
            game.WaitUntil(() => game.Line("ConnectionStateButton") == "ConnectionStateButton: button, disabled [remoteMode]", "remote mode");
            // Stopping the server while in remoteMode must switch the icon to notConnected.
            await server.StopAsync();
            game.WaitUntil(() => game.Line("ConnectionStateButton") == "ConnectionStateButton: button [notConnected]", "the lost connection");

            // A failed reconnect shows as such, and flight mode still toggles.
            game.Do("click ConnectionStateButton", "wait 1", "click ConnectionStateButton");
            // From notConnected, two clicks go through flight mode into a reconnect. With no
            // server, the icon returns to notConnected, and one more click still reaches
            // flightMode.
            game.WaitUntil(() => game.Line("ConnectionStateButton") == "ConnectionStateButton: button [notConnected]", "the failed reconnect");
            game.Do("click ConnectionStateButton", "wait 1");
            Assert.Equal("ConnectionStateButton: button [flightMode]", game.Line("ConnectionStateButton"));
        }
    }

    [Fact]
    public async Task PendingDownloadsAreAbortedASecondAfterTheConnectionGoes()
    {
        await using (StandInServer server = await StandInServer.StartAsync())
        using (TestGame game = new TestGame(server))
        {
            game.SignIn();
            // Port 0 lets the system choose a free port. The listener accepts connections but
            // never replies, so any request sent to it stays pending.
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                // Pointing the web preferences at this listener makes the next classroom mount
                // send its request there.
                Preferences.Instance.WebPreferences.Port = ((IPEndPoint)silent.LocalEndpoint).Port.ToString();
                DH.I.MountFromServer("g-class-7a");
                using (TcpClient request = await silent.AcceptTcpClientAsync())
                {
                    // Reading at least one byte shows the request has arrived before the
                    // connection is switched off.
                    int requested = await request.GetStream().ReadAsync(new byte[4096], 0, 4096);
                    Assert.True(requested > 0);
                    game.Do("click ConnectionStateButton", "wait 0.5");
                    // Half a second after the click, Poll for reading must still be false, meaning
                    // the game has not closed the socket yet.
                    Assert.False(request.Client.Poll(0, SelectMode.SelectRead), "the request is still pending");
                    game.Do("wait 1");
                    // A socket that polls readable with no bytes available has been closed by the
                    // other side, so this waits for the game to abort the request.
                    game.WaitUntil(() => request.Client.Poll(0, SelectMode.SelectRead) && request.Client.Available == 0, "the aborted request");
                }
            }
            finally
            {
                // Stop frees the port even when an assertion fails.
                silent.Stop();
            }
        }
    }
}
