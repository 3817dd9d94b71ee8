/*
 * Registration overlay opened by the main menu. Register checks the form fields in order and shows
 * the first failing check as a localized error; otherwise it calls the server with a callback
 * built by getRegisterCallback. On a login reply, that callback records privacy acceptance, stores
 * the user name, restores the top bar and hands over to
 * MainMenu.LoggedInOrAcceptedDataProtectionRegulation. On failure it shows the server or
 * connection error and marks WAS offline. Enabling the overlay hides parts of the top bar, and
 * disabling restores them unless registration succeeded, then clears the form.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SmartLocalization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RegisterOverlay : MonoBehaviour, IScreen
{
	private Logger logger = new Logger ("RegisterOverlay", Logger.LogLevel.DEBUG);


	public InputField emailInput;
	public InputField usernameInput;
	public InputField passwordInput;
	public InputField passwordRepeatInput;
	public Toggle privacyPolicyToggle;
	public Text infoLabel;
	public Text errorLabel;
	private MainMenu mainMenu;
	public GameObject topBar;
	public GameObject percentageBar;
	public GameObject centerBox;
	public GameObject rightBox;
	public GameObject settingsButton;
	public RectTransform interactionBackground;
	private bool registrationSuccess;

	// Use this for initialization
	void Start ()
	{
		// Register and its callbacks need the MainMenu, so this overlay must sit below it in the
		// hierarchy.
		mainMenu = UnityUtils.FindComponentInParents<MainMenu> (gameObject);
		emailInput.shouldHideMobileInput = true;
		usernameInput.shouldHideMobileInput = true;
		passwordInput.shouldHideMobileInput = true;
		passwordRepeatInput.shouldHideMobileInput = true;
		infoLabel.gameObject.SetActive (false);
		errorLabel.gameObject.SetActive (false);
		errorLabel.text = "";
		registrationSuccess = false;
	}

	// Update is called once per frame
	void Update ()
	{
	}

	public void OpenPrivacyPolicy()
	{
		mainMenu.OpenPrivacyPolicy();
	}

	public void Register ()
	{
		infoLabel.gameObject.SetActive (false);
		errorLabel.gameObject.SetActive (false);
		errorLabel.text = "";

		//Check input
		string email = emailInput.text;
		string username = usernameInput.text;
		string password = passwordInput.text;
		string passwordRepeat = passwordRepeatInput.text;

		// Checks run in a fixed order and stop at the first failure. For example, a valid email,
		// the user name "ab" and an empty password give PasswordRequired, because two characters
		// are enough for a user name.
		if (string.IsNullOrEmpty (email)) {
			ErrorOccurred ("EmailRequired");
			return;
		}

		if (!IsValidMailAddress (email)) {
			ErrorOccurred ("EmailNotValid");
			return;
		}

		if (string.IsNullOrEmpty (username)) {
			ErrorOccurred ("UsernameRequired");
			return;
		}

		if (username.Length < 2) {
			ErrorOccurred ("UsernameTooShort");
			return;
		}

		if (string.IsNullOrEmpty (password)) {
			ErrorOccurred ("PasswordRequired");
			return;
		}

		if (password.Length < 3) {
			ErrorOccurred ("PasswordTooShort");
			return;
		}

		// An exact string comparison, so the two fields must match character for character.
		if (password != passwordRepeat) {
			ErrorOccurred ("PasswordsDoNotMatch");
			return;
		}

		if (!privacyPolicyToggle.isOn) {
			ErrorOccurred ("PrivacyPolicyNotAccepted");
			return;
		}
		
		// The spinner is switched off first thing in the callback, whichever branch it takes.
		mainMenu.SetLoading (true);

		Singleton<ServerConnection>.Instance.SetupWebPreferences ();
		Singleton<ServerConnection>.Instance.Register (username, email, password, getRegisterCallback(username, password));
	}

	private ServerConnection.ReceivedCallback getRegisterCallback(string username, string password)
	{
		return delegate(Exception e, Dictionary<string, object> reply) {
			mainMenu.SetLoading (false);
			if (e == null) {
				// SetLoginInfo decides success from the reply.
				if (Singleton<ServerConnection>.Instance.SetLoginInfo (reply)) {
					// was successful
					Singleton<ServerConnection>.Instance.AcceptPrivacyAgreement (
							delegate(Exception exception, bool accepted)
							{
								if (accepted)
								{
									Preferences.Instance.DataProtectionPreferences.AcceptedCurrentDataProtectionRegulation =
										true;
									Preferences.Instance.Save ();
								}
								
								// registrationSuccess is set before handing over, because
								// LoggedInOrAcceptedDataProtectionRegulation purges the stack and
								// that ends in OnDisable, which must then leave the top bar
								// visible.
								Preferences.Instance.WebPreferences.UserName = username;
								Preferences.Instance.DataProtectionPreferences.AcceptedCurrentDataProtectionRegulation = true;
								Preferences.Instance.Save();
								topBar.SetActive(true);
								percentageBar.SetActive(true);
								centerBox.SetActive(true);
								rightBox.SetActive(true);
								settingsButton.SetActive(true);

								registrationSuccess = true;

								mainMenu.LoggedInOrAcceptedDataProtectionRegulation();
							});
							
					                       
				} else {
					// A server error_description is appended below the localized message, and the
					// panel grows to 175 to fit the second line.
					if (reply.ContainsKey ("error_description")) {
						errorLabel.gameObject.SetActive (true);
						errorLabel.text = LanguageManager.Instance.GetTextValue ("RegistrationFailed") + "\n" + (string)reply ["error_description"];
						interactionBackground.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, 175);
						LayoutRebuilder.MarkLayoutForRebuild (interactionBackground);
					}

					WAS.Instance.Offline = true;
				}
			} else {
				WAS.Instance.Offline = true;
				mainMenu.SetLoading (false);
				errorLabel.gameObject.SetActive (true);
				errorLabel.text = LanguageManager.Instance.GetTextValue ("connectionError");
				interactionBackground.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, 175);
				LayoutRebuilder.MarkLayoutForRebuild (interactionBackground);
			}
		};
	}


	public bool IsValidMailAddress(string emailaddress)
	{
		return Regex.IsMatch(emailaddress, @"\A(?:[a-zäöüÄÖÜ0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-zäöüÄÖÜ0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-zäöüÄÖÜ0-9](?:[a-zäöüÄÖÜ0-9-]*[a-zäöüÄÖÜ0-9])?\.)+[a-zäöüÄÖÜ0-9](?:[a-zäöüÄÖÜ0-9-]*[a-zäöüÄÖÜ0-9])?)\Z", RegexOptions.IgnoreCase);
	}


	private void ErrorOccurred (string error)
	{
		errorLabel.gameObject.SetActive (true);
		errorLabel.text = LanguageManager.Instance.GetTextValue (error);
	}

	private void activateTopBar (bool activate)
	{
		// true shows the bar but hides its center box, right box and settings button; false
		// restores those and hides the bar.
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

	private Uri RegisterServerURI()
	{
		ServerData server = ServerList.Instance.Servers.First ();
		string languageCode = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;
		if (languageCode == "de") {
			return new Uri (server.Hostname + "/" + languageCode + "/register");
		} else {
			return new Uri (server.Hostname + "/en/register");
		}
	}

	void OnEnable ()
	{
		activateTopBar (true);
	}

	void OnDisable ()
	{
		mainMenu.SetLoading (false);
		// After a successful registration the top bar keeps the state the callback set.
		if (!registrationSuccess) {
			activateTopBar (false);
		}

		infoLabel.gameObject.SetActive (false);
		errorLabel.gameObject.SetActive (false);
		emailInput.text = "";
		usernameInput.text = "";
		passwordInput.text = "";
		passwordRepeatInput.text = "";
	}

	#region IScreen implementation

	public void FadeIn(bool up)
	{
		// Resets the background to 130, undoing the 175 used for error messages.
		interactionBackground.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 130);
		LayoutRebuilder.MarkLayoutForRebuild(interactionBackground);
		gameObject.SetActive(true);
		// Child elements animate in from the bottom only on forward navigation.
		if (!up)
			ExecuteEvents.Execute<IFadeableElement> (gameObject, null, (x, y) => {x.FadeIn(FadeDirection.Bottom, true);});
	}

	public void FadeOut(bool up)
    {
        // The 0.5 s delay in Disable lets element fade-outs play. It starts only while active,
        // because Unity cannot start a coroutine on an inactive object.
        if (gameObject.activeInHierarchy)
            StartCoroutine(Disable(false));
        if (up)
	        ExecuteEvents.Execute<IFadeableElement> (gameObject, null, (x, y) => {x.FadeOut(FadeDirection.Top, true);});
	}

	#endregion

	/// <summary>
	/// With destroy true the object is also destroyed after being hidden; FadeOut passes false.
	/// </summary>
	private IEnumerator Disable(bool destroy)
	{
		yield return new WaitForSeconds(0.5f);
		gameObject.SetActive(false);
		if (destroy)
			Destroy(gameObject);
	}
}
