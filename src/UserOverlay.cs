/*
 * A login screen for a self-configured server. When preferences mark the server as new,
 * ConnectButtonPressed builds a ServerData from the server fields, adds it to ServerList and
 * copies it into the web preferences before it logs in. The reply handler clears the fields and
 * notifies mainMenu on success, and shows a wrong-credentials message on rejection. On a
 * connection error it shows connectionError and withdraws the new server. FadeIn resets the fields
 * and the panel height on every show and shows the server fields only while IsNew is set.
 */
using Facebook.Unity;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UserOverlay : MonoBehaviour, IScreen
{

    public InputField servernameInput;
    public InputField urlInput;
    public InputField portInput;
    public InputField apiId;
    public InputField apiSecret;

    public InputField userNameInput;
    public InputField passwordInput;
    public Text errorLabel;

    public RectTransform interactionBackground;
    private MainMenu mainMenu;

    // Use this for initialization
    void Start()
    {
        mainMenu = UnityUtils.FindComponentInParents<MainMenu>(gameObject);
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void ConnectButtonPressed()
    {

        // Loading stays on until the reply handler turns it off, as its first step for every
        // outcome.
        mainMenu.SetLoading(true);

        // A new server is added to the list and copied into the preferences, and IsNew is cleared,
        // before the login is sent, so later visits hide the server fields. A connection error
        // undoes the first and the last.
        ServerData newServer = null;
        if (Preferences.Instance.WebPreferences.IsNew)
        {
            // newServer is captured by the reply handler, so a connection error removes exactly
            // this entry; it stays null for a known server, and errors then leave the list alone.
            newServer = new ServerData();
            newServer.ServerName = servernameInput.text;
            newServer.Hostname = urlInput.text;
            newServer.Port = portInput.text;
            newServer.ApiId = apiId.text;
            newServer.ApiSecret = apiSecret.text;

            ServerList.Instance.AddInternalServer(newServer);

            Preferences.Instance.WebPreferences.Hostname = newServer.Hostname;
            Preferences.Instance.WebPreferences.Port = newServer.Port;
            Preferences.Instance.WebPreferences.ApiId = newServer.ApiId;
            Preferences.Instance.WebPreferences.ApiSecret = newServer.ApiSecret;
            Preferences.Instance.WebPreferences.IsNew = false;
            Preferences.Instance.Save();
        }

        ServerConnection.Instance.Login(userNameInput.text.Trim(), passwordInput.text, new ServerConnection.ReceivedCallback((e, reply) =>
        {

            mainMenu.SetLoading(false);

            if (e == null)
            {
                // The label is shown before the result is known; a successful login hides it
                // again.
                errorLabel.gameObject.SetActive(true);

                if (ServerConnection.Instance.SetLoginInfo(reply))
                {
                    userNameInput.text = "";
                    passwordInput.text = "";

                    errorLabel.gameObject.SetActive(false);
                    mainMenu.LoggedInOrAcceptedDataProtectionRegulation();
                }
                else
                {
                    // Without error_description the label shows whatever text it held before.
                    if (reply.ContainsKey("error_description"))
                    {
                        errorLabel.text = SmartLocalization.LanguageManager.Instance.GetTextValue("usernamePasswordWrong");
                    }

                    // A height of 175 makes room for the error label; FadeIn resets it to 130.
                    interactionBackground.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 175);
                    LayoutRebuilder.MarkLayoutForRebuild(interactionBackground);
                }
            }
            else
            {
                errorLabel.gameObject.SetActive(true);
                errorLabel.text = SmartLocalization.LanguageManager.Instance.GetTextValue("connectionError");

                // A new server that cannot be reached is not kept, and its fields are read again
                // on the next try, so a mistyped host or port can be corrected.
                if (newServer != null)
                {
                    ServerList.Instance.RemoveInternalServer(newServer);
                    Preferences.Instance.WebPreferences.IsNew = true;
                    Preferences.Instance.Save();
                }

                interactionBackground.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 175);
                LayoutRebuilder.MarkLayoutForRebuild(interactionBackground);
            }
        }));
    }

    public void FadeIn(bool up)
    {
        // IsNew is false once a connect has been tried and not undone by a connection error, so
        // the five server fields are hidden on later visits.
        bool isNew = Preferences.Instance.WebPreferences.IsNew;
        servernameInput.gameObject.SetActive(isNew);
        urlInput.gameObject.SetActive(isNew);
        portInput.gameObject.SetActive(isNew);
        apiId.gameObject.SetActive(isNew);
        apiSecret.gameObject.SetActive(isNew);

        // The credential fields and the error label are reset on every show, so input from an
        // earlier visit does not carry over.
        userNameInput.text = "";
        passwordInput.text = "";
        errorLabel.gameObject.SetActive(false);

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
        // Deactivation is delayed by 0.5 s so the upward fade can play, and it starts only while
        // the object is active, because coroutines cannot run on an inactive object.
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

        yield return new WaitForSeconds(.5f);
        gameObject.SetActive(false);
        if (destroy)
        {
            UnityEngine.Object.Destroy(gameObject);
        }
    }
}
