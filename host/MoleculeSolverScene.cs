/*
 * Builds the molecule solver scene in code: a camera that follows the GameLogic object, GameLogic
 * with its input, struct and loader components, the 3D prefabs for atoms, bonds, electrons, sinks
 * and clouds, hidden finish particles, and the solver UI. Build makes the 3D side first and the UI
 * last, because BuildUi links the UI root back into GameLogic, TouchInput and the loader it is
 * handed. The atom and bond prefabs go to both GameLogic and MoleculeSolverLoader, so both work
 * with the same instances. The connection state button and the experience display come from
 * MainMenuScene's builders, so both scenes build them the same way.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Builds scene "MoleculeSolver" as its scene file holds it: the camera, the GameLogic object with its
/// prefabs, the finish particles and the UI with its panels, timeline and buttons.
/// </summary>
public static class MoleculeSolverScene
{
    /// <summary>
    /// Registered by GameSession as the builder of scene "MoleculeSolver"; each call creates a new
    /// set of objects.
    /// </summary>
    public static void Build()
    {
        new GameObject("EventSystem").AddComponent<EventSystem>();

        GameObject cameraObject = new GameObject("Main Camera");
        // The tag marks this camera as the scene's main camera for Camera.main.
        cameraObject.tag = "MainCamera";
        Camera camera = cameraObject.AddComponent<Camera>();
        MoleculeCamera moleculeCamera = cameraObject.AddComponent<MoleculeCamera>();
        cameraObject.AddComponent<CameraPropertieSetter>();
        cameraObject.AddComponent<PostProcessing>();

        GameObject logic = new GameObject("GameLogic");
        // The camera follows the GameLogic object, so its target is set as soon as that object
        // exists.
        moleculeCamera.target = logic.transform;
        GameLogic gameLogic = logic.AddComponent<GameLogic>();
        TouchInput touch = logic.AddComponent<TouchInput>();
        MouseInput mouse = logic.AddComponent<MouseInput>();
        StructHandler structs = logic.AddComponent<StructHandler>();
        logic.AddComponent<TransformationUtil>();
        MoleculeSolverLoader loader = logic.AddComponent<MoleculeSolverLoader>();
        // GameLogic and both input components share the one MoleculeCamera.
        gameLogic.solutionCamera = moleculeCamera;
        touch.myCamera = moleculeCamera;
        // Touch and mouse zoom speeds are set separately, at 0.05 and 5; a second tap within 0.4
        // seconds counts as a double click for touch input.
        touch.zoomSpeed = 0.05f;
        touch.doubleClickTime = 0.4f;
        mouse.myCamera = moleculeCamera;
        mouse.zoomSpeed = 5;

        Atom atom = Ui.Prefab(BuildAtom);
        LinearBond bond = Ui.Prefab(BuildBond);
        // Chained assignment hands GameLogic and the loader the very same atom and bond prefab
        // objects.
        gameLogic.atomPrefab = loader.atomPrefab = atom;
        gameLogic.singleBondPrefab = loader.singleBondPrefab = bond;
        // The electron bond prefab goes only to GameLogic; sinks, legacy electrons and clouds only
        // to the loader.
        gameLogic.electronBondPrefab = Ui.Prefab(BuildElectronBond);
        loader.sinkPrefab = Ui.Prefab(BuildSink);
        loader.electronPrefab = Ui.Prefab(BuildLegacyElectron);
        loader.object3DPrefab = Ui.Prefab(BuildCloud);
        // The struct container prefab is just an empty object's transform.
        structs.StructContainer = Ui.Prefab(() => new GameObject("Struct").transform);

        GameObject particles = new GameObject("FinishParticles");
        particles.AddComponent<ParticleSystem>();
        particles.AddComponent<Levelfinish_Particle_Scale>();
        particles.AddComponent<ParticleFader>();
        // The finish particles start hidden; GameLogic keeps the object in gmparticel.
        particles.SetActive(false);
        gameLogic.gmparticel = particles;

        // The UI is built last because it needs GameLogic, TouchInput and the loader already in
        // place.
        BuildUi(gameLogic, touch, loader);
    }

    static MeshRenderer Body(GameObject go, string material)
    {
        // Each call makes a new Material with the Standard shader, named after what it colors, so
        // no two bodies share a material object.
        MeshRenderer renderer = go.AddComponent<MeshRenderer>();
        renderer.sharedMaterial = new Material(Shader.Find("Standard")) { name = material };
        return renderer;
    }

    static TextMesh Text3D(string name, Transform parent)
    {
        GameObject go = new GameObject(name);
        // Passing false keeps the child's local position, rotation and scale, so the text sits at
        // its parent's origin.
        go.transform.SetParent(parent, false);
        Body(go, "text");
        return go.AddComponent<TextMesh>();
    }

    static Atom BuildAtom()
    {
        GameObject go = new GameObject("Atom");
        Body(go, "atom");
        // The atom's collider has radius 0.5, the bond 0.3, the sink 1 and the legacy electron
        // 0.2.
        go.AddComponent<SphereCollider>().radius = 0.5f;
        go.AddComponent<ParticleSystem>();
        Atom atom = go.AddComponent<Atom>();
        atom.label = Text3D("Label", go.transform);
        // The name label gets an AtomTextScaler; the charge label does not.
        atom.label.gameObject.AddComponent<AtomTextScaler>();
        atom.chargeLabel = Text3D("Charge", go.transform);
        // Atoms grow at speed 8, twice the electron's 4, and both fade out over half a second.
        atom.scaleSpeed = 8;
        atom.fadeOutTime = 0.5f;
        // The label shows white when the atom is correct and red when it is not.
        atom.correctLabelColor = Color.white;
        atom.incorrectLabelColor = Color.red;
        return atom;
    }

    static Sink BuildSink()
    {
        GameObject go = new GameObject("Sink");
        Body(go, "slot");
        go.AddComponent<SphereCollider>().radius = 1;
        go.AddComponent<ParticleSystem>();
        return go.AddComponent<Sink>();
    }

    static LinearBond BuildBond()
    {
        GameObject go = new GameObject("Bond");
        CapsuleCollider capsule = go.AddComponent<CapsuleCollider>();
        capsule.radius = 0.3f;
        LinearBond bond = go.AddComponent<LinearBond>();
        // The connector is a separate object, not parented under the bond, and is kept as the
        // bond's connectorPrefab.
        GameObject connector = new GameObject("Connector");
        Connector line = connector.AddComponent<Connector>();
        // Both halves are parented under the connector and listed in connectorParts in the order
        // Half1, Half2.
        foreach (string half in new[] { "Half1", "Half2" })
        {
            GameObject part = new GameObject(half);
            part.transform.SetParent(connector.transform, false);
            Body(part, "bond");
            line.connectorParts.Add(part);
        }
        bond.connectorPrefab = line;
        return bond;
    }

    static ElectronBond BuildElectronBond()
    {
        GameObject go = new GameObject("ElectronBond");
        ElectronBond view = go.AddComponent<ElectronBond>();
        // Slot captures go, so every slot is parented under this bond view at the given local x
        // and z.
        ElectronSink Slot(string name, float x, float z)
        {
            GameObject slot = new GameObject(name);
            slot.transform.SetParent(go.transform, false);
            slot.transform.localPosition = new Vector3(x, 0, z);
            Body(slot, "electron slot");
            slot.AddComponent<SphereCollider>().radius = 0.3f;
            return slot.AddComponent<ElectronSink>();
        }
        // Six slots in two rows of three: A1 at z = -0.9 and A2 at z = 0.9, each row at x = -0.6,
        // 0 and 0.6, so the rows are 1.8 apart and neighbours 0.6 apart.
        view.A1E1 = Slot("A1E1", -0.6f, -0.9f);
        view.A1E2 = Slot("A1E2", 0, -0.9f);
        view.A1E3 = Slot("A1E3", 0.6f, -0.9f);
        view.A2E1 = Slot("A2E1", -0.6f, 0.9f);
        view.A2E2 = Slot("A2E2", 0, 0.9f);
        view.A2E3 = Slot("A2E3", 0.6f, 0.9f);

        // The create-bond button keeps the default local position, which puts it at the view's
        // origin between the two rows.
        GameObject create = new GameObject("CreateBondButton");
        create.transform.SetParent(go.transform, false);
        Body(create, "create bond");
        create.AddComponent<SphereCollider>().radius = 0.3f;
        create.AddComponent<ElectronBondCreateBtn>().ec = view;

        // The electron is not parented under the bond view; it is kept only as the view's
        // electronPrefab.
        GameObject electron = new GameObject("Electron");
        Body(electron, "electron");
        electron.AddComponent<SphereCollider>().radius = 0.5f;
        Electron e = electron.AddComponent<Electron>();
        e.label = Text3D("ElectronLabel", electron.transform);
        // The electron's label is fixed to "e", while the legacy electron's label is left unset.
        e.label.text = "e";
        e.scaleSpeed = 4;
        e.fadeOutTime = 0.5f;
        view.electronPrefab = e;
        return view;
    }

    static LegacyElectron BuildLegacyElectron()
    {
        GameObject go = new GameObject("LegacyElectron");
        Body(go, "electron");
        go.AddComponent<SphereCollider>().radius = 0.2f;
        LegacyElectron electron = go.AddComponent<LegacyElectron>();
        electron.label = Text3D("ElectronLabel", go.transform);
        return electron;
    }

    static CloudMeshCollider BuildCloud()
    {
        GameObject go = new GameObject("Cloud");
        CloudMeshCollider cloud = go.AddComponent<CloudMeshCollider>();
        // The cloud mesh is a child object with its own body and MeshCollider.
        cloud.childMesh = new GameObject("CloudMesh");
        cloud.childMesh.transform.SetParent(go.transform, false);
        Body(cloud.childMesh, "cloud");
        cloud.childMesh.AddComponent<MeshCollider>();
        return cloud;
    }

    static void BuildUi(GameLogic gameLogic, TouchInput touch, MoleculeSolverLoader loader)
    {
        Canvas canvas = Ui.Canvas("SolverCanvas");
        // UIRoot and GameLogic point at each other, and touch input and the loader get the same
        // UIRoot.
        UIRoot ui = canvas.gameObject.AddComponent<UIRoot>();
        ui.gameLogic = gameLogic;
        gameLogic.uiRoot = ui;
        touch.uiRoot = ui;
        loader.uiRoot = ui;

        GameObject top = Ui.Node("TopBar", canvas.transform);
        ui.topBar = top.AddComponent<TopBar>();
        ui.topBar.header = Ui.Label("HeaderText", top.transform);
        ui.BackButton = Ui.Button("BackButton", top.transform, "Back", ui.BackButtonPressed);
        ui.SettingsButton = Ui.Button("SettingsButton", top.transform, "Settings", ui.ToggleSettingPanel);
        Ui.Button("InfoButton", top.transform, "Info", ui.ShowInfo);
        // Borrowed from MainMenuScene, so the solver's top bar has the same connection icon and
        // experience display as the menu; GameLogic keeps the display.
        ui.ConnectionStateButton = MainMenuScene.BuildConnectionState(top.transform);
        gameLogic.exhd = MainMenuScene.BuildExperience(top.transform);

        // The content area is the screen's width and 55 less than its height: a 1920 by 1080
        // screen gives 1920 by 1025.
        ui.contentContainer = (RectTransform)Ui.Node("Content", canvas.transform, Screen.width, Screen.height - 55).transform;
        Transform content = ui.contentContainer;

        // AtomPanelButton holds the Button and atomPanelButton, differing only in case, holds the
        // Fader on the same object.
        ui.AtomPanelButton = Ui.Button("AtomPanelButton", content, "Atoms", ui.ToggleAtomPanel);
        ui.AtomPanelButton.gameObject.AddComponent<PanelButtonColorSetter>();
        ui.atomPanelButton = ui.AtomPanelButton.gameObject.AddComponent<Fader>();
        ui.atomPanelButton.fadeSpeed = 0.3f;

        GameObject atomPanel = Ui.Node("AtomPanel", content, 260, 700);
        ui.atomPanel = atomPanel.AddComponent<AtomPanel>();
        ui.atomPanel.content = (RectTransform)Ui.Node("AtomCards", atomPanel.transform).transform;
        // The ScrollRect scrolls the AtomCards node, the same transform the AtomPanel holds as
        // content.
        ScrollRect cardScroll = atomPanel.AddComponent<ScrollRect>();
        cardScroll.content = ui.atomPanel.content;
        atomPanel.AddComponent<EventTrigger>();
        ui.atomToggle = atomPanel.AddComponent<ToggleablePanel>();
        // The atom panel is toggled from the left side, the settings and description panels from
        // the right.
        ui.atomToggle.side = FadeDirection.Left;
        Button pin = Ui.Button("PinButton", atomPanel.transform, null, null);
        PinButton pinButton = pin.gameObject.AddComponent<PinButton>();
        pinButton.openSprite = Ui.Sprite("open");
        pinButton.pinnedSprite = Ui.Sprite("pinned");
        // The pin button works on the atom panel's ToggleablePanel, showing the open or pinned
        // sprite.
        pinButton.panel = ui.atomToggle;
        pin.onClick.AddPersistentListener(pinButton.OnClick);
        ui.atomCardPrefab = Ui.Prefab(() =>
        {
            GameObject card = Ui.Node("AtomCard", null, 200, 80);
            card.AddComponent<Image>();
            AtomCard atomCard = card.AddComponent<AtomCard>();
            atomCard.atomName = Ui.Label("AtomName", card.transform);
            atomCard.numberOfAtomsLeft = Ui.Label("AtomsLeft", card.transform);
            return atomCard;
        });
        // The atom, settings and description panels all start hidden.
        atomPanel.SetActive(false);

        GameObject settingsPanel = Ui.Node("SettingsPanel", content, 300, 700);
        SettingsPanel settings = settingsPanel.AddComponent<SettingsPanel>();
        // settingsPanel and settingsToggle hold the same ToggleablePanel.
        ui.settingsPanel = ui.settingsToggle = settingsPanel.AddComponent<ToggleablePanel>();
        ui.settingsPanel.side = FadeDirection.Right;
        // Reset is bound straight to GameLogic.Clear.
        Ui.Button("ResetButton", settingsPanel.transform, "Reset", gameLogic.Clear);
        settings.funFactCrad = Ui.Button("FunFactsButton", settingsPanel.transform, "Fun facts", ui.ShowFunFacts).gameObject;
        // Small exercise cards are laid out in a vertical layout group on the OtherExercises node.
        settings.layoutGroup = Ui.Node("OtherExercises", settingsPanel.transform).AddComponent<VerticalLayoutGroup>();
        settings.exerciseCardPrefab = Ui.Prefab(() =>
        {
            Button button = Ui.Button("SmallExerciseCard", null, null, null);
            SmallExerciseCard card = button.gameObject.AddComponent<SmallExerciseCard>();
            card.label = Ui.Label("SmallExerciseName", button.transform);
            button.onClick.AddPersistentListener(card.OnClick);
            return card;
        });
        settingsPanel.SetActive(false);

        GameObject descriptionPanel = Ui.Node("DescriptionPanel", content, 800, 600);
        // The description panel carries both a PanelAnimator and a ToggleablePanel on the same
        // object.
        ui.descriptionAnimator = descriptionPanel.AddComponent<PanelAnimator>();
        ui.descriptionToggle = descriptionPanel.AddComponent<ToggleablePanel>();
        ui.descriptionToggle.side = FadeDirection.Right;
        DescriptionPanel description = ui.descriptionPanel = descriptionPanel.AddComponent<DescriptionPanel>();
        description.descriptionContainer = Ui.Node("DescriptionContent", descriptionPanel.transform, 800, 550);
        description.descriptionHeaderPrefab = Ui.Prefab(() => Ui.Label("DescriptionHeader", null));
        description.descriptionTextPrefab = Ui.Prefab(() => Ui.Label("DescriptionText", null));
        // Images and links in the description get a LayoutElement, so a layout group can size
        // them.
        description.descriptionImagePefab = Ui.Prefab(() =>
        {
            Image image = Ui.Image("DescriptionImage", null);
            image.gameObject.AddComponent<LayoutElement>();
            return image;
        });
        description.descriptionLinkPrefab = Ui.Prefab(() =>
        {
            Button button = Ui.Button("DescriptionLink", null, null, null);
            LinkButton link = button.gameObject.AddComponent<LinkButton>();
            link.text = Ui.Label("DescriptionLinkText", button.transform);
            button.gameObject.AddComponent<LayoutElement>();
            button.onClick.AddPersistentListener(link.OpenLink);
            return link;
        });
        // Close calls ActivateDescriptionPanel with false.
        Ui.Button<bool>("CloseDescriptionButton", descriptionPanel.transform, "Close", ui.ActivateDescriptionPanel, false);
        descriptionPanel.SetActive(false);

        // The UI root and the loader share the one SequenceController.
        ui.sequenceController = loader.sequenceController = BuildSequence(content, gameLogic);
        ui.nextExerciseButton = Ui.Button("NextExerciseButton", content, "Next exercise", gameLogic.GotoNextExercise);
        // The next-exercise button starts hidden.
        ui.nextExerciseButton.gameObject.SetActive(false);
    }

    /// <summary>The timeline: an item per state, previous and next buttons that can be held, and the indicator.</summary>
    static SequenceController BuildSequence(Transform parent, GameLogic gameLogic)
    {
        SequenceController sequence = Ui.Add<SequenceController>("Sequence", parent);
        sequence.gameLogic = gameLogic;
        // Previous and next have no click handler; they act on pointer down and pointer up, so a
        // held press spans the time between, as GameSession's "click NextStepButton 1.5" does by
        // sending down, waiting 1.5 seconds, then up.
        sequence.PrevButton = Ui.Button("PreviousStepButton", sequence.transform, "Previous", null);
        Ui.Trigger(sequence.PrevButton.gameObject, EventTriggerType.PointerDown, sequence.OnDownPrevState);
        Ui.Trigger(sequence.PrevButton.gameObject, EventTriggerType.PointerUp, sequence.OnUpPrevState);
        sequence.NextButton = Ui.Button("NextStepButton", sequence.transform, "Next", null);
        Ui.Trigger(sequence.NextButton.gameObject, EventTriggerType.PointerDown, sequence.OnDownNextState);
        Ui.Trigger(sequence.NextButton.gameObject, EventTriggerType.PointerUp, sequence.OnUpNextState);
        // Step items go into a 600 by 40 container, and the indicator moves with a
        // PositionAnimator at speed 0.3.
        sequence.ItemContainer = (RectTransform)Ui.Node("SequenceItems", sequence.transform, 600, 40).transform;
        sequence.Indicator = Ui.Image("SequenceIndicator", sequence.transform).gameObject.AddComponent<PositionAnimator>();
        sequence.Indicator.animSpeed = 0.3f;
        sequence.ItemElement = Ui.Prefab(() =>
        {
            Image image = Ui.Image("SequenceItem", null);
            image.gameObject.AddComponent<EventTrigger>();
            // Each step item has a number label and four hidden symbols for translation, rotation,
            // bond change and adjust.
            SequenceItem item = image.gameObject.AddComponent<SequenceItem>();
            item.number = Ui.Label("StepNumber", item.transform);
            item.TranslationSymbol = Symbol("TranslationSymbol", item.transform);
            item.RotationSymbol = Symbol("RotationSymbol", item.transform);
            item.ChangeSymbol = Symbol("BondChangeSymbol", item.transform);
            item.AdjustSymbol = Symbol("AdjustSymbol", item.transform);
            return item;
        });
        return sequence;
    }

    static Image Symbol(string name, Transform parent)
    {
        // The third argument comes from the name without "Symbol", lowercased: "BondChangeSymbol"
        // gives "bondchange", "TranslationSymbol" gives "translation".
        Image symbol = Ui.Image(name, parent, name.Replace("Symbol", "").ToLowerInvariant());
        symbol.gameObject.SetActive(false);
        return symbol;
    }
}
