/*
 * Shows the state of a shared ConnectionStateHandler as a sprite on this object's Image. Start
 * subscribes to the handler's change event and pushes the current state through StateChanged once,
 * so the icon is right before any change arrives. OnDestroy removes the subscription.
 * ToggleFlightMode only forwards to the handler.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConnectionStateButton : MonoBehaviour
{
    public Sprite connected;
    public Sprite connecting;
    public Sprite notConnected;
    public Sprite remoteMode;
    public Sprite flightMode;

    Image icon;

    // Start is called before the first frame update
    void Start()
    {
        icon = GetComponent<Image>();
        // Fallback icon. It stays only if the current state matches none of the cases in
        // StateChanged, which has no default.
        icon.sprite = notConnected;
        Singleton<ConnectionStateHandler>.Instance.ConnectionStateChange += StateChanged;
        // The current state is passed as both the old and the new value, and StateChanged reads
        // only the new one.
        StateChanged(Singleton<ConnectionStateHandler>.Instance.CurrentState, Singleton<ConnectionStateHandler>.Instance.CurrentState);
    }

    public void StateChanged(ConnectionStateHandler.ConnectionState oldState, ConnectionStateHandler.ConnectionState newState)
    {
        switch (newState)
        {
            case ConnectionStateHandler.ConnectionState.connected:
                {
                    icon.sprite = connected;
                    break;
                }
            case ConnectionStateHandler.ConnectionState.connecting:
                {
                    icon.sprite = connecting;
                    break;
                }
            case ConnectionStateHandler.ConnectionState.notConnected:
                {
                    icon.sprite = notConnected;
                    break;
                }
            case ConnectionStateHandler.ConnectionState.remoteMode:
                {
                    icon.sprite = remoteMode;
                    break;
                }
            case ConnectionStateHandler.ConnectionState.flightMode:
                {
                    icon.sprite = flightMode;
                    break;
                }
            // offlineUse and goOnline reuse the flight-mode sprite, so the icon shows these two
            // states and flightMode the same way.
            case ConnectionStateHandler.ConnectionState.offlineUse:
                {
                    icon.sprite = flightMode;
                    break;
                }
            case ConnectionStateHandler.ConnectionState.goOnline:
                {
                    icon.sprite = flightMode;
                    break;
                }
        }
    }
    private void OnDestroy()
    {
        // The handler instance may already be gone when this object is destroyed, and then the
        // unsubscribe is skipped.
        if (Singleton<ConnectionStateHandler>.Instance != null)
        {
            Singleton<ConnectionStateHandler>.Instance.ConnectionStateChange -= StateChanged;
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void ToggleFlightMode()
    {
        Singleton<ConnectionStateHandler>.Instance.ToggleFlightMode();
    }
}
