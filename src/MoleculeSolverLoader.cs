/*
 * Builds the molecule scene for the exercise whose id is stored in PlayerPrefs under
 * LEVEL_TO_LOAD_TAG. If that exercise has no data, it returns to MainMenu. Otherwise it registers
 * styles and candidate atoms, then creates the atoms, sinks and bonds of every body, then the
 * visible 3D objects. Each created piece is recorded in GameLogic's lists and id maps. The order
 * matters: candidates must exist before sinks look them up by label, and both ends of a bond must
 * already be in IdToIAtom. Start then sets up the step sequence UI, the description panel and the
 * first-open state, and runs an initial solution check.
 */
using Data;
using Facebook.Unity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MoleculeSolverLoader : MonoBehaviour
{
    public static string LEVEL_TO_LOAD_TAG = "levelToLoad";

    public Atom atomPrefab;
    public Sink sinkPrefab;
    public LinearBond singleBondPrefab;
    public LegacyElectron electronPrefab;
    public CloudMeshCollider object3DPrefab;

    public UIRoot uiRoot;

    public SequenceController sequenceController;

    private ILightProvider lightProvider;
    private GameLogic gameLogic;

    void Start()
    {
        if (gameLogic == null)
        {
            gameLogic = GetComponent<GameLogic>();
        }
        // When nothing has been stored yet, the "exerciseco2" exercise is loaded.
        string exeId = PlayerPrefs.GetString(LEVEL_TO_LOAD_TAG, "exerciseco2");

        gameLogic.Exercise = DH.I.ExerciseById(exeId);
        gameLogic.uiRoot.SetHeaderText(gameLogic.Exercise.Name);
        gameLogic.ExerciseData = gameLogic.Exercise.Data;

        // Without exercise data there are no bodies to build, so the scene goes back to the main
        // menu before any object is created.
        if (gameLogic.ExerciseData == null)
        {
            SceneManager.LoadScene("MainMenu");
            return;
        }

        // Merging here means the label lookups in createCandidateList can already see the
        // exercise's own elements.
        Elements.Instance.Merge(gameLogic.Exercise.Styles);

        lightProvider = new JsonLightProvider();

        // Later atom and bond creation reads radius and color from this label-keyed map.
        foreach (StyleElement elem in gameLogic.Exercise.Styles.elems)
        {
            gameLogic.Styles.Add(elem.label, elem);
        }

        List<WASBody> wasBodyList = gameLogic.ExerciseData.bodies;

        lightProvider.placeLights();

        // Runs before the bodies are loaded, because sinks that start with a candidate look it up
        // in gameLogic.Candiates by label.
        createCandidateList();
        foreach (WASBody wasBody in wasBodyList)
        {
            loadAtomsAndBonds(wasBody);
        }

        // Called after all bodies exist, so atoms and bonds are already in place when 3D objects
        // and electrons are added.
        createDescriptors();

        bool skipSequenceToEnd = false;
        uint targetState = 0;
        if (gameLogic.ExerciseData.stepTransformations.Count > 0)
        {

            // A stateIndex of -1 becomes 0, and any other value is used as is. For example, -1
            // plays to 0 and 3 plays to 3.
            targetState = (uint)(gameLogic.Exercise.Data.stateIndex == -1 ? gameLogic.Exercise.Data.stateIndex + 1 : gameLogic.Exercise.Data.stateIndex);
            // In sequence mode the next-exercise button is hidden, and the flag lets the end of
            // Start play to targetState.
            sequenceController.SetupSequence();
            skipSequenceToEnd = true;
            uiRoot.nextExerciseButton.gameObject.SetActive(false);
        }
        else
        {
            // anchoredPosition is a struct, so it is copied, changed to y = 10 and written back.
            // Changing the copy alone would not move the button.
            var pos = uiRoot.nextExerciseButton.gameObject.GetComponent<RectTransform>().anchoredPosition;
            pos.y = 10;
            uiRoot.nextExerciseButton.gameObject.GetComponent<RectTransform>().anchoredPosition = pos;
            sequenceController.gameObject.SetActive(false);
        }

        // do custom molecule formula 
        for (int i = 0; i < wasBodyList.Count; i++)
        {
            // Collects the ids of every atom in this body, filled or empty, so GameLogic can treat
            // the body as one structure.
            List<uint> atoms = new List<uint>();
            foreach (BodyAtom atom in wasBodyList[i].atoms)
            {
                atoms.Add(atom.id);
            }

            gameLogic.AddStruct(wasBodyList[i].id, atoms);
        }

        if (!string.IsNullOrEmpty(gameLogic.Exercise.Information))
        {
            // The exercise information goes into the panel as an Option, and an empty string is
            // stored as None rather than Some("").
            uiRoot.descriptionPanel.Description = Option<string>.Some(gameLogic.Exercise.Information);
            uiRoot.descriptionPanel.ShowDescription();
        }
        else
        {
            uiRoot.descriptionPanel.Description = Option<string>.None;
        }

        // Only for an exercise still in ES_NEW: the info is shown after a delay, HasRotated is
        // reset, and the state moves to ES_OPENED.
        if (gameLogic.Exercise.State == ExerciseState.ES_NEW)
        {
            if (!string.IsNullOrEmpty(gameLogic.Exercise.Information))
            {
                uiRoot.ShowInfoDelayed();
            }
            gameLogic.HasRotated = false;
            DH.I.SetExerciseState(gameLogic.Exercise, ExerciseState.ES_OPENED);
        }


        // Exercises that cannot be solved get no atom panel, so no candidates can be placed by the
        // user.
        if (!gameLogic.Exercise.Solvable)
        {
            uiRoot.atomPanelButton.gameObject.SetActive(false);
        }
        gameLogic.IMode = GameLogic.InteractionMode.AtomPlacement;

        // Checks the starting layout, which may already include candidates placed into sinks by
        // loadAtomsAndBonds.
        gameLogic.CheckSolution();

        // Automatic playback to targetState starts one second later, and only when the connection
        // is not in remoteMode.
        if (skipSequenceToEnd && Singleton<ConnectionStateHandler>.Instance.CurrentState != ConnectionStateHandler.ConnectionState.remoteMode)
        {
            StartCoroutine(GotoStateAfterDelay(targetState, 1.0f));
        }
    }

    /// <summary>
    /// Waits for the delay, then queues a play-to-state action with a completion callback that does
    /// nothing.
    /// </summary>
    IEnumerator GotoStateAfterDelay(uint state, float delay)
    {
        yield return new WaitForSeconds(delay);
        gameLogic.QueueSequenceAction(GameLogic.SequenceControlAction.BuildPlaySequenceToAction(state, (bool finished) => { }));
    }

#region INITIAL SETUP

    /// <summary>
    /// Does nothing when the exercise has no candidate list. A label missing from Elements gets a
    /// fallback descriptor of radius 1 and color (62, 64, 60)/255, about (0.24, 0.25, 0.24). Each
    /// candidate is then wrapped with its occurs count, stored in gameLogic.Candiates by label, and
    /// given a UI card.
    /// </summary>
    private void createCandidateList()
    {
        var candList = gameLogic.ExerciseData.cands;

        if (candList != null)
        {
            foreach (CandAtom candAtom in candList.catoms)
            {
                if (!Elements.Instance.ElementDescriptorMap.ContainsKey(candAtom.label))
                {
                    AtomDescriptor ad = new AtomDescriptor();
                    ad.radius = 1.0f;
                    ad.chem = candAtom.chem;
                    ad.label = candAtom.label;
                    ad.name = candAtom.label;
                    int r = 62;
                    int g = 64;
                    int b = 60;
                    ad.color = new Color(r / 255f, g / 255f, b / 255f);
                    Elements.Instance.AddElement(ad);
                }

                AtomCandidateDescriptor desc = new AtomCandidateDescriptor(Elements.Instance.ElementDescriptorMap[candAtom.label]);
                desc.numberOfAtomsLeft = candAtom.occurs;
                desc.candidate = candAtom;

                gameLogic.Candiates.Add(desc.label, desc);
                uiRoot.CreateCanditateCard(desc);
            }
        }
    }

    /// <summary>
    /// Filled atoms become fixed atoms. Other atoms become sinks, and one is filled with its preset
    /// candidate when it has one. Bonds are built afterwards from the ids already in IdToIAtom, so
    /// they can join atoms or sinks of this body or of bodies loaded earlier.
    /// </summary>
    private void loadAtomsAndBonds(Data.WASBody wasBody)
    {
        foreach (BodyAtom atom in wasBody.atoms)
        {
            AtomDescriptor descriptor = new AtomDescriptor(atom);

            if (atom.atype == BodyAtom.BodyAtomType.AT_FILLED)
            {
                CreateAtom(descriptor);
            }
            else
            {
                Sink s = CreateSink(descriptor);

                // if its an empty state with a candidate add that candidate
                if (atom.candidate != null)
                {
                    // Requires the label to have been registered by createCandidateList. Each
                    // preset placement takes one from that candidate's remaining count.
                    AtomCandidateDescriptor cDescriptor = gameLogic.Candiates[atom.candidate.label];
                    CreateAtom(cDescriptor, s);
                    cDescriptor.numberOfAtomsLeft--;
                }
            }
        }

        foreach (BodyBond bond in wasBody.bonds)
        {
            // Only the first two entries of connects are used as the bond's ends.
            IAtom c0 = gameLogic.IdToIAtom[bond.connects[0]];
            IAtom c1 = gameLogic.IdToIAtom[bond.connects[1]];

            float radius = 1.0f;
            Color color = Color.white;

            // A bond label with no style keeps radius 1 and white.
            if (gameLogic.Styles.ContainsKey(bond.label))
            {
                radius = (float)gameLogic.Styles[bond.label].radius;
                color = gameLogic.Styles[bond.label].color;
            }

            LinearBond newBond = Instantiate(singleBondPrefab);
            newBond.gameObject.name = "Bond_" + bond.id;
            newBond.Id = bond.id;
            newBond.transform.SetParent(transform);
            newBond.transform.localScale = Vector3.one;

            // Bond types other than double and triple are drawn with order 1.
            int order = 1; // single bond

            switch (bond.btype)
            {
                case BodyBond.BodyBondType.BD_DOUBLE:
                    order = 2;
                    break;
                case BodyBond.BodyBondType.BD_TRIPLE:
                    order = 3;
                    break;
            }

            newBond.SetBond(c0, c1, radius, order, color);

            gameLogic.IdToBond.Add(bond.id, newBond);
            gameLogic.Bonds.Add(newBond);

            // The bond is recorded on both ends, each keyed by the other end's descriptor, so the
            // link can be found from either atom.
            c0.ConnectedAtoms.Add(c1.Descriptor, newBond);
            c1.ConnectedAtoms.Add(c0.Descriptor, newBond);
        }
    }

    /// <summary>
    /// Every 3D object is registered by id. Only visible ones of the cube or electron type get an
    /// instance, and other types are recorded without any scene object.
    /// </summary>
    private void createDescriptors()
    {
        foreach (Object3D orbital in gameLogic.ExerciseData.objects3d)
        {
            var desc = new Object3DDescriptor(orbital);
            gameLogic.Object3Ddescriptors.Add(desc.id, desc);
        }

        foreach (var desc in gameLogic.Object3Ddescriptors.Values)
        {
            if (desc.visible)
            {
                if (desc.type == Data.Object3D.ObjectType.OBJ3D_CUBE)
                {
                    CreateObject3D(desc);
                }
                if (desc.type == Data.Object3D.ObjectType.OBJ3D_ELECTRON)
                {
                    CreateElectron(desc);
                }
            }
        }
    }

    /// <summary>
    /// Creates a fixed atom at its descriptor's position with IsDraggable false. It is added to
    /// Atoms, IdToIAtom and AtomDescriptorToAtom, which the bond loop relies on.
    /// </summary>
    public void CreateAtom(AtomDescriptor descriptor)
    {
        Atom atom = Instantiate(atomPrefab);
        atom.gameObject.name = "Atom_" + descriptor.id;
        atom.transform.SetParent(transform);

        float value = 1.0f;
        if (gameLogic.Styles.ContainsKey(descriptor.label))
        {
            value = (float)gameLogic.Styles[descriptor.label].radius;
        }
        atom.transform.localScale = Vector3.one;

        atom.Radius = value;
        atom.transform.localPosition = descriptor.position;
        atom.Descriptor = descriptor;
        atom.IsDraggable = false;

        gameLogic.Atoms.Add(atom);
        gameLogic.IdToIAtom.Add(atom.Descriptor.id, atom);
        gameLogic.AtomDescriptorToAtom.Add(descriptor, atom);
    }

    /// <summary>
    /// Creates a draggable candidate atom sitting in the given sink. Unlike the other overload, it
    /// adds nothing to gameLogic's collections itself: it gives the atom to the sink through
    /// Dropped and then calls Check.
    /// </summary>
    public void CreateAtom(AtomCandidateDescriptor descriptor, Sink sink)
    {
        Atom atom = Instantiate(atomPrefab);
        atom.gameObject.name = "Atom_" + descriptor.id;
        atom.transform.SetParent(transform);

        float value = 1.0f;
        if (gameLogic.Styles.ContainsKey(descriptor.label))
        {
            value = (float)gameLogic.Styles[descriptor.label].radius;
        }
        atom.Radius = value;
        atom.transform.localScale = Vector3.one;

        atom.transform.localPosition = sink.transform.position;
        atom.Descriptor = descriptor;
        atom.Candidate = descriptor.candidate;
        atom.isDraggable = true;
        atom.Sink = sink;

        sink.Dropped(atom);

        atom.Check();
    }

    /// <summary>
    /// Sinks are drawn at 0.7 scale in gameLogic.SinkColor. They are entered in IdToIAtom like
    /// atoms, so bonds can end on an empty sink.
    /// </summary>
    public Sink CreateSink(AtomDescriptor descriptor)
    {
        Sink sink = Instantiate(sinkPrefab);
        sink.gameObject.name = "Sink_" + descriptor.id;
        sink.transform.SetParent(transform);
        sink.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
        sink.transform.localPosition = descriptor.position;
        sink.Descriptor = descriptor;
        sink.SinkColor = gameLogic.SinkColor;

        gameLogic.Sinks.Add(sink);
        gameLogic.IdToIAtom.Add(sink.Descriptor.id, sink);

        return sink;
    }

    /// <summary>
    /// The mesh comes entirely from the descriptor, and no position is set on the instance here.
    /// </summary>
    public void CreateObject3D(Object3DDescriptor object3D)
    {
        CloudMeshCollider cloudSimple = Instantiate(object3DPrefab);
        cloudSimple.transform.SetParent(transform);
        cloudSimple.transform.localScale = Vector3.one;
        cloudSimple.SetMesh(object3D);
    }

    /// <summary>
    /// Places the electron at the descriptor's position before handing the descriptor over.
    /// </summary>
    public void CreateElectron(Object3DDescriptor electronDescriptor)
    {
        LegacyElectron electron = Instantiate(electronPrefab);
        electron.transform.SetParent(transform);
        electron.transform.localScale = Vector3.one;
        electron.transform.localPosition = electronDescriptor.position;
        electron.SetDescriptor(electronDescriptor);
    }
#endregion
    // Update is called once per frame
    void Update()
    {
    }


}
