/*
 * Each frame, Update derives a connection state from network reachability and the flags on WAS,
 * WASWebSocket and ServerConnection. When that state differs from the stored one, it passes the
 * old and new state to the StateChanged delegate. goOffline and ToggleFlightMode change those same
 * flags, set currentState themselves and raise the delegate at once. The following Update then
 * recomputes from the flags and may report a further change. Listeners are held in one delegate
 * field, so assigning the property replaces them, while += on it combines them.
 */
using System;
using SimpleJSON;
using UnityEngine;
public class ConnectionStateHandler : Singleton<ConnectionStateHandler>
{
    private bool setFlightMode;
    private bool toggleFlightModeClicked;
    private float toggleFlightModeCounter;

    /// <summary>
    /// Start sets this value again, so the initializer only matters before Start runs.
    /// </summary>
    private ConnectionState currentState = ConnectionState.notConnected;

    private Logger logger = new Logger("ConnectionStateHandler", Logger.LogLevel.DEBUG);
    /// <summary>
    /// goOnline is only ever sent to listeners as the new state in ToggleFlightMode and is never
    /// stored in currentState.
    /// </summary>
    public enum ConnectionState { connected, connecting, notConnected, remoteMode, flightMode, goOnline, offlineUse };

    public delegate void StateChanged(ConnectionState oldState, ConnectionState newState);

    private StateChanged connectionStateChange;

    void Start()
    {

        currentState = ConnectionState.notConnected;
        if (ConnectionStateChange != null)
        {
            // Old and new are equal here, so a listener assigned before Start learns the initial
            // state without a transition.
            ConnectionStateChange(currentState, currentState);
        }

    }

    // process step for connection state
    void Update()
    {
        // Every branch below overwrites this, so the previous state never carries over into the
        // result.
        ConnectionState newState = currentState;

        NetworkReachability reachability = Application.internetReachability;
        string output = "ConnectionStateHandler: Connection Process";
        if (reachability == NetworkReachability.NotReachable)
        {
            output += "\n- reachability == NetworkReachability.NotReachable: " + (reachability == NetworkReachability.NotReachable) ;
            newState = ConnectionState.notConnected;
        }
        else
        {
            // Branch order sets priority: remote control wins over an open socket, which wins over
            // a connection attempt in progress.
            if (WAS.Instance.IsRemoteControlled)
            {
                output += "\n- ConnectionStateHandler: WAS.Instance.IsRemoteControlled: " + (WAS.Instance.IsRemoteControlled) ;
                newState = ConnectionState.remoteMode;
            }
            else if (WASWebSocket.Instance.Connected)
            {
                output += "\n- ConnectionStateHandler:WASWebSocket.Instance.Connected: " + (WASWebSocket.Instance.Connected) ;
                newState = ConnectionState.connected;
            }
            else if (WASWebSocket.Instance.IsConnecting || ServerConnection.Instance.IsConnecting)
            {
                output += "\n- WASWebSocket.Instance.IsConnecting || ServerConnection.Instance.IsConnecting: WASWebSocket.Instance.IsConnecting = " + WASWebSocket.Instance.IsConnecting +
                    ", ServerConnection.Instance.IsConnecting: " + ServerConnection.Instance.IsConnecting;
                newState = ConnectionState.connecting;
            }
            else
            {
                output += "\n- !WASWebSocket.Instance.IsConnecting && !ServerConnection.Instance.IsConnecting: WASWebSocket.Instance.IsConnecting = " + WASWebSocket.Instance.IsConnecting +
                    ", ServerConnection.Instance.IsConnecting: " + ServerConnection.Instance.IsConnecting;
                newState = ConnectionState.notConnected;
            }

            // This check runs after the chain above and overrides its choice; for example, an open
            // socket with EnableConnection false still yields flightMode, or offlineUse when
            // UseOffline is set.
            if (WAS.Instance.Offline || !ServerConnection.Instance.EnableConnection)
            {
                output += "\n- WAS.Instance.Offline || !ServerConnection.Instance.EnableConnection: WAS.Instance.Offlineg = " + WAS.Instance.Offline +
                    ", ServerConnection.Instance.EnableConnection: " + ServerConnection.Instance.EnableConnection;
                if (WAS.Instance.UseOffline)
                {
                    output += "\n- WAS.Instance.UseOffline: " + WAS.Instance.UseOffline;
                    newState = ConnectionState.offlineUse;
                }
                else
                {
                    output += "\n- !WAS.Instance.UseOffline: " + (!WAS.Instance.UseOffline);
                    newState = ConnectionState.flightMode;
                }
            }

        }

        // Listeners are called only on a change, not every frame.
        if (newState != currentState)
        {
            if (ConnectionStateChange != null)
            {
                ConnectionStateChange(currentState, newState);
            }

            // The field is updated after the callback, so a listener reading CurrentState during
            // the call still sees the old state.
            currentState = newState;
        }
    }

    public ConnectionState CurrentState
    {
        get
        {
            return currentState;
        }
    }
    /// <summary>
    /// The event fires even when the state was already notConnected; because EnableConnection is
    /// now false, the next Update on a reachable network derives flightMode or offlineUse.
    /// </summary>
    public void goOffline()
    {

        ServerConnection.Instance.EnableConnection = false;
        ServerConnection.Instance.IsAuthenticated = false;
        WASWebSocket.Instance.Disconnect();

        if (ConnectionStateChange != null)
        {
            ConnectionStateChange(currentState, ConnectionState.notConnected);
        }

        currentState = ConnectionState.notConnected;
    }

    public void ToggleFlightMode()
    {
        ConnectionState startState = currentState;
        // While offline, this only clears UseOffline and reports goOnline; connection flags stay
        // untouched, and the early return skips the toggle below.
        if (WAS.Instance.Offline)
        {
            //offline
            WAS.Instance.UseOffline = false;
            if (ConnectionStateChange != null)
            {
                ConnectionStateChange(startState, ConnectionState.goOnline);
            }
            return;

        }
        else                                //online
        {
            if (currentState == ConnectionState.remoteMode)
            {
                // Clearing remote control first keeps the remoteMode branch in Update from
                // overriding the toggled state.
                WAS.Instance.IsRemoteControlled = false;
            }
        }

        // For example, true becomes false: the socket is disconnected below, and the next Update
        // derives flightMode.
        ServerConnection.Instance.EnableConnection = !ServerConnection.Instance.EnableConnection;


        if (ServerConnection.Instance.EnableConnection)
        {
            currentState = ConnectionState.connecting;
            // The callback may run after the change event below, so listeners see connecting
            // first; on failure the next Update derives notConnected and reports it.
            ServerConnection.Instance.Authenticate(delegate (Exception e, bool authenticated)
            {
                if (e == null && authenticated)
                {
                    // The exercise dictionary is sent only when there was no error and
                    // authentication succeeded.
                    ServerConnection.Instance.SendExerciseDictionary();

                }
                else
                {
                    ServerConnection.Instance.IsConnecting = false;
                }
            });
        }
        else
        {
            // currentState is not changed on this path, so the event below reports startState as
            // both old and new.
            WASWebSocket.Instance.Disconnect();
        }

        if (ConnectionStateChange != null)
        {
            ConnectionStateChange(startState, currentState);
        }
    }
    /// <summary>
    /// Assigning null removes every listener.
    /// </summary>
    public StateChanged ConnectionStateChange
    {
        set
        {
            connectionStateChange = value;
        }
        get
        {
            return connectionStateChange;
        }
    }
}
