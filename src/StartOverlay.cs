/*
 * A login screen offering username and password, Facebook OAuth, registration or offline play.
 * Login checks both fields and shows a localized error on a taller panel. Otherwise it prepares
 * ServerConnection and sends the login. Both login paths share one reply handler from
 * getLoginCallback, which differs only in its error message key. On success the handler stores the
 * username, clears the fields and shows the top bars. On failure it shows the error, may mark WAS
 * offline, and undoes a Facebook login.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class StartOverlay : MonoBehaviour, IScreen
{
    public InputField userNameInput;
    public InputField passwordInput;
    public Text errorLabel;
    public RectTransform interactionBackground;
    public RectTransform transparentOverlay;
    public GameObject topBar;
    public GameObject percentageBar;

    private MainMenu mainMenu;

    private Logger logger = new Logger("StartOverlay", Logger.LogLevel.DEBUG);

    // Use this for initialization
    void Start()
    {
        mainMenu = UnityUtils.FindComponentInParents<MainMenu>(gameObject);
        // The top bar and percentage bar stay hidden until a login succeeds or offline mode is
        // chosen.
        topBar.SetActive(false);
        percentageBar.SetActive(false);
        userNameInput.shouldHideMobileInput = true;
        passwordInput.shouldHideMobileInput = true;
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void Login()
    {
        bool nameMissing = string.IsNullOrEmpty(userNameInput.text);
        bool passwordMissing = string.IsNullOrEmpty(passwordInput.text);
        if (nameMissing || passwordMissing)
        {
            mainMenu.SetLoading(false);

            // Only one message is shown, and a missing name takes precedence: with both fields
            // empty the key is usernameMissing.
            String labelText = "";
            if (nameMissing)
            {
                labelText = "usernameMissing";
            }
            else if (passwordMissing)
            {
                labelText = "passwordMissing";
            }

            if (!String.IsNullOrEmpty(labelText))
            {
                errorLabel.gameObject.SetActive(true);
                errorLabel.text = SmartLocalization.LanguageManager.Instance.GetTextValue(labelText);
            }

            // A height of 175 leaves room for the error label; FadeIn sets the panel back to 130.
            interactionBackground.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 175);
            LayoutRebuilder.MarkLayoutForRebuild(interactionBackground);
            return;
        }
        else
        {
            errorLabel.gameObject.SetActive(false);
        }

        mainMenu.SetLoading(true);
        
        ServerConnection.Instance.SetupWebPreferences();
        ServerConnection.Instance.EnableConnection = true;
        // The username is trimmed but the password is sent as typed, so spaces in a password
        // count.
        ServerConnection.Instance.Login(userNameInput.text.Trim(), passwordInput.text, getLoginCallback("usernamePasswordWrong"));
    }
    
    public void LoginFacebook()
    {
        if (Facebook.Unity.FB.IsLoggedIn)
        {
            LoginOAuthFacebook();
        }
        else
        {
            // Either way LoginOAuthFacebook runs next, and it sets FacebookOAuth to true and saves
            // again.
            Preferences.Instance.WebPreferences.FacebookOAuth = false;
            Preferences.Instance.Save();
            LoginOAuthFacebook();
        }
    }

    private void AuthCallback(Facebook.Unity.ILoginResult result)
    {
        if (Facebook.Unity.FB.IsLoggedIn)
        {
            LoginOAuthFacebook();
        }
    }

    private void LoginOAuthFacebook()
    {

        errorLabel.gameObject.SetActive(false);
        mainMenu.SetLoading(true);

        ServerConnection.Instance.SetupWebPreferences();
        // The flag is saved before the reply arrives, so the reply handler can tell a Facebook
        // login apart and log out of Facebook on failure.
        Preferences.Instance.WebPreferences.FacebookOAuth = true;
        Preferences.Instance.Save();
        ServerConnection.Instance.EnableConnection = true;
        ServerConnection.Instance.Login(getLoginCallback("FacebookLoginFailed"));
    }

    private ServerConnection.ReceivedCallback getLoginCallback(string loginErrorMessageKey)
    {

        return new ServerConnection.ReceivedCallback((e, reply) =>
        {

            // Loading is cleared first, for every outcome.
            mainMenu.SetLoading(false);

            if (e == null)
            {
                if (reply != null)
                {
                    if (ServerConnection.Instance.SetLoginInfo(reply))
                    {
                        // On success the saved name is whatever is in the name field, which on the
                        // Facebook path may be empty.
                        Preferences.Instance.WebPreferences.UserName = userNameInput.text.Trim();
                        Preferences.Instance.Save();
                        userNameInput.text = "";
                        passwordInput.text = "";

                        errorLabel.gameObject.SetActive(false);
                        topBar.SetActive(true);
                        percentageBar.SetActive(true);
                        mainMenu.LoggedInOrAcceptedDataProtectionRegulation();
                    }
                    else
                    {
                        // The message appears only when the reply has error_description; in every
                        // rejected case the app is marked offline and a Facebook login is undone.
                        if (reply.ContainsKey("error_description"))
                        {
                            errorLabel.gameObject.SetActive(true);
                            errorLabel.text = SmartLocalization.LanguageManager.Instance.GetTextValue(loginErrorMessageKey);

                            interactionBackground.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 175);
                            LayoutRebuilder.MarkLayoutForRebuild(interactionBackground);
                        }

                        mainMenu.SetLoading(false);
                        WAS.Instance.Offline = true;
                        if (Preferences.Instance.WebPreferences.FacebookOAuth)
                        {
                            Preferences.Instance.WebPreferences.FacebookOAuth = false;
                            Preferences.Instance.Save();
                            Facebook.Unity.FB.LogOut();
                        }
                    }
                }
                else
                {
                    // A missing reply shows the error but leaves WAS offline state and the panel
                    // height unchanged.
                    errorLabel.gameObject.SetActive(true);
                    errorLabel.text = SmartLocalization.LanguageManager.Instance.GetTextValue(loginErrorMessageKey);

                    if (Preferences.Instance.WebPreferences.FacebookOAuth)
                    {
                        Preferences.Instance.WebPreferences.FacebookOAuth = false;
                        Preferences.Instance.Save();
                        Facebook.Unity.FB.LogOut();
                    }
                }
            }
            else
            {
                // A transport error logs out of Facebook if the flag is set, marks WAS offline,
                // and shows the error on the taller panel.
                if (Preferences.Instance.WebPreferences.FacebookOAuth)
                {
                    Facebook.Unity.FB.LogOut();
                }

                WAS.Instance.Offline = true;
                mainMenu.SetLoading(false);
                errorLabel.gameObject.SetActive(true);
                errorLabel.text = SmartLocalization.LanguageManager.Instance.GetTextValue(loginErrorMessageKey);

                interactionBackground.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 175);
                LayoutRebuilder.MarkLayoutForRebuild(interactionBackground);
            }
        });
    }

    public void Register()
    {
        mainMenu.RegisterScreen();
    }

    public void Offline()
    {
        // Both Offline and UseOffline are set, and the screen stack is purged before mainMenu
        // switches to offline mode.
        WAS.Instance.Offline = true;
        WAS.Instance.UseOffline = true;
        topBar.SetActive(true);
        percentageBar.SetActive(true);
        mainMenu.SetLoading(false);
        mainMenu.PurgeStack();
        ServerConnection.Instance.SetupWebPreferences();
        mainMenu.Offline();
    }

    public void FadeIn(bool up)
    {
        //set size to target height
        interactionBackground.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 130);
        LayoutRebuilder.MarkLayoutForRebuild(interactionBackground);
        gameObject.SetActive(true);
        if (!up)
        {
            ExecuteEvents.Execute<IFadeableElement>(gameObject, null, (x, y) => x.FadeIn(FadeDirection.Bottom, true));
        }

    }

    public void FadeOut(bool up)
    {
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(Disable(false));
        }
        if (up)
        {
            ExecuteEvents.Execute<IFadeableElement>(gameObject, null, (x, y) => x.FadeOut(FadeDirection.Top, true));
        }
    }

    IEnumerator<WaitForSeconds> Disable(bool destroy)
    {

        // Half a second gives the upward fade time to play before the screen is deactivated.
        yield return new WaitForSeconds(.5f);
        gameObject.SetActive(false);
        if (destroy)
        {
            UnityEngine.Object.Destroy(gameObject);
        }
    }
}
