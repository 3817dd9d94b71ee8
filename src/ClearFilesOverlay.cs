/*
 * Confirmation screen that deletes all stored data, calls Clearexp on the assigned handler, and
 * reloads the local demo exercises. It then updates from the server when signed in, or downloads
 * the public demos otherwise, and finally pops itself off the menu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using SmartLocalization;
using Data;


public class ClearFilesOverlay : MonoBehaviour, IScreen {

	public ScrollRect scrollRect;
	public ExpHandler exphd;


	private MainMenu mainMenu;
	private bool init;

	// Use this for initialization
	void Start () {
		Init ();
		scrollRect.verticalNormalizedPosition = 1;
	}

	void Init() {
		if (init)
			return;
		init = true;
		// Init also runs from FadeIn, so the menu reference is set even if FadeIn comes before
		// Start.
		mainMenu = UnityUtils.FindComponentInParents<MainMenu> (gameObject);
	}

	// Update is called once per frame
	void Update () {
	}

	public void ConfirmClearAllFiles() {
		DH.I.DeleteAll();
		exphd.Clearexp();
		DH.I.LoadLocalDemoExercises();
		if (Singleton<ServerConnection>.Instance.IsAuthenticated) {
			DH.I.UpdateFromServer();
		}
		else
		{
			DH.I.DownloadPublicDemoExercises();
		}
		mainMenu.PopScreen();
	}

	public void AbortClearAllFiles() {
		mainMenu.PopScreen ();
	}

	public void FadeIn (bool up) {
        Init();
		mainMenu.SetHeaderText (LanguageManager.Instance.GetTextValue ("Settings"));
		gameObject.SetActive (true);
		if (!up)
			ExecuteEvents.Execute<IFadeableElement> (gameObject, null, (x, y) => x.FadeIn (FadeDirection.Bottom, true));
	}

	public void FadeOut (bool up) {
		// Deactivation waits half a second so the fade can play. It is started only while the
		// object is active, because a coroutine cannot start on an inactive object.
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
