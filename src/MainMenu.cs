/*
 * Runs the main menu: it keeps a stack of overlay screens above the exercise browser and keeps the
 * back and settings buttons in step with that stack and with the browser's folder position. Start
 * registers the overlays by type and subscribes to websocket status and connection-state events.
 * It then either authenticates a stored token or decides at once between the start overlay, the
 * data-protection overlay and a server update. Escape and the back button both go through
 * BackButtonClicked, which pops overlays before moving up in the browser. Login, logout and app
 * pause reset or reconnect the data handler and the websocket.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using Newtonsoft.Json;
using SmartLocalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Data;


public class MainMenu : MonoBehaviour
{
    /// <summary>
    /// Static, so it outlives this component. It is cleared the first time the unauthenticated path
    /// shows the start overlay, so later Start calls skip that offer.
    /// </summary>
    public static bool showStart = true;

    private static Logger logger = new Logger("MainMenu", Logger.LogLevel.NONE);


    public RectTransform topBar;
    public RectTransform percentageBar;
    public RectTransform mainPanel;

    public ExerciseBrowser exerciseBrowser;

    /// <summary>
    /// overlays
    /// </summary>
    public SettingsOverlay settingsOverlay;
    public ConnectionOverlay connectionOverlay;
    public LanguageOverlay langOverlay;
    public UserOverlay userOverlay;
    public StartOverlay startOverlay;
    public RegisterOverlay registerOverlay;
    public JoinClassroomOverlay joinOverlay;
	public ClearFilesOverlay clearFiles;
    public LogoutOverlay logoutOverlay;
    public DataProtectionRegulationOverlay dataProtectOverlay;
    /// <summary>
    /// Maps each overlay's concrete type to its instance for ShowScreen(Type). It is filled in
    /// Start, and the start and register overlays are not in it, so they can only be shown by
    /// instance.
    /// </summary>
    private Dictionary<Type, IScreen> screens = new Dictionary<Type, IScreen>();
    /// <summary>
    /// The open overlays, with the top one visible; when it is empty only the exercise browser
    /// shows. Its count together with Data.DH.I.IsAtRoot decides which of back or settings is shown
    /// and whether Escape quits.
    /// </summary>
    private Stack<IScreen> screenStack = new Stack<IScreen>();

    public Button backButton;
    public Button settingsButton;
    public Image loadingCircle;
    public Text headerText;
    public Text counterMenuText;

    public ExpHandler exphd;
    
    public Slider myslider;

    private int screenStackSize;


    // Use this for initialization
    private void Start()
    {
        // Lets the player keep updating while the application is not focused, where the platform
        // allows it.
        Application.runInBackground = true;
        // Update reads canvasGroup every frame, so it has to be fetched here before the first
        // Update runs.
        canvasGroup = GetComponent<CanvasGroup>();

        // Dictionary.Add throws on a duplicate key, so each overlay type can be registered only
        // once.
        screens.Add(typeof(SettingsOverlay), settingsOverlay);
        screens.Add(typeof(ConnectionOverlay), connectionOverlay);
        screens.Add(typeof(LanguageOverlay), langOverlay);
        screens.Add(typeof(UserOverlay), userOverlay);
        screens.Add(typeof(JoinClassroomOverlay), joinOverlay);
		screens.Add(typeof(ClearFilesOverlay), clearFiles);
        screens.Add(typeof(LogoutOverlay), logoutOverlay);
        screens.Add(typeof(DataProtectionRegulationOverlay), dataProtectOverlay);
        
        // On iPhone the main panel's top edge is moved down by 55 units; marking the layout for
        // rebuild makes the new offset take effect.
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            mainPanel.offsetMax = new Vector2(mainPanel.offsetMax.x, -55);
            LayoutRebuilder.MarkLayoutForRebuild(mainPanel);
        }
        // Both handlers are removed again in OnDestroy.
        WASWebSocket.Instance.GotStatusUpdate += GotStatusUpdate;
        ConnectionStateHandler.Instance.ConnectionStateChange += StateChanged;
        screenStackSize = screenStack.Count;
        // A stored token without an authenticated session triggers an asynchronous Authenticate.
        // Its callback handles success itself and, on failure, repeats the logic of the else
        // branch below.
        if (Preferences.Instance.WebPreferences.HasAccessToken && !ServerConnection.Instance.IsAuthenticated)
        {
            ServerConnection.Instance.Authenticate(
                delegate(Exception e, bool authenticated)
                {
                    logger.Debug("Auth Exception: " + (e != null ? e.Message : "no exception"));
                    logger.Debug("Auth Status: " + authenticated);
                    if (e == null && authenticated)
                    {
                        // Once authenticated, an unaccepted regulation hides the top and
                        // percentage bars and shows the data-protection overlay with manual update
                        // handling off. Otherwise data is pulled from the server first and manual
                        // update handling is switched on afterwards.
                        if (!Preferences.Instance.DataProtectionPreferences.AcceptedCurrentDataProtectionRegulation)
                        {
                            Data.DH.I.ManualUpdateHandling = false;
                            topBar.gameObject.SetActive(false);
                            percentageBar.gameObject.SetActive(false);
                            ShowScreen(dataProtectOverlay);
                        }
                        else
                        {
                            Data.DH.I.UpdateFromServer();
                            Data.DH.I.ManualUpdateHandling = true;
                        }
                    }
                    else
                    {
                        bool startShown = false;
                        if (showStart)
                        {
                            Data.DH.I.ManualUpdateHandling = false;
                            showStart = false;
                            startShown = StartScreen();
                        }

                        // A server update or data-protection prompt happens only when the state is
                        // not offlineUse, offline use is not chosen and the start overlay was not
                        // just shown. For example, on a first unauthenticated launch StartScreen
                        // returns true, so nothing more happens here.
                        if (ConnectionStateHandler.ConnectionState.offlineUse !=
                            ConnectionStateHandler.Instance.CurrentState)
                        {
                            if (!WAS.Instance.UseOffline && !startShown)
                            {
                                if (!Preferences.Instance.DataProtectionPreferences
                                    .AcceptedCurrentDataProtectionRegulation)
                                {
                                    Data.DH.I.ManualUpdateHandling = false;
                                    topBar.gameObject.SetActive(false);
                                    percentageBar.gameObject.SetActive(false);
                                    ShowScreen(dataProtectOverlay);
                                }
                                else
                                {
                                    Data.DH.I.UpdateFromServer();
                                    Data.DH.I.ManualUpdateHandling = true;
                                }
                            }
                        }
                    }
                }
            );
        }
        else
        {
            // Same decision as the failed-authentication path above, used when there is no stored
            // token or the session is already authenticated.
            bool startShown = false;
            if (showStart)
            {
                Data.DH.I.ManualUpdateHandling = false;
                showStart = false;
                startShown = StartScreen();
            }

            if (ConnectionStateHandler.ConnectionState.offlineUse != ConnectionStateHandler.Instance.CurrentState)
            {
                if (!WAS.Instance.UseOffline && !startShown)
                {
                    if (!Preferences.Instance.DataProtectionPreferences.AcceptedCurrentDataProtectionRegulation)
                    {
                        Data.DH.I.ManualUpdateHandling = false;
                        topBar.gameObject.SetActive(false);
                        percentageBar.gameObject.SetActive(false);
                        ShowScreen(dataProtectOverlay);
                    }
                    else
                    {
                        Data.DH.I.UpdateFromServer();
                        Data.DH.I.ManualUpdateHandling = true;
                    }
                }
            }
        }
    }

    private void OnDestroy()
    {
        // Unsubscribes so the singletons stop calling into a destroyed menu; each instance is
        // null-checked first.
        if (WASWebSocket.Instance != null)
            WASWebSocket.Instance.GotStatusUpdate -= GotStatusUpdate;
        if (ConnectionStateHandler.Instance != null)
            ConnectionStateHandler.Instance.ConnectionStateChange -= StateChanged;
    }

    private CanvasGroup canvasGroup;

    // Update is called once per frame
    public QRScanner qrScanner;
    private void Update()
    {
        // Unity also reports the Android back key as Escape, so both act like the back button.
        if (Input.GetKeyDown(KeyCode.Escape))
            BackButtonClicked();

        // While remote-controlled the whole menu ignores input. The property is written only when
        // it is out of step, e.g. IsRemoteControlled true with interactable true sets it to false.
        if (canvasGroup.interactable == WAS.Instance.IsRemoteControlled)
            canvasGroup.interactable = !WAS.Instance.IsRemoteControlled;
        if (screenStack.Count != screenStackSize)
        {
            screenStackSize = screenStack.Count;
        }
    }

    //shows the start screen if the user is not authenticated yet
    public bool StartScreen()
    {
        // Returns true only when it actually showed the start overlay. Callers use that to skip
        // the server update.
        bool startShown = false;
        if (!ServerConnection.Instance.IsAuthenticated)
        {
            topBar.gameObject.SetActive(false);
            percentageBar.gameObject.SetActive(false);
            ShowScreen(startOverlay);
            startShown = true;
        }

        return startShown;
    }

    //shows the page to register a new account
    public void RegisterScreen()
    {
        ShowScreen(registerOverlay);
    }

    protected void GotStatusUpdate(STATUS_UPDATE update)
    {
        // Only status updates that carry an exercise id have an effect: they load that exercise.
        if (update.ExerciseId_Set)
        {
            Data.DH.I.LoadExercise(update.ExerciseId);
        }
    }

    /// <summary>
    /// Methods for showing the overlays
    /// </summary>
    public void SettingsButtonClicked()
    {
        ShowScreen(settingsOverlay);
    }

    public void ClearFilesButtonClicked()
    {
        ShowScreen(clearFiles);
    }

    public void logoutButtonClicked()
    {
        // A user counts as logged in when an access token, the Facebook flag or a user name is
        // present. Such a user is asked to confirm through the logout overlay; anyone else is
        // logged out directly.
        if ((Preferences.Instance.WebPreferences.AccessToken != null ||
             Preferences.Instance.WebPreferences.FacebookOAuth || Preferences.Instance.WebPreferences.UserName != null))
        {
            //if a user is logged in, the logout dialog is shown
            ShowScreen(logoutOverlay);
        }
        else
        {
            Logout();
        }
    }

    /// <summary>
    /// Methods for handling the navigation
    /// </summary>
    public void BackButtonClicked()
    {

        // The QR scanner is stopped on every back press, even in remote mode.
        qrScanner.StopScanner();
        // In remote mode navigation is ignored entirely.
        if (ConnectionStateHandler.Instance.CurrentState == ConnectionStateHandler.ConnectionState.remoteMode)
            return;

		// Quits only when no overlay is open and the browser is already at its root.
		if (screenStack.Count == 0 && Data.DH.I.IsAtRoot())
        {
            Application.Quit();
            return;
        }

        // While the start overlay is active, back does nothing more.
        if (!startOverlay.gameObject.activeSelf)
        {
            // Overlays are closed before folder navigation. For example, with one overlay open
            // inside a folder, the first press pops the overlay and the second calls MoveUp.
            if (screenStack.Count > 0)
            {
                PopScreen();
                // The header goes back to the localized "Exercises" title once the menu is at its
                // root with no overlays left.
                if (screenStack.Count == 0 && Data.DH.I.IsAtRoot())
                {
                    SetHeaderText(LanguageManager.Instance.GetTextValue("Exercises"));
                }
            }
            else if (!Data.DH.I.IsAtRoot())
            {
                Data.DH.I.MoveUp();
            }
        }
    }

    public void ShowScreen(Type type)
    {
        // Types not registered in Start are silently ignored.
        if (screens.ContainsKey(type))
            ShowScreen(screens[type]);
    }

    public void ShowScreen(GameObject screen)
    {
        // The first component implementing IScreen is shown; a GameObject without one shows
        // nothing.
        var iScreenComponents = screen.GetComponents<Component>();
        foreach (Component component in iScreenComponents)
        {
            if (component is IScreen)
            {
                ShowScreen(component as IScreen);
                return;
            }
        }
    }

    public void ShowScreen(IScreen screen)
    {
        // Forward navigation passes false to FadeOut and FadeIn, while PopScreen, PurgeStack and
        // UpdateScreen pass true. Pushing the same screen twice is not prevented.
        if (screenStack.Count > 0)
            screenStack.Peek().FadeOut(false);

        screen.FadeIn(false);
        screenStack.Push(screen);

        UpdateBackAndSettingsButton();
    }

    public void UpdateScreen(IScreen screen)
    {
        // Re-shows a screen without pushing it, then refreshes the buttons.
        UpdateBackAndSettingsButton();
        screen.FadeIn(true);
    }

    private void UpdateBackAndSettingsButton()
    {
        // Exactly one of back or settings is visible: settings at the root with an empty stack,
        // back otherwise. The IsActive checks avoid redundant SetActive calls.
        if ((Data.DH.I.IsAtRoot() && screenStack.Count == 0))
        {
		   if (backButton.IsActive())
           { 
		       backButton.gameObject.SetActive(false);
           }   
            
		   if (!settingsButton.IsActive())
           { 
		       settingsButton.gameObject.SetActive(true);
           }
        }
        else
        {
		   if (!backButton.IsActive())
           {
		       backButton.gameObject.SetActive(true);
           }

		   if (settingsButton.IsActive())
           { 
		       settingsButton.gameObject.SetActive(false);
           }
        }
    }

    public void PopScreen()
    {
        // Safe on an empty stack; the screen that becomes the new top is faded back in.
        if (screenStack.Count > 0)
        {
            screenStack.Pop().FadeOut(true);
            if (screenStack.Count > 0)
                screenStack.Peek().FadeIn(true);
        }
        // As in UpdateBackAndSettingsButton, the buttons go back to the root state once the stack is
        // empty at the browser's root; inside a folder the back button stays.
        if (screenStack.Count == 0 && Data.DH.I.IsAtRoot())
        {
            backButton.gameObject.SetActive(false);
            settingsButton.gameObject.SetActive(true);
        }
    }

    public void PurgeStack()
    {
        // Pops and fades out every overlay.
        while (screenStack.Count > 0)
            screenStack.Pop().FadeOut(true);
        if (screenStack.Count > 1)
            screenStack.Peek().FadeIn(true);

        // With the stack now empty, the buttons depend only on the browser's folder position.
        UpdateBackAndSettingsButton();
    }

    public void PurgeAll()
    {
        // Unlike PurgeStack, this forces the root button state even if the browser is inside a
        // folder.
        while (screenStack.Count > 0)
            screenStack.Pop().FadeOut(true);
        backButton.gameObject.SetActive(false);
        settingsButton.gameObject.SetActive(true);
    }

    public void LoggedInOrAcceptedDataProtectionRegulation()
    {
        // Called after a login or after accepting the regulation; while the regulation is still
        // not accepted, its overlay is shown again.
        if (!Preferences.Instance.DataProtectionPreferences.AcceptedCurrentDataProtectionRegulation)
        {
            topBar.gameObject.SetActive(false);
            percentageBar.gameObject.SetActive(false);
            ShowScreen(dataProtectOverlay);
        }
        else
        {
            // Order: close the overlays, leave offline mode, wipe local data and reload the demo
            // exercises. Only then are server data pulled, manual update handling switched on and
            // the websocket opened.
            PurgeStack();
            WAS.Instance.Offline = false;
            WAS.Instance.UseOffline = false;
            
            Data.DH.I.DeleteAll();
            Data.DH.I.LoadLocalDemoExercises();
            Data.DH.I.UpdateFromServer();
            Data.DH.I.ManualUpdateHandling = true;
            WASWebSocket.Instance.EstablishConnection();
        }
    }

    public void Offline()
    {
        // Offline use gets the public demo exercises and then manual update handling.
        Data.DH.I.DownloadPublicDemoExercises();
        Data.DH.I.ManualUpdateHandling = true;
    }

    public void SetLoading(bool loading)
    {
        loadingCircle.gameObject.SetActive(loading);
    }

    public void SetHeaderText(string header)
    {
        headerText.text = header;
    }

    public void StateChanged(ConnectionStateHandler.ConnectionState oldState,
        ConnectionStateHandler.ConnectionState newState)
    {
        // Only the goOnline transition reacts; StartScreen shows the start overlay if the session
        // is not authenticated.
        if (newState == ConnectionStateHandler.ConnectionState.goOnline)
        {
            StartScreen();
        }
    }

    /// <summary>
    /// Methods for opening the website in the browser
    /// </summary>
    public void OpenWebsite()
    {
        // The German culture gets the German page; every other language gets the default page.
        if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "de")
        {
            Application.OpenURL("http://www.sample-vendor.example/de/");
        }
        else
        {
            Application.OpenURL("http://www.sample-vendor.example");
        }
    }

    public void OpenPrivacyPolicy()
    {
        // Same language split as OpenWebsite, for the privacy page.
        if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "de")
        {
            Application.OpenURL("http://www.sample-vendor.example/de/privacy");
        }
        else
        {
            Application.OpenURL("http://www.sample-vendor.example/privacy");
        }
    }

    /// <summary>
    /// Methods for logging out
    /// </summary>

    //Logs out the current user and returns to start screen
    //if a user was logged in or offline use is active, all stored preferences are wiped
    public void Logout()
    {
        // Computed before anything is reset, because the Facebook flag is cleared below before the
        // wipe check reads it.
        bool signedIn = Preferences.Instance.WebPreferences.AccessToken != null ||
                    Preferences.Instance.WebPreferences.FacebookOAuth ||
                    Preferences.Instance.WebPreferences.UserName != null;
        
        ConnectionStateHandler.Instance.goOffline();
        
        //logs out of facebook account, if it is the current one
        if (Preferences.Instance.WebPreferences.FacebookOAuth)
        {
            // When the SDK is not initialized yet, the Facebook logout runs inside the FB.Init
            // callback.
            if (FB.IsInitialized)
            {
                FacebookInterop.Instance.FBLogout();
            }
            else
            {
                FB.Init(() => { FacebookInterop.Instance.FBLogout(); });
            }

            Preferences.Instance.WebPreferences.FacebookOAuth = false;
            
        }
        
        //delete stored preferences
        if (signedIn || WAS.Instance.UseOffline)
        {
            Preferences.Instance.DeleteAll();
            PlayerPrefs.DeleteAll();
        }

        // Overlays are closed first, then the start overlay is shown if the session is no longer
        // authenticated.
        PurgeStack();
        StartScreen();

        // Outside offline use, pending requests are aborted, local data is replaced by the demo
        // exercises and experience is cleared.
        if (!WAS.Instance.UseOffline)
        {
            Data.DH.I.AbortRequests();
            Data.DH.I.DeleteAll();
            Data.DH.I.LoadLocalDemoExercises();
            exphd.Clearexp();
        }

        Data.DH.I.ManualUpdateHandling = false;
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        // Pausing drops an open websocket; resuming reconnects it when the server connection is
        // still up.
        if (pauseStatus && ServerConnection.Instance.IsConnected && WASWebSocket.Instance.Connected)
        {
            WASWebSocket.Instance.Disconnect();
        }

        if (!pauseStatus && ServerConnection.Instance.IsConnected && !WASWebSocket.Instance.Connected)
        {
            WASWebSocket.Instance.EstablishConnection();
        }
    }

    private void OnGUI()
    {
    }

    public void MenucounterandCompleted(int completed, int total)
    {
        // For example, completed 3 and total 10 show "3/10".
        counterMenuText.text = completed.ToString() + "/" + total.ToString();
    }



    /// <summary>
    /// Takes total first, unlike MenucounterandCompleted.
    /// </summary>
    public void fill(int total, int completed)
    {
        // maxValue is set before value because Slider clamps value into its range. For example,
        // total 10 then completed 7 fills the bar to 7 of 10.
        myslider.maxValue = total;

        myslider.value = completed;

    }

    public void ToggleQRcodeScannerMode(bool toggleOn)
    {
        // Hides the exercise browser and the join overlay's background while the scanner is on.
        exerciseBrowser.gameObject.SetActive(!toggleOn);
        joinOverlay.ToggleBackground(!toggleOn);
    }
}
