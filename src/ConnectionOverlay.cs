/*
 * Server picker screen that rebuilds one button per known server each time it fades in. Choosing a
 * button stores that server's host, port and API credentials in the preferences, saves them and
 * opens the user screen. The new-server button instead flags the preferences as new before opening
 * the same screen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using SmartLocalization;
using XMLData;

public class ConnectionOverlay : MonoBehaviour, IScreen {
	public ServerButton serverButtonPrefab;
	public VerticalLayoutGroup serverList;
	public ScrollRect scrollRect;

	private List<ServerButton> serverButtons = new List<ServerButton> ();

	private MainMenu mainMenu;
	private bool init;

	// Use this for initialization
	void Start () {
		Init ();
	}

	void Init() {
		if (init)
			return;
		init = true;
		mainMenu = UnityUtils.FindComponentInParents<MainMenu> (gameObject);

		LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
		scrollRect.verticalNormalizedPosition = 1;
	}

	void ReloadButtons() {
		for(int i = 0; i < serverButtons.Count; i++)
		{
			Destroy(serverButtons[i]);
		}

		// Children are gathered into a separate list before being destroyed, so the transform is
		// not walked while it is being changed.
		var list = new List<GameObject>();
		foreach (Transform c in serverList.transform)
			list.Add(c.gameObject);

		foreach (var c in list)
		{
			Destroy(c);
		}

		serverButtons.Clear();

		foreach (var server in ServerList.Instance.Servers)
		{
			AddServerButton (server);
		}
	}

	private void AddServerButton(ServerData server)
	{
		ServerButton b = Instantiate (serverButtonPrefab);
		b.Server = server;
		// Passing false keeps the prefab's local layout instead of its world position under the
		// list.
		b.transform.SetParent(serverList.transform, false);

		// The lambda captures this server, so each button reports its own entry.
		b.GetComponent<Button>().onClick.AddListener(
			() => ServerButtonClicked(server)
		);

		serverButtons.Add (b);
	}

	// Update is called once per frame
	void Update () {
	}

	public void ServerButtonClicked(ServerData server) {
		Preferences.Instance.WebPreferences.Hostname = server.Hostname;
		Preferences.Instance.WebPreferences.Port = server.Port;
		Preferences.Instance.WebPreferences.ApiId = server.ApiId;
		Preferences.Instance.WebPreferences.ApiSecret = server.ApiSecret;
		Preferences.Instance.WebPreferences.IsNew = false;
		Preferences.Instance.Save ();
		mainMenu.ShowScreen (typeof(UserOverlay));
	}

	public void NewServerButtonClicked() {
		Preferences.Instance.WebPreferences.IsNew = true;
		Preferences.Instance.Save ();
		mainMenu.ShowScreen (typeof(UserOverlay));
	}

	public void FadeIn (bool up) {
        Init();
		gameObject.SetActive (true);
		// The buttons are rebuilt on every fade-in, so changes to the server list appear the next
		// time the screen opens.
		ReloadButtons ();
		if (!up)
			ExecuteEvents.Execute<IFadeableElement> (gameObject, null, (x, y) => x.FadeIn (FadeDirection.Bottom, true));
	}

	public void FadeOut (bool up) {
		if (gameObject.activeInHierarchy == true)
			StartCoroutine (Disable (false));
		if (up)
			ExecuteEvents.Execute<IFadeableElement> (gameObject, null, (x, y) => x.FadeOut (FadeDirection.Top, true));
	}

	private IEnumerator Disable(bool destroy) {
		yield return new WaitForSeconds (.5f);
		gameObject.SetActive (false);
		if (destroy)
			Destroy (gameObject);
	}


}
