/*
 * Privacy agreement screen. Accepting sends the agreement to the server while a loading indicator
 * shows. Only a positive answer records acceptance in the saved preferences, restores the top bar
 * and tells the main menu to continue. Declining logs out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using SmartLocalization;

/**
 * Handles the Data Protection Regulation Dialogue
 */ 
public class DataProtectionRegulationOverlay : MonoBehaviour, IScreen {
	public GameObject topBar;
	public GameObject centerBox;
	public GameObject rightBox;
	public GameObject settingsButton;

	public ScrollRect scrollRect;

	private MainMenu mainMenu;
	private bool init;

	// Use this for initialization
	void Start () {
		Init();
		scrollRect.verticalNormalizedPosition = 1;
	}

    void Init() {
        if (init)
            return;
        init = true;
		mainMenu = UnityUtils.FindComponentInParents<MainMenu> (gameObject);
		// The top bar stays hidden until the agreement is accepted.
		topBar.SetActive (false);
	}

    public void AcceptDataProtectionRegulation() {
		mainMenu.SetLoading(true);
		Singleton<ServerConnection>.Instance.AcceptPrivacyAgreement((exception, accepted) => {
			// Loading is cleared whatever the outcome; on an exception or a refusal nothing else
			// happens, so the screen is left as it is.
			mainMenu.SetLoading(false);
			if (accepted) {
				Preferences.Instance.DataProtectionPreferences.AcceptedCurrentDataProtectionRegulation = true;
				Preferences.Instance.Save();
				topBar.SetActive(true);
				mainMenu.LoggedInOrAcceptedDataProtectionRegulation();
			}
		});
    }

    public void DeclineDataProtectionRegulation() {
        mainMenu.Logout();
    }

	private void activateTopBar(bool activate)
	{
		// True shows only the top bar and hides the center box, right box and settings button;
		// false reverses all four.
		if (activate)
        {
			topBar.SetActive(true);
			centerBox.SetActive(false);
			rightBox.SetActive(false);
			settingsButton.SetActive(false);
        }
		else
        {
			settingsButton.SetActive(true);
			rightBox.SetActive(true);
			centerBox.SetActive(true);
			topBar.SetActive(false);


		}
	}

	public void FadeIn (bool up) {
        Init();
		gameObject.SetActive (true);
		if (!up)
			ExecuteEvents.Execute<IFadeableElement> (gameObject, null, (x, y) => x.FadeIn (FadeDirection.Bottom, true));
	}

	public void FadeOut (bool up) {
		if (gameObject.activeInHierarchy == true)
			StartCoroutine (Disable (false));
		if (up)
			ExecuteEvents.Execute<IFadeableElement> (gameObject, null, (x, y) => x.FadeOut (FadeDirection.Top, true));
	}

	/// <summary>
	/// The one call in this file passes false, so the object is only deactivated.
	/// </summary>
	private IEnumerator Disable(bool destroy) {
		yield return new WaitForSeconds (.5f);
		gameObject.SetActive (false);
		if (destroy)
			Destroy (gameObject);
	}
}
