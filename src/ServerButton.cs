using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a server's name and "host:port" label.
/// </summary>
public class ServerButton : MonoBehaviour {
	
	public Text nameText;
	public Text moreInfoText;

	private ServerData server;
	public ServerData Server
	{
		get
		{
			return server;
		}
		set
		{
			// The setter updates the labels right away; assigning null makes SetInfo throw.
			server = value;
			SetInfo();
		}
	}

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	void SetInfo()
	{
		nameText.text = server.ServerName;
		moreInfoText.text = server.Hostname + ":" + server.Port;
	}
}
