// Stand-in for the EasyCodeScanner plug-in (a camera device): a launched scanner reports the code shown to it
// with ShowCode (the host's "scan" command), then closes.
public static class EasyCodeScanner
{
    public delegate void Message(string data);

    public static event Message OnScannerMessage;
    public static event Message OnScannerEvent;
#pragma warning disable CS0067 // decoding a still image is not part of the stand-in, so this event is never raised
    public static event Message OnDecoderMessage;
#pragma warning restore CS0067

    public static bool IsScanning { get; private set; }

    public static void Initialize() { IsScanning = false; }

    public static void launchScanner(bool showUI, string message, int symbols, bool forceLandscape)
    {
        IsScanning = true;
        OnScannerEvent?.Invoke("EVENT_OPENED");
    }

    /// <summary>Reports the code to a running scanner; true when one was running.</summary>
    public static bool ShowCode(string code)
    {
        if (!IsScanning) return false;
        IsScanning = false;
        OnScannerMessage?.Invoke(code);
        OnScannerEvent?.Invoke("EVENT_CLOSED");
        return true;
    }
}
