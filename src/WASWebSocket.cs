/*
 * Keeps one websocket to the chosen server and turns the text messages it receives into game
 * actions. EstablishConnection starts Run on a worker thread. Run joins frames into whole messages
 * and queues them for the main thread through UnityThread, together with each change of connection
 * state. Each connection has its own CancellationTokenSource, and SetState and Received drop work
 * from any source that is no longer current, so a replaced or disconnected socket changes nothing.
 */
using System;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Data;
using UnityEngine;

/// <summary>
/// The websocket through which the server pushes the teacher's messages, one per line:
/// "remote on" / "remote off", "status key=value ...", "mount GROUP", "path GROUP [SUBGROUP ...]" and "new".
/// Messages are handled on the main thread.
/// </summary>
public class WASWebSocket : Singleton<WASWebSocket>
{
    public delegate void StatusUpdate(STATUS_UPDATE update);

    public event StatusUpdate GotStatusUpdate;

    private static Logger logger = new Logger("WASWebSocket", Logger.LogLevel.DEBUG);

    private CancellationTokenSource cancel;

    public bool Connected { get; private set; }

    public bool IsConnecting { get; private set; }

    void OnDestroy()
    {
        Disconnect();
    }

    /// <summary>
    /// Opens the socket with the stored token, unless it is open, opening, or the connection is disabled.
    /// </summary>
    public void EstablishConnection()
    {
        if (Connected || IsConnecting || !ServerConnection.Instance.EnableConnection || !Preferences.Instance.WebPreferences.HasAccessToken)
        {
            return;
        }
        Uri uri = new Uri("ws" + ServerConnection.Instance.BaseUrl.Substring(4) + "/ws?access_token=" + Uri.EscapeDataString(Preferences.Instance.WebPreferences.AccessToken));
        IsConnecting = true;
        // Run and its queued callbacks compare this local copy with cancel. A later connection or
        // Disconnect replaces cancel, so their results are ignored.
        CancellationTokenSource mine = new CancellationTokenSource();
        cancel = mine;
        Task.Run(() => Run(uri, mine));
    }

    private async Task Run(Uri uri, CancellationTokenSource mine)
    {
        using (ClientWebSocket socket = new ClientWebSocket())
        {
            try
            {
                await socket.ConnectAsync(uri, mine.Token);
                UnityThread.executeInUpdate(() => SetState(mine, true));
                byte[] buffer = new byte[4096];
                StringBuilder message = new StringBuilder();
                while (socket.State == WebSocketState.Open)
                {
                    WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), mine.Token);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        break;
                    }
                    message.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                    // Frames are collected until EndOfMessage, so a message longer than the
                    // 4096-byte buffer still arrives as one string.
                    if (result.EndOfMessage)
                    {
                        // The text is copied out before Clear, because the queued action runs
                        // later on the main thread while this loop reuses the builder.
                        string text = message.ToString();
                        message.Clear();
                        UnityThread.executeInUpdate(() => Received(text, mine));
                    }
                }
            }
            catch (Exception e)
            {
                logger.Debug("Socket closed: " + e.Message);
            }
        }
        // This runs however the loop ended, whether by a close message, an error or cancellation.
        // If this source is still current, the socket is marked disconnected and remote control
        // ends.
        UnityThread.executeInUpdate(() => SetState(mine, false));
    }

    private void SetState(CancellationTokenSource socket, bool connected)
    {
        if (socket != cancel)
        {
            return;
        }
        IsConnecting = false;
        Connected = connected;
        if (!connected)
        {
            // The teacher controls the game through this socket; without it, control returns to the player.
            WAS.Instance.IsRemoteControlled = false;
        }
    }

    public void Disconnect()
    {
        if (cancel != null)
        {
            cancel.Cancel();
            cancel = null;
        }
        // Both flags are cleared at once instead of waiting for Run, whose later SetState is
        // ignored because cancel no longer matches.
        Connected = false;
        IsConnecting = false;
    }

    private void Received(string message, CancellationTokenSource socket)
    {
        if (socket != cancel)
        {
            return;
        }
        logger.Debug("Received: " + message);
        string[] words = message.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return;
        }
        switch (words[0])
        {
            case "remote":
                // Anything but exactly "remote on", including a bare "remote", turns remote
                // control off.
                WAS.Instance.IsRemoteControlled = words.Length > 1 && words[1] == "on";
                break;
            case "status":
                if (GotStatusUpdate != null)
                {
                    GotStatusUpdate(STATUS_UPDATE.FromParts(words.Skip(1).ToArray()));
                }
                break;
            case "mount":
                if (words.Length > 1)
                {
                    DH.I.MountFromServer(words[1]);
                }
                break;
            case "path":
                if (words.Length > 1)
                {
                    DH.I.UpdatePaths(words.Skip(1).Cast<object>().ToList());
                }
                break;
            case "new":
                DH.I.DownloadMyExercisesFromServer();
                break;
        }
    }
}
