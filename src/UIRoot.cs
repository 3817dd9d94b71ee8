/*
 * Coordinates the exercise scene's atom, settings and description panels and its buttons. Opening
 * one panel through the Activate and Toggle methods closes the others, and closing the description
 * panel by those paths calls gameLogic.IntroRotate. Start sets the language from saved preferences
 * or from the system, then subscribes to connection state changes. Remote mode disables the
 * buttons and closes the panels, and goOnline returns to the main menu. Update treats Escape as a
 * back press and hides gameLogic's object while the description panel is open.
 */
using System.Collections;
using System.Collections.Generic;
using Data;
using Helper;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UIRoot : MonoBehaviour
{

    public GameLogic gameLogic;

    public AtomPanel atomPanel;
    public ToggleablePanel settingsPanel;
    public DescriptionPanel descriptionPanel;

    public AtomCard atomCardPrefab;
    public TopBar topBar;

    public RectTransform contentContainer;

    public Fader atomPanelButton;
    
    public SequenceController sequenceController;
    public Button nextExerciseButton;
    public Button ConnectionStateButton;
    public Button AtomPanelButton;
    public Button BackButton;
    public Button SettingsButton;
    public ToggleablePanel atomToggle;
    public PanelAnimator descriptionAnimator;
    public ToggleablePanel descriptionToggle;
    public ToggleablePanel settingsToggle;
    // Use this for initialization
    void Start()
    {
        var LangManager = SmartLocalization.LanguageManager.Instance;
        var localeInfo = Preferences.Instance.LangPreferences.SmartCultureInfo;

        // A saved culture wins, and the language is changed only if it differs from the one
        // already loaded.
        if (localeInfo != null)
        {
            if(localeInfo.languageCode != LangManager.CurrentlyLoadedCulture.languageCode)
                LangManager.ChangeLanguage(localeInfo);
        }
        else
        {
            // The supported system language is stored and saved even when it is null, which sends
            // later starts down this branch again.
            localeInfo = LangManager.GetSupportedSystemLanguage();
            if (localeInfo != null)
            {
                if (localeInfo.languageCode != LangManager.CurrentlyLoadedCulture.languageCode)
                    LangManager.ChangeLanguage(localeInfo);
            }

            Preferences.Instance.LangPreferences.SmartCultureInfo = localeInfo;
            Preferences.Instance.Save();
        }

        Application.runInBackground = true;

        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            // On iPhone the content's top edge is moved 55 units down.
            contentContainer.offsetMax = new Vector2(contentContainer.offsetMax.x, -55);
            LayoutRebuilder.MarkLayoutForRebuild(contentContainer);
        }

        // The description animator starts out of view to the right, and StartLater fades it in.
        descriptionAnimator.SetOut(FadeDirection.Right);

        if (ConnectionStateHandler.Instance != null)
        {
            var handler = ConnectionStateHandler.Instance;
            handler.ConnectionStateChange += StateChanged;
            // Passing the current state as both old and new applies the matching button and panel
            // state at once.
            StateChanged(handler.CurrentState, handler.CurrentState);
        }
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {//back-button 
            AndroidBackButtonPressed();
        }

        // Checked every frame, so the gameLogic object follows the description panel no matter
        // which path opened or closed it, and touch input locked by ShowInfo is unlocked again.
        if (descriptionToggle.IsPanelActive && gameLogic.gameObject.activeSelf)
            gameLogic.gameObject.SetActive(false);
        else if (!descriptionToggle.IsPanelActive && !gameLogic.gameObject.activeSelf)
        {
            gameLogic.gameObject.SetActive(true);
            TouchInput.Instance.LockInput(false);
        }
    }

    /// <summary>
    /// Any state other than remoteMode and goOnline re-enables the buttons. Panels closed on
    /// entering remote mode stay closed.
    /// </summary>
    public void StateChanged(ConnectionStateHandler.ConnectionState oldState, ConnectionStateHandler.ConnectionState newState)
    {
        if (newState == ConnectionStateHandler.ConnectionState.remoteMode)
        {
            nextExerciseButton.interactable = false;
            AtomPanelButton.interactable = false;
            BackButton.interactable = false;
            SettingsButton.interactable = false;
            sequenceController.interactable = false;

            // Each panel is closed only if it is set and open.
            if (settingsPanel != null && settingsPanel.IsPanelActive)
                settingsPanel.SetPanelActive(false);

            if (descriptionToggle != null && descriptionToggle.IsPanelActive)
                descriptionToggle.SetPanelActive(false);

            if (atomToggle != null && atomToggle.IsPanelActive)
                atomToggle.SetPanelActive(false);
        }
        else if (newState == ConnectionStateHandler.ConnectionState.goOnline)
        {
            MainMenu.showStart = true;
            SceneManager.LoadScene("MainMenu");
        }
        else
        {
            nextExerciseButton.interactable = true;
            AtomPanelButton.interactable = true;
            BackButton.interactable = true;
            SettingsButton.interactable = true;
            sequenceController.interactable = true;
        }
    }

    private void OnDestroy()
    {
        if (ConnectionStateHandler.Instance != null)
        {
            var handler = ConnectionStateHandler.Instance;
            // Unsubscribing stops the handler, reached through its static Instance, from calling
            // into this destroyed object.
            handler.ConnectionStateChange -= StateChanged;
        }
    }

    public void AndroidBackButtonPressed()
    {
        // The back key does nothing in remote mode. Otherwise it closes the atom panel first, then
        // the settings panel, and acts as the on-screen back button only when neither is open.
        if (ConnectionStateHandler.Instance.CurrentState==ConnectionStateHandler.ConnectionState.remoteMode)
            return;

        if (atomToggle.IsPanelActive)
        {
            ActivateAtomPanel(false);
        }
        else if (settingsToggle.IsPanelActive)
        {
            settingsToggle.SetPanelActive(false);
        }
        else
            BackButtonPressed();
    }

    public void BackButtonPressed()
    {

        // With the description open, back closes it and restarts the intro rotation. Otherwise the
        // stored level is cleared and the main menu loads.
        if (descriptionToggle.IsPanelActive)
        {
            descriptionToggle.SetPanelActive(false);
            gameLogic.IntroRotate();
        }
        else
        {
            PlayerPrefs.SetString(GameLogic.LEVEL_TO_LOAD_TAG, "");
            PlayerPrefs.Save();
            SceneManager.LoadScene("MainMenu");
        }
    }

    public void ShowInfoDelayed()
    {
        // Fades in the description animator after half a second, unless remote mode has begun by
        // then.
        StartCoroutine(StartLater());
    }
    
    public void CreateCanditateCard(AtomCandidateDescriptor descriptor)
    {
        var atomCard = GameObject.Instantiate<AtomCard>(atomCardPrefab);
        atomCard.Descriptor = descriptor;
        atomPanel.AddCard(atomCard);
    }

    public void ToggleSettingPanel()
    {
        // settingsPanel is read again after the call so that the new state is checked.
        ActivateSettingsPanel(!settingsPanel.IsPanelActive);

        if (settingsPanel.IsPanelActive)
            ActivateAtomPanel(false);

        if (descriptionToggle.IsPanelActive)
        {
            descriptionToggle.SetPanelActive(false);
            gameLogic.IntroRotate();
        }
    }

    public void ToggleAtomPanel()
    {
        ActivateAtomPanel(!atomToggle.IsPanelActive);

        if (atomToggle.IsPanelActive)
            ActivateSettingsPanel(false);

        if (descriptionToggle.IsPanelActive)
        {
            descriptionToggle.SetPanelActive(false);
            gameLogic.IntroRotate();
        }
    }

    public void ActivateAtomPanel(bool activate)
    {
        if (activate)
        {
            // The button fades only on a real state change, so repeated calls do not replay the
            // fade. The button fades out while the panel is open and back in when it closes.
            if (!atomToggle.IsPanelActive)
            {
                atomPanelButton.FadeOut();
                atomToggle.SetPanelActive(true);
            }

            if (settingsPanel.IsPanelActive)
                ActivateSettingsPanel(false);

            if (descriptionToggle.IsPanelActive)
            {
                descriptionToggle.SetPanelActive(false);
                gameLogic.IntroRotate();
            }
        }
        else
        {
            if (atomToggle.IsPanelActive)
            {
                atomPanelButton.FadeIn();
                atomToggle.SetPanelActive(false);
            }
        }
    }

    public void ActivateSettingsPanel(bool activate)
    {
        if (activate)
        {
            if (!settingsPanel.IsPanelActive)
                settingsPanel.SetPanelActive(true);

            // Through these methods, the settings and atom panels are never left open together.
            if (atomToggle.IsPanelActive)
                ActivateAtomPanel(false);

            if (descriptionToggle.IsPanelActive)
            {
                descriptionToggle.SetPanelActive(false);
                gameLogic.IntroRotate();
            }
        }
        else
        {
            if (settingsPanel.IsPanelActive)
                settingsPanel.SetPanelActive(false);
        }
    }

    public void ActivateDescriptionPanel(bool activate)
    {
        // Input stays locked while the description is shown. Update unlocks it again whenever the
        // panel closes.
        TouchInput.Instance.LockInput(activate);
        descriptionToggle.SetPanelActive(activate);
        if (!activate)
        {
            gameLogic.IntroRotate();
        }
    }


    public void ShowInfo()
    {
        TouchInput.Instance.LockInput(true);
        ActivateSettingsPanel(false);
        ActivateAtomPanel(false);

        // The exercise information is filled in only once, and later calls reuse the stored
        // Description.
        if (descriptionPanel.Description.HasNone)
            descriptionPanel.Description = Option<string>.Some(gameLogic.Exercise.Information);

        descriptionPanel.ShowDescription();
        descriptionToggle.SetPanelActive(true);
    }

    public void ShowFunFacts()
    {
        ActivateSettingsPanel(false);
        ActivateAtomPanel(false);

        if (descriptionPanel.FunFacts.HasNone)
        {
            // Each fact is followed by a blank line, so facts A and B give "A\n\nB\n\n".
            string funFacts = "";
            foreach(var fact in gameLogic.Exercise.Funfacts)
            {
                funFacts += fact + "\n\n";
            }

            descriptionPanel.FunFacts = Option<string>.Some(funFacts);
        }

        descriptionPanel.ShowFunFacts();
        descriptionToggle.SetPanelActive(true);
    }

    /// <summary>
    /// A left swipe closes the atom panel if it is open. Otherwise, a swipe starting above 0.9
    /// opens settings.
    /// </summary>
    public void SwipeLeft(float relativeStart)
    {
        if (atomToggle.IsPanelActive)
            ActivateAtomPanel(false);
        else if (relativeStart > 0.9f)
            ActivateSettingsPanel(true);
    }

    public void SwipeRight(float relativeStart)
    {
        // A right swipe closes settings first, then the description. Only with both closed does it
        // open the atom panel, and then only if the swipe started below 0.1 and the exercise is
        // solvable.
        if (settingsPanel.IsPanelActive)
        {
            ActivateSettingsPanel(false);
        }
        else if (descriptionToggle.IsPanelActive)
        {
            descriptionToggle.SetPanelActive(false);
            gameLogic.IntroRotate();
        }

        else if (relativeStart < 0.1f && gameLogic.Exercise.Solvable)
            ActivateAtomPanel(true);
    }

    IEnumerator StartLater()
    {
        yield return new WaitForSeconds(0.5f);
        if (ConnectionStateHandler.Instance.CurrentState!=ConnectionStateHandler.ConnectionState.remoteMode)
            descriptionAnimator.FadeIn(FadeDirection.Right, false);
    }

    /// <summary>
    /// True while any of the three panels is open.
    /// </summary>
    public bool IsPanelOpen
    {
        get { return settingsPanel.IsPanelActive || atomToggle.IsPanelActive || descriptionToggle.IsPanelActive; }
    }

    public void SetHeaderText(string text)
    {
        topBar.SetHeaderText(text);
    }
}
