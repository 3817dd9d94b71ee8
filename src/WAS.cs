/// <summary>
/// The session's mode: signed out (Offline), playing without an account (UseOffline), and whether the
/// teacher has taken remote control.
/// </summary>
public class WAS : Singleton<WAS>
{
    public bool Offline { get; set; }

    public bool UseOffline { get; set; }

    public bool IsRemoteControlled { get; set; }
}
