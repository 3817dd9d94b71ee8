// Stand-in for the QR code decoder plug-in (a camera device): while it is working, a code shown to it with
// ShowCode (the host's "scan" command) is reported through onQRScanFinished.
using System.Collections.Generic;
using UnityEngine;

public class QRCodeDecodeController : MonoBehaviour
{
    public delegate void QRScanFinished(string str);

    static readonly List<QRCodeDecodeController> working = new List<QRCodeDecodeController>();

    public event QRScanFinished onQRScanFinished;

    public void StartWork()
    {
        if (!working.Contains(this)) working.Add(this);
    }

    public void StopWork() { working.Remove(this); }

    public void Reset() { }

    void OnDestroy() { working.Remove(this); }

    /// <summary>Shows a code to every working decoder; true when one was working.</summary>
    public static bool ShowCode(string code)
    {
        List<QRCodeDecodeController> shownTo = working.FindAll(c => c != null);
        foreach (QRCodeDecodeController c in shownTo) c.onQRScanFinished?.Invoke(code);
        return shownTo.Count > 0;
    }
}
