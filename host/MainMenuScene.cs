/*
 * Builds the main menu scene in code: an event system, one canvas carrying the MainMenu component,
 * the top and progress bars, the folder browser and a set of overlay screens that all start
 * hidden, each wired to the menu fields and handlers it needs. Build runs top to bottom, and the
 * order matters wherever a later step reads something an earlier one stored, such as the
 * experience display, the join overlay and the QR scanner. The object names given here are what
 * typed commands like "click LoginButton" or "type UserName ..." look up on screen.
 * BuildConnectionState and BuildExperience are also called when the molecule solver scene is
 * built.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Builds scene "MainMenu" as its scene file holds it: objects, the game's components, their inspector
/// fields, prefabs and button bindings.
/// </summary>
public static class MainMenuScene
{
    /// <summary>
    /// Registered by GameSession as the builder of scene "MainMenu"; every call creates a fresh set
    /// of objects and keeps no static state of its own.
    /// </summary>
    public static void Build()
    {
        // GameSession builds its pointer events against EventSystem.current, so UI clicks in this
        // scene rely on this object.
        new GameObject("EventSystem").AddComponent<EventSystem>();
        Canvas canvas = Ui.Canvas("MainMenuCanvas");
        Transform root = canvas.transform;
        // MainMenu lives on the canvas object and is filled in below with references to the bars,
        // the browser, the scanner and every overlay.
        MainMenu menu = canvas.gameObject.AddComponent<MainMenu>();

        // Top bar: back, header, settings and the connection state.
        menu.topBar = (RectTransform)Ui.Node("TopBar", root).transform;
        // The back button is bound to the menu's handler but hidden at start, so only something
        // that later activates it makes it clickable.
        menu.backButton = Ui.Button("BackButton", menu.topBar, "Back", menu.BackButtonClicked);
        menu.backButton.gameObject.SetActive(false);
        GameObject centerBox = Ui.Node("CenterBox", menu.topBar);
        menu.headerText = Ui.Label("HeaderText", centerBox.transform);
        GameObject rightBox = Ui.Node("RightBox", menu.topBar);
        menu.settingsButton = Ui.Button("SettingsButton", rightBox.transform, "Settings", menu.SettingsButtonClicked);
        BuildConnectionState(rightBox.transform);
        // The loading circle gets an ImageRotation and starts hidden.
        menu.loadingCircle = Ui.Image("LoadingCircle", menu.topBar, "loading");
        menu.loadingCircle.gameObject.AddComponent<ImageRotation>();
        menu.loadingCircle.gameObject.SetActive(false);

        // Progress bar: solved exercises of the open folder and the experience.
        menu.percentageBar = (RectTransform)Ui.Node("ProgressBar", root).transform;
        menu.counterMenuText = Ui.Label("SolvedCounter", menu.percentageBar);
        menu.myslider = Ui.Slider("SolvedSlider", menu.percentageBar);
        // The experience display is built before the browser because BuildExerciseBrowser and the
        // clear-files overlay both take this same instance.
        menu.exphd = BuildExperience(menu.percentageBar);

        // The main panel is 1200 by 700, the same size the exercise browser is given.
        menu.mainPanel = (RectTransform)Ui.Node("MainPanel", root, 1200, 700).transform;
        menu.exerciseBrowser = BuildExerciseBrowser(menu.mainPanel, menu.exphd);

        // These are references, so the start, register and data protection overlays all point at
        // the very same bar and button objects.
        GameObject topBar = menu.topBar.gameObject, progressBar = menu.percentageBar.gameObject;
        GameObject settingsButton = menu.settingsButton.gameObject;

        // Overlay hides each screen on creation; nothing here shows one, so the MainMenu component
        // or a click has to.
        menu.startOverlay = Overlay<StartOverlay>("StartOverlay", root);
        StartOverlay start = menu.startOverlay;
        start.topBar = topBar;
        start.percentageBar = progressBar;
        // Background names this box "StartBox"; the inputs, error label and buttons of the login
        // screen all hang under it.
        start.interactionBackground = Background(start.transform);
        start.transparentOverlay = (RectTransform)Ui.Node("TransparentOverlay", start.transform).transform;
        start.userNameInput = Ui.Input("UserName", start.interactionBackground);
        start.passwordInput = Ui.Input("Password", start.interactionBackground);
        // Error labels start hidden so an empty message never shows.
        start.errorLabel = ErrorLabel("StartError", start.interactionBackground);
        // Each of the four buttons is bound to a different StartOverlay method; a typed "click
        // LoginButton" reaches Login through the same binding.
        Ui.Button("LoginButton", start.interactionBackground, "Login", start.Login);
        Ui.Button("FacebookButton", start.interactionBackground, "Login with Facebook", start.LoginFacebook);
        Ui.Button("RegisterButton", start.interactionBackground, "Register", start.Register);
        Ui.Button("OfflineButton", start.interactionBackground, "Play offline", start.Offline);

        menu.registerOverlay = Overlay<RegisterOverlay>("RegisterOverlay", root);
        RegisterOverlay register = menu.registerOverlay;
        register.topBar = topBar;
        register.percentageBar = progressBar;
        register.centerBox = centerBox;
        register.rightBox = rightBox;
        register.settingsButton = settingsButton;
        register.interactionBackground = Background(register.transform);
        register.emailInput = Ui.Input("RegisterEmail", register.interactionBackground);
        register.usernameInput = Ui.Input("RegisterUserName", register.interactionBackground);
        register.passwordInput = Ui.Input("RegisterPassword", register.interactionBackground);
        register.passwordRepeatInput = Ui.Input("RegisterPasswordRepeat", register.interactionBackground);
        // The toggle can be flipped with the typed command "toggle PrivacyPolicyToggle", which
        // clicks it by this name without holding.
        register.privacyPolicyToggle = Ui.Toggle("PrivacyPolicyToggle", register.interactionBackground, "I accept the privacy policy");
        Ui.Button("PrivacyPolicyButton", register.interactionBackground, "Privacy policy", register.OpenPrivacyPolicy);
        // Two labels share the box: one for info and one for errors, both hidden until set.
        register.infoLabel = ErrorLabel("RegisterInfo", register.interactionBackground);
        register.errorLabel = ErrorLabel("RegisterError", register.interactionBackground);
        Ui.Button("RegisterConfirmButton", register.interactionBackground, "Register", register.Register);

        menu.dataProtectOverlay = Overlay<DataProtectionRegulationOverlay>("DataProtectionOverlay", root);
        DataProtectionRegulationOverlay dataProtection = menu.dataProtectOverlay;
        dataProtection.topBar = topBar;
        dataProtection.centerBox = centerBox;
        dataProtection.rightBox = rightBox;
        dataProtection.settingsButton = settingsButton;
        // Ui.Scroll hands back the content transform through its out parameter; the regulation
        // text is placed inside that content, not beside the scroll view.
        dataProtection.scrollRect = Ui.Scroll("DataProtectionScroll", dataProtection.transform, out RectTransform regulation);
        Ui.Label("DataProtectionText", regulation, "We store your user name, your email address and your progress in the exercises to run the game. Do you agree?");
        // Accept and decline sit on the overlay itself, outside the scroll view, so they are on
        // screen whatever the scroll position.
        Ui.Button("AcceptDataProtectionButton", dataProtection.transform, "Accept", dataProtection.AcceptDataProtectionRegulation);
        Ui.Button("DeclineDataProtectionButton", dataProtection.transform, "Decline", dataProtection.DeclineDataProtectionRegulation);

        menu.joinOverlay = Overlay<JoinClassroomOverlay>("JoinClassroomOverlay", root);
        JoinClassroomOverlay join = menu.joinOverlay;
        // The join overlay gets two plain nodes as background and background color, plus a box for
        // its hint and message.
        join.backgroundColor = Ui.Node("JoinBackgroundColor", join.transform);
        join.background = Ui.Node("JoinBackground", join.transform);
        join.interactionBackground = Background(join.transform);
        Ui.Label("JoinHint", join.interactionBackground, "Scan your classroom's QR code.");
        join.errorLabel = ErrorLabel("JoinMessage", join.interactionBackground);

        // The scanner is built after the join overlay because it takes that overlay as receiver,
        // and before the Scan button and the settings entry that bind menu.qrScanner.Scan.
        menu.qrScanner = BuildQRScanner(root, menu, join);
        Ui.Button("ScanButton", join.interactionBackground, "Scan", menu.qrScanner.Scan);

        menu.connectionOverlay = Overlay<ConnectionOverlay>("ConnectionOverlay", root);
        ConnectionOverlay connection = menu.connectionOverlay;
        connection.scrollRect = Ui.Scroll("ServerScroll", connection.transform, out RectTransform servers);
        // Server buttons go into a vertical layout group on the scroll content.
        connection.serverList = servers.gameObject.AddComponent<VerticalLayoutGroup>();
        // The builder returns the ServerButton component, with one label for the name and one for
        // the address, both under the button.
        connection.serverButtonPrefab = Ui.Prefab(() =>
        {
            // Inside prefab builders buttons get a null parent, label and handler; what a card or
            // entry does is attached afterwards.
            ServerButton server = Ui.Button("ServerButton", null, null, null).gameObject.AddComponent<ServerButton>();
            server.nameText = Ui.Label("ServerName", server.transform);
            server.moreInfoText = Ui.Label("ServerAddress", server.transform);
            return server;
        });
        Ui.Button("NewServerButton", connection.transform, "New server", connection.NewServerButtonClicked);

        menu.userOverlay = Overlay<UserOverlay>("UserOverlay", root);
        UserOverlay user = menu.userOverlay;
        user.interactionBackground = Background(user.transform);
        // Seven inputs describe a server connection; a typed command fills any of them by the
        // names given here.
        user.servernameInput = Ui.Input("ServerNameInput", user.interactionBackground);
        user.urlInput = Ui.Input("ServerUrlInput", user.interactionBackground);
        user.portInput = Ui.Input("ServerPortInput", user.interactionBackground);
        user.apiId = Ui.Input("ApiIdInput", user.interactionBackground);
        user.apiSecret = Ui.Input("ApiSecretInput", user.interactionBackground);
        user.userNameInput = Ui.Input("ServerUserName", user.interactionBackground);
        user.passwordInput = Ui.Input("ServerPassword", user.interactionBackground);
        user.errorLabel = ErrorLabel("UserError", user.interactionBackground);
        Ui.Button("ConnectButton", user.interactionBackground, "Connect", user.ConnectButtonPressed);

        menu.langOverlay = Overlay<LanguageOverlay>("LanguageOverlay", root);
        LanguageOverlay language = menu.langOverlay;
        language.scrollRect = Ui.Scroll("LanguageScroll", language.transform, out RectTransform languages);
        language.langList = languages.gameObject.AddComponent<VerticalLayoutGroup>();
        // Unlike the server prefab, this builder returns the button's GameObject rather than a
        // component.
        language.langButtonPrefab = Ui.Prefab(() =>
        {
            Button button = Ui.Button("LanguageButton", null, null, null);
            button.gameObject.AddComponent<LanguageButton>().nameText = Ui.Label("LanguageName", button.transform);
            return button.gameObject;
        });

        menu.clearFiles = Overlay<ClearFilesOverlay>("ClearFilesOverlay", root);
        ClearFilesOverlay clear = menu.clearFiles;
        // The clear-files overlay shares the menu's experience display.
        clear.exphd = menu.exphd;
        clear.scrollRect = Ui.Scroll("ClearFilesScroll", clear.transform, out RectTransform clearText);
        Ui.Label("ClearFilesQuestion", clearText, "Delete all downloaded exercises and your progress?");
        Ui.Button("ConfirmClearFilesButton", clear.transform, "Delete", clear.ConfirmClearAllFiles);
        Ui.Button("AbortClearFilesButton", clear.transform, "Cancel", clear.AbortClearAllFiles);

        menu.logoutOverlay = Overlay<LogoutOverlay>("LogoutOverlay", root);
        LogoutOverlay logout = menu.logoutOverlay;
        logout.scrollRect = Ui.Scroll("LogoutScroll", logout.transform, out RectTransform logoutText);
        Ui.Label("LogoutQuestion", logoutText, "Do you want to log out?");
        Ui.Button("ConfirmLogoutButton", logout.transform, "Log out", logout.ConfirmLogout);
        Ui.Button("AbortLogoutButton", logout.transform, "Cancel", logout.AbortLogout);

        menu.settingsOverlay = Overlay<SettingsOverlay>("SettingsOverlay", root);
        SettingsOverlay settings = menu.settingsOverlay;
        // Settings entries go into a vertical layout group on the scroll content, in the order
        // they are added.
        settings.scrollRect = Ui.Scroll("SettingsScroll", settings.transform, out RectTransform entries);
        settings.settingsList = entries.gameObject.AddComponent<VerticalLayoutGroup>();
        // Each entry passes its overlay's GameObject to menu.ShowScreen, so the language,
        // connection and join overlays must already exist when these lines run.
        Ui.Button<GameObject>("LanguageEntry", entries, "Language", menu.ShowScreen, language.gameObject);
        Ui.Button<GameObject>("ServerEntry", entries, "Server", menu.ShowScreen, connection.gameObject);
        Button joinEntry = Ui.Button<GameObject>("JoinClassroomEntry", entries, "Join a classroom", menu.ShowScreen, join.gameObject);
        // The join entry gets a second persistent listener, so one click both shows the join
        // overlay and starts the QR scanner.
        joinEntry.onClick.AddPersistentListener(menu.qrScanner.Scan);
        Ui.Button("ClearFilesEntry", entries, "Clear files", menu.ClearFilesButtonClicked);
        // The rest of the entries call MainMenu handlers with no argument.
        Ui.Button("LogoutEntry", entries, "Log out", menu.logoutButtonClicked);
        Ui.Button("WebsiteEntry", entries, "Website", menu.OpenWebsite);
        Ui.Button("PrivacyPolicyEntry", entries, "Privacy policy", menu.OpenPrivacyPolicy);
    }

    /// <summary>An overlay screen: hidden until shown, sliding in and out with its PanelAnimator.</summary>
    static T Overlay<T>(string name, Transform parent) where T : Component
    {
        // The overlay covers the whole screen at the size the screen has while the scene is built.
        GameObject overlay = Ui.Node(name, parent, Screen.width, Screen.height);
        // PanelAnimator is added before the screen component, and the object is hidden only after
        // both are attached.
        overlay.AddComponent<PanelAnimator>();
        T screen = overlay.AddComponent<T>();
        overlay.SetActive(false);
        return screen;
    }

    static RectTransform Background(Transform overlay)
    {
        // The box name drops "Overlay" from the overlay's name: "StartOverlay" gives "StartBox",
        // "JoinClassroomOverlay" gives "JoinClassroomBox"; a name without "Overlay" just gets
        // "Box" appended.
        return (RectTransform)Ui.Node(overlay.name.Replace("Overlay", "") + "Box", overlay, 600, 130).transform;
    }

    static Text ErrorLabel(string name, Transform parent)
    {
        // An ordinary label that starts hidden.
        Text label = Ui.Label(name, parent);
        label.gameObject.SetActive(false);
        return label;
    }

    /// <summary>The connection state icon, a button that toggles flight mode; both scenes have one.</summary>
    internal static Button BuildConnectionState(Transform parent)
    {
        // The button is made without text or handler; its look comes from the five state sprites
        // and its click from the listener added below.
        Button button = Ui.Button("ConnectionStateButton", parent, null, null);
        ConnectionStateButton state = button.gameObject.AddComponent<ConnectionStateButton>();
        state.connected = Ui.Sprite("connected");
        state.connecting = Ui.Sprite("connecting");
        state.notConnected = Ui.Sprite("notConnected");
        state.remoteMode = Ui.Sprite("remoteMode");
        state.flightMode = Ui.Sprite("flightMode");
        // Clicking the icon calls ToggleFlightMode on the ConnectionStateButton sitting on the
        // same object.
        button.onClick.AddPersistentListener(state.ToggleFlightMode);
        return button;
    }

    /// <summary>The experience display: level title, percentage, level number, slider and the level-up banner;
    /// both scenes have one.</summary>
    internal static ExpHandler BuildExperience(Transform parent)
    {
        // The display's labels, slider and banner are all children of the Experience object, so
        // they move and hide with it.
        ExpHandler exp = Ui.Add<ExpHandler>("Experience", parent);
        exp.headerofprogressText = Ui.Label("LevelTitle", exp.transform);
        exp.levelprozent = Ui.Label("LevelPercent", exp.transform);
        exp.currentlevelText = Ui.Label("LevelNumber", exp.transform);
        exp.mylevelslider = Ui.Slider("LevelSlider", exp.transform);
        // The level-up banner starts hidden.
        exp.gm = Ui.Label("LevelUp", exp.transform, "Level up!").gameObject;
        exp.gm.SetActive(false);
        return exp;
    }

    /// <summary>The folder browser with its prefabs: the card browser with its row, and the two kinds of card.</summary>
    static ExerciseBrowser BuildExerciseBrowser(Transform parent, ExpHandler exp)
    {
        // The browser is 1200 by 700, filling the main panel it is placed in.
        ExerciseBrowser browser = Ui.Node("ExerciseBrowser", parent, 1200, 700).AddComponent<ExerciseBrowser>();
        browser.exphd = exp;
        browser.cardBrowserPrefab = Ui.Prefab(() =>
        {
            GameObject go = Ui.Node("CardBrowser", null, 1200, 700);
            ScrollRect scroll = go.AddComponent<ScrollRect>();
            CardBrowser cards = go.AddComponent<CardBrowser>();
            // The cards content is 800 wide, twice the 400 of rowWidth and of the row prefab, and
            // the ScrollRect scrolls that same transform.
            cards.content = (RectTransform)Ui.Node("Cards", go.transform, 800, 700).transform;
            scroll.content = cards.content;
            cards.rowWidth = 400;
            cards.rowPrefab = Ui.Node("CardRow", null, 400, 700).AddComponent<VerticalLayoutGroup>();
            // Each card browser also carries ExerciseBrowserLevel and a PanelAnimator.
            go.AddComponent<ExerciseBrowserLevel>();
            go.AddComponent<PanelAnimator>();
            return cards;
        });
        browser.exerciseGroupCardPrefab = Ui.Prefab(() =>
        {
            Button button = Ui.Button("FolderCard", null, null, null);
            ExerciseGroupCard card = button.gameObject.AddComponent<ExerciseGroupCard>();
            card.nameField = Ui.Label("FolderName", card.transform);
            card.countandCompletedText = Ui.Label("FolderSolved", card.transform);
            // The folder card's solved image is a separate child, so it can be shown or hidden
            // apart from the text.
            card.spriteG = Ui.Image("FolderDone", card.transform, "folderSolved").gameObject;
            // The card click is bound to the card's own OnClicked handler.
            button.onClick.AddPersistentListener(card.OnClicked);
            return card;
        });
        browser.exerciseCardPrefab = Ui.Prefab(() =>
        {
            Button button = Ui.Button("ExerciseCard", null, null, null);
            ExerciseCard card = button.gameObject.AddComponent<ExerciseCard>();
            card.nameText = Ui.Label("ExerciseName", card.transform);
            card.desriptionText = Ui.Label("ExerciseDescription", card.transform);
            card.statusText = Ui.Label("ExerciseState", card.transform);
            // The state icon gets an ImageRotation, so it can spin.
            card.stateIcon = Ui.Image("ExerciseStateIcon", card.transform, "state");
            card.stateIcon.gameObject.AddComponent<ImageRotation>();
            card.spriteC = Ui.Image("ExerciseSolved", card.transform, "solved").gameObject;
            // Exercise cards answer clicks through ExerciseCard.OnClick.
            button.onClick.AddPersistentListener(card.OnClick);
            return card;
        });
        return browser;
    }

    /// <summary>The QR scanner: its camera view, the decoder device and the join overlay as receiver.</summary>
    static QRScanner BuildQRScanner(Transform parent, MainMenu menu, JoinClassroomOverlay join)
    {
        // The scanner sits on its own object under the canvas, with its decode controller on that
        // same object.
        QRScanner scanner = Ui.Add<QRScanner>("QRScanner", parent);
        scanner.qrCodeController = scanner.gameObject.AddComponent<QRCodeDecodeController>();
        scanner.qr = Ui.Image("QRCameraView", scanner.transform, "camera").gameObject;
        // The join overlay's GameObject is the receiver and the menu is kept, linking the scanner
        // back to both.
        scanner.receiver = join.gameObject;
        scanner.mainMenu = menu;
        return scanner;
    }
}
