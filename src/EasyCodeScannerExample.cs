/*
 * Demo screen for the code scanner plugin: a GUI button launches the scanner, scanner and decoder
 * messages overwrite a text area, and every callback is logged.
 */
using UnityEngine;
using UnityEngine.UI;

public class EasyCodeScannerExample : MonoBehaviour
{
    //for debug console messages
    static string dataStr = "";

    //for debugging a plane in the scene to view the webcam feed
    public Renderer PlaneRender;

    // Use this for initialization
	void Start ()
    {
        // dataStr is static, so it is reset here to drop text left by an earlier instance.
        dataStr = "";
        EasyCodeScanner.Initialize();//call this first
        EasyCodeScanner.OnScannerMessage += onScannerMessage;
        EasyCodeScanner.OnScannerEvent += onScannerEvent;
        EasyCodeScanner.OnDecoderMessage += onDecoderMessage;
    }

    
    void OnDestroy()
    {
        // The events are static on the plugin class, so the handlers are detached here to stop
        // calls into a destroyed object.
        EasyCodeScanner.OnScannerMessage -= onScannerMessage;
        EasyCodeScanner.OnScannerEvent -= onScannerEvent;
        EasyCodeScanner.OnDecoderMessage -= onDecoderMessage;
    }

    // Update is called once per frame
    public void Update()
    {
        // On Android the back button reports as Escape, so it quits the app.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }
    }

	void OnGUI()
    {
        if(GUI.Button(new Rect(10, 125, 300, 100),"Launch scanner"))
        {
            EasyCodeScanner.launchScanner(true, "Scanning...", -1, true);
        }

        dataStr = GUI.TextArea(new Rect(10, 275, 300, 100), dataStr);
    }

    void onScannerMessage(string data)
    {
		Debug.Log ("EasyCodeScannerExample - onScannerMessage data=:"+data);
        dataStr = data;
    }

    void onScannerEvent(string eventStr)
    {
		Debug.Log ("EasyCodeScannerExample - onScannerEvent:"+eventStr);
    }

    void onDecoderMessage(string data)
    {
		Debug.Log ("EasyCodeScannerExample - onDecoderMessage data:"+data);
        dataStr = data;
    }
}
