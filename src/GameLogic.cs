/*
 * Runs an interactive molecule exercise: the player drags atoms into sinks, the sinks are checked
 * for a solution, and the exercise then steps forward and back through a list of reaction steps
 * that are animated through TransformationUtil and StructHandler. ExerciseData.stateIndex is the
 * shared cursor into that list, and sequenceStepIsApplied stays set while a step animates, so
 * stepping is refused or delayed until it clears. Sequence commands pass through a single pending
 * slot that is drained either in Update or in the completion callback of the running command. In
 * bond-change steps the player opens linear bonds into electron bonds, which pushes structures
 * apart through recorded deformations; closing the last one checks the step. Connection-state and
 * status-update events switch the exercise into and out of remote control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GameLogic : MonoBehaviour
{
    public static string LEVEL_TO_LOAD_TAG = "levelToLoad";

    public Atom atomPrefab;
    public ElectronBond electronBondPrefab;
    public LinearBond singleBondPrefab;

    public UIRoot uiRoot;
    /// <summary>
    /// Distance threshold for opening a bond. If the two atoms are farther apart than this, nothing
    /// moves. Otherwise each side is pushed out by half of it, so a bond of length 2 becomes 2 +
    /// 2.9 = 4.9.
    /// </summary>
    public float electronBondDistance = 2.9f;

    public MoleculeCamera solutionCamera;
    private List<Sink> sinks = new List<Sink>();
    private List<Atom> atoms = new List<Atom>();
    private List<LinearBond> bonds = new List<LinearBond>();
    /// <summary>
    /// Atom and bond lookups by id. Step data, bond-change data and struct atom lists read from
    /// these with the indexer, so every id they name must already be present or a
    /// KeyNotFoundException is thrown.
    /// </summary>
    private Dictionary<uint, IAtom> idToIAtom = new Dictionary<uint, IAtom>();
    private Dictionary<uint, LinearBond> idToBond = new Dictionary<uint, LinearBond>();

    /// <summary>
    /// Electron bonds that are currently open, keyed by the id of their linear bond. When
    /// PlaceLinearBond leaves this empty, the bond-change step is checked.
    /// </summary>
    private Dictionary<uint, ElectronBond> activeElectronBonds = new Dictionary<uint, ElectronBond>();
    /// <summary>
    /// Set when any electron bond is opened. PrevState and StateChanged read it and clear it to
    /// decide whether open electron bonds must be closed and the deformations undone before a step
    /// is reverted.
    /// </summary>
    private bool electronBondsExisted = false;

    /// <summary>
    /// One queue shared with every ElectronBond through SetBond, so electrons are pooled across all
    /// open electron bonds.
    /// </summary>
    private Queue<Electron> freeElectrons = new Queue<Electron>();

    public GameObject gmparticel;
    public float particeltimer;
    /// <summary>
    /// Each mode sets the colliders as a group. None turns everything off. AtomPlacement enables
    /// sinks and atoms but not bonds. BondPlacement disables sinks and atoms and enables only the
    /// bonds named by the next step's forward changes. Setting the current value again returns at
    /// once, so nothing is refreshed or created a second time.
    /// </summary>
    public InteractionMode IMode
    {
        get { return iMode; }
        set
        {
            if (iMode == value)
            {
                return;
            }
            iMode = value;
            switch (iMode)
            {
                case InteractionMode.None:
                    {
                        for (int i = 0; i < sinks.Count; i++)
                        {
                            sinks[i].gameObject.GetComponent<SphereCollider>().enabled = false;
                        }
                        for (int i = 0; i < atoms.Count; i++)
                        {
                            atoms[i].gameObject.GetComponent<SphereCollider>().enabled = false;
                        }
                        for (int i = 0; i < bonds.Count; i++)
                        {
                            bonds[i].gameObject.GetComponent<CapsuleCollider>().enabled = false;
                            bonds[i].Interactive = false;
                        }
                    }
                    break;
                case InteractionMode.AtomPlacement:
                    {
                        for (int i = 0; i < sinks.Count; i++)
                        {
                            sinks[i].gameObject.GetComponent<SphereCollider>().enabled = true;
                        }
                        for (int i = 0; i < atoms.Count; i++)
                        {
                            atoms[i].gameObject.GetComponent<SphereCollider>().enabled = true;
                        }
                        for (int i = 0; i < bonds.Count; i++)
                        {
                            bonds[i].gameObject.GetComponent<CapsuleCollider>().enabled = false;
                            bonds[i].Interactive = false;
                        }
                    }
                    break;
                case InteractionMode.BondPlacement:
                    {
                        for (int i = 0; i < sinks.Count; i++)
                        {
                            sinks[i].gameObject.GetComponent<SphereCollider>().enabled = false;
                        }
                        for (int i = 0; i < atoms.Count; i++)
                        {
                            atoms[i].gameObject.GetComponent<SphereCollider>().enabled = false;
                        }

                        // If the next step is not a bond change, this yields None and the bond
                        // colliders keep whatever state the previous mode left them in.
                        GetBondChangeDataFromNextStep().ExecSome((changes) =>
                         {
                             for (int i = 0; i < bonds.Count; i++)
                             {
                                 LinearBond bond = bonds[i];
                                 // Removing matched ids from changes leaves only the bonds that
                                 // still need creating in the loop below. ForwardChanges builds a
                                 // new dictionary on every call, so the step data keeps them.
                                 if (changes.ContainsKey(bond.Id))
                                 {
                                     bond.gameObject.GetComponent<CapsuleCollider>().enabled = true;
                                     bond.Interactive = true;
                                     changes.Remove(bond.Id);
                                 }
                             }
                             foreach (var changedBond in changes)
                             {
                                 LinearBond singleBond = Instantiate(singleBondPrefab);
                                 singleBond.gameObject.name = "Bond_" + changedBond.Key;
                                 singleBond.Id = changedBond.Key;
                                 singleBond.transform.SetParent(transform);
                                 singleBond.transform.localScale = Vector3.one;
                                 // The width comes from the "SingleBond" style entry, so Styles
                                 // must contain that key before a bond is created here.
                                 float bondScaleY = (float)Styles["SingleBond"].radius;
                                 singleBond.SetBond(IdToIAtom[changedBond.Value.Atom1Id], IdToIAtom[changedBond.Value.Atom2Id], bondScaleY, 0, Color.white);
                                 singleBond.gameObject.GetComponent<CapsuleCollider>().enabled = true;
                                 singleBond.Interactive = true;
                                 bonds.Add(singleBond);
                                 IdToBond.Add(changedBond.Key, singleBond);
                             }
                         });
                    }
                    break;
            }
        }
    }

    public enum InteractionMode
    {
        None,
        AtomPlacement,
        BondPlacement
    }

    public enum SequenceControlActionType
    {
        StopSequence,
        PrevState,
        NextState,
        PlaySequenceTo
    }

    /// <summary>
    /// Starts at None, the first enum member, so an initial assignment of None is a no-op and turns
    /// off no colliders.
    /// </summary>
    InteractionMode iMode;

    private bool SequenceInteractionAllowed
    {
        get { return sequenceInteractionAllowed; }
        set
        {
            sequenceInteractionAllowed = value;
            uiRoot.sequenceController.GreyoutPrevButton(!value);
            uiRoot.sequenceController.GreyoutNextButton(!value);
            uiRoot.sequenceController.GreyoutIndicator(!value);
        }
    }

    private bool playingSequence = false;

    private bool sequenceInteractionAllowed = true;
    /// <summary>
    /// Atom candidates keyed by string; the property setter can replace the whole dictionary.
    /// </summary>
    private Dictionary<string, AtomCandidateDescriptor> candiates = new Dictionary<string, AtomCandidateDescriptor>();
    private Dictionary<uint, Object3DDescriptor> object3Ddescriptors = new Dictionary<uint, Object3DDescriptor>();
    private Dictionary<AtomDescriptor, Atom> atomDescriptorToAtom = new Dictionary<AtomDescriptor, Atom>();

    /// <summary>
    /// For each struct id, a stack of (bond id, deformation) entries, one pushed for each electron
    /// bond opened inside that struct. Bonds whose atoms share no struct go under FREE_DEFORM_ID.
    /// Stack order lets a contraction undo the newer deformations before its own and then reapply
    /// them.
    /// </summary>
    private Dictionary<uint, Stack<Tuple<uint, Deformation>>> structDeformationStacks = new Dictionary<uint, Stack<Tuple<uint, Deformation>>>();

    /// <summary>
    /// Records enough to undo one bond opening. plane holds the two bond atoms and the unit normal
    /// pointing toward atom1. expanded tells whether anything was actually pushed apart; reverting
    /// an entry that was not expanded does nothing.
    /// </summary>
    private struct Deformation
    {
        public Tuple<IAtom, IAtom, Vector3> plane;
        public bool expanded;

        public Deformation(Tuple<IAtom, IAtom, Vector3> plane, bool expanded)
        {
            this.plane = plane;
            this.expanded = expanded;
        }
    }

    /// <summary>
    /// Sentinel struct key for deformations that belong to no struct. It relies on no real struct
    /// using uint.MaxValue as its id.
    /// </summary>
    private const uint FREE_DEFORM_ID = uint.MaxValue;

    /// <summary>
    /// finished mirrors the last sink check. reactionFinished becomes true once stateIndex reaches
    /// the end of the steps, and CheckSolution only records a solved state for an exercise with
    /// steps after that point.
    /// </summary>
    private bool finished = false;
    private bool reactionFinished = false;

    public bool IsFinished { get { return finished; } }

    private Data.Exercise exercise;

    private TouchInput touchInput;

    private float startTime;

    /// <summary>
    /// Immutable sequence command holding a type, a target index for PlaySequenceTo and a
    /// completion callback. The constructors are private, so the static builders are the only way
    /// to make one. A stop action gets a callback that does nothing.
    /// </summary>
    public class SequenceControlAction
    {
        SequenceControlActionType type;
        uint indexToPlayTo;

        System.Action<bool> finishedCallback;

        private SequenceControlAction(SequenceControlActionType type)
        {
            this.type = type;
            indexToPlayTo = 0;
            finishedCallback = delegate (bool finished) { };
        }

        private SequenceControlAction(SequenceControlActionType type, System.Action<bool> finishedCallback)
        {
            this.type = type;
            indexToPlayTo = 0;
            this.finishedCallback = finishedCallback;
        }

        private SequenceControlAction(SequenceControlActionType type, uint indexToPlayTo, System.Action<bool> finishedCallback)
        {
            this.type = type;
            this.indexToPlayTo = indexToPlayTo;
            this.finishedCallback = finishedCallback;
        }

        public SequenceControlActionType Type { get { return type; } }

        public void Finished(bool finished)
        {
            finishedCallback(finished);
        }

        public uint IndexToPlayTo { get { return indexToPlayTo; } }

        public static SequenceControlAction BuildStopSequenceAction()
        {
            return new SequenceControlAction(SequenceControlActionType.StopSequence);
        }

        public static SequenceControlAction BuildPrevStateAction(System.Action<bool> finishedCallback)
        {
            return new SequenceControlAction(SequenceControlActionType.PrevState, finishedCallback);
        }

        public static SequenceControlAction BuildNextStateAction(System.Action<bool> finishedCallback)
        {
            return new SequenceControlAction(SequenceControlActionType.NextState, finishedCallback);
        }

        public static SequenceControlAction BuildPlaySequenceToAction(uint indexToPlayTo, System.Action<bool> finishedCallback)
        {
            return new SequenceControlAction(SequenceControlActionType.PlaySequenceTo, indexToPlayTo, finishedCallback);
        }
    }

    /// <summary>
    /// A working copy of the layout. It holds each struct's world position plus each atom's local
    /// position inside its struct. Deformation code edits this copy without moving any object, and
    /// UpdateAtomAndStructPositions then animates the real atoms to the world positions computed
    /// from it.
    /// </summary>
    private class StructAndAtomState
    {
        private Dictionary<uint, Tuple<Vector3, Transform, Dictionary<IAtom, Vector3>>> structWAtomPostions;
        private Dictionary<IAtom, uint> atomToStruct;

        public StructAndAtomState(GameLogic gl, StructHandler sh)
        {
            atomToStruct = new Dictionary<IAtom, uint>();
            // Only atoms listed in some struct are recorded. Asking for an atom outside every
            // struct throws, and an atom listed in two structs throws on the second Add to
            // atomToStruct.
            structWAtomPostions = UnityUtils.MapDictionary<uint, Vector3, Tuple<Vector3, Transform, Dictionary<IAtom, Vector3>>>(gl.GetStructPositions(), (uint sKey, Vector3 sPos) =>
            {
                Dictionary<IAtom, Vector3> atomPositions = new Dictionary<IAtom, Vector3>();
                sh.AtomIdsForStruct(sKey).ExecSome((v) =>
                {
                    for (int i = 0; i < v.Count; i++)
                    {
                        atomPositions.Add(gl.idToIAtom[v[i]], gl.idToIAtom[v[i]].Transform.localPosition);
                        atomToStruct.Add(gl.idToIAtom[v[i]], sKey);
                    }
                });
                return new Tuple<Vector3, Transform, Dictionary<IAtom, Vector3>>(sPos, sh.GetStruct(sKey).transform, atomPositions);
            });
        }

        public Vector3 WorldAtomPos(IAtom atom)
        {
            structWAtomPostions[atomToStruct[atom]].Unpack(out Vector3 structPos, out Transform structTransform, out Dictionary<IAtom, Vector3> relAtomPos);
            // TransformPoint minus the transform's position gives the local offset rotated and
            // scaled by the struct's current transform but without its live translation. The
            // snapshot position, which the deformation code may have moved, is added instead.
            // Example: an unrotated unit-scale struct, local (1,0,0), snapshot position moved to
            // (6,0,0), gives (7,0,0).
            Vector3 relWorldPos = structTransform.TransformPoint(relAtomPos[atom]) - structTransform.position;
            return structPos + relWorldPos;
        }

        public uint StructContainingAtom(IAtom atom)
        {
            return atomToStruct[atom];
        }

        public Dictionary<IAtom, Vector3> WorldAtomsPosStruct(uint structId)
        {
            structWAtomPostions[structId].Unpack(out Vector3 structPos, out Transform structTransform, out Dictionary<IAtom, Vector3> relAtomPos);
            return UnityUtils.MapDictionary<IAtom, Vector3, Vector3>(relAtomPos, (IAtom aKey, Vector3 relAPos) =>
            {
                Vector3 relWorldPos = structTransform.TransformPoint(relAPos) - structTransform.position;
                return structPos + relWorldPos;
            });
        }

        public Dictionary<IAtom, Vector3> AllWorldAtomPos()
        {
            Dictionary<IAtom, Vector3> atomPos = new Dictionary<IAtom, Vector3>();
            foreach (var entry in structWAtomPostions)
            {
                // The dictionary is rebuilt for each struct. Keys cannot clash, because
                // atomToStruct already allows each atom in only one struct.
                atomPos = atomPos.Concat(WorldAtomsPosStruct(entry.Key)).ToDictionary(x => x.Key, x => x.Value);
            }
            return atomPos;
        }

        public Dictionary<uint, Vector3> AllWorldStructPos()
        {
            return UnityUtils.MapDictionary<uint, Tuple<Vector3, Transform, Dictionary<IAtom, Vector3>>, Vector3>(structWAtomPostions, (uint sKey, Tuple<Vector3, Transform, Dictionary<IAtom, Vector3>> data) =>
            {
                data.Unpack(out Vector3 structPos, out Transform structTransform, out Dictionary<IAtom, Vector3> relAtomPos);
                return structPos;
            });
        }

        public void UpdateAtomWorldPos(IAtom atom, Vector3 worldPos)
        {
            uint structId = atomToStruct[atom];
            structWAtomPostions[structId].Unpack(out Vector3 structPos, out Transform structTransform, out Dictionary<IAtom, Vector3> relAtomPos);
            // Inverse of WorldAtomPos. The offset from the snapshot struct position is placed at
            // the live transform position and converted back to local space, so a later
            // WorldAtomPos returns exactly worldPos.
            relAtomPos[atom] = structTransform.InverseTransformPoint(structTransform.position + (worldPos - structPos));
            structWAtomPostions[structId] = new Tuple<Vector3, Transform, Dictionary<IAtom, Vector3>>(structPos, structTransform, relAtomPos);
        }

        public void UdpateStructWorldPos(uint structId, Vector3 worldPos)
        {
            structWAtomPostions[structId].Unpack(out Vector3 structPos, out Transform structTransform, out Dictionary<IAtom, Vector3> relAtomPos);
            // Only the struct's position changes; its atoms keep their local offsets, so they all
            // move along with it.
            structWAtomPostions[structId] = new Tuple<Vector3, Transform, Dictionary<IAtom, Vector3>>(worldPos, structTransform, relAtomPos);
        }
    }

    /// <summary>
    /// A single pending sequence command. Queuing a new one replaces any pending one that has not
    /// run yet. The slot is drained in Update while polling is on, or directly when the running
    /// command completes.
    /// </summary>
    private Option<SequenceControlAction> sequenceActionQueueNext = Option.None<SequenceControlAction>();
    /// <summary>
    /// Cleared while a Prev, Next or PlayTo command runs, so Update cannot start a second command
    /// at the same time.
    /// </summary>
    private bool PeriodicCheckForSequenceControlActionInput = true;

    private Dictionary<string, Data.StyleElement> styles = new Dictionary<string, Data.StyleElement>();

    private Color sinkColor;
    private Data.ExerciseStyle.BondStyle bondStyle;

    /// <summary>
    /// While this is true, QueueSequenceAction drops every action, so remote or UI input cannot
    /// interfere with a rewind.
    /// </summary>
    private bool resettingExercise = false;

    /// <summary>
    /// Starts true, so IntroRotate does nothing until HasRotated is set to false.
    /// </summary>
    private bool hasRotated = true;

    /// <summary>
    /// True from the start of ApplyStep until its animation callback. While it is set, PrevState
    /// and NextState refuse to step and PlaySequenceTo waits.
    /// </summary>
    private bool sequenceStepIsApplied = false;
    /// <summary>
    /// Guards the bond open and close handlers while their deformation animation runs, so a second
    /// tap in that time is ignored.
    /// </summary>
    private bool bondModeIsChanging = false;

    int activate = 1;

    public bool issolvedon = false;

    private float timebeforParticalestart;
    public bool timebeforison = false;

    /// <summary>
    /// Records the start time that OnDestroy adds to the exercise's time total, and subscribes to
    /// the events that OnDestroy unsubscribes from.
    /// </summary>
    private void Start()
    {
        startTime = Time.time;
        touchInput = GetComponent<TouchInput>();
        WASWebSocket.Instance.GotStatusUpdate += GotStatusUpdate;
        ConnectionStateHandler.Instance.ConnectionStateChange += StateChanged;
        print(Screen.currentResolution);

        reactionFinished = false;
    }

    public ExpHandler exhd;

    /// <summary>
    /// With steps, any playback is stopped and the exercise is rewound to state 0 before the step
    /// data and sinks are reset, so the sinks are cleared only once the structures are back at the
    /// start. Without steps, the sinks are cleared at once. resettingExercise blocks queued actions
    /// in both paths until CheckSolution has run.
    /// </summary>
    public void Clear()
    {
        resettingExercise = true;
        if (ExerciseData.stepTransformations.Count > 0)
        {
            IMode = InteractionMode.None;
            // Both calls go to ExecuteSequenceAction directly, because QueueSequenceAction would
            // drop them now that resettingExercise is set. The stop clears playingSequence so that
            // any playback already running ends at its next step.
            ExecuteSequenceAction(SequenceControlAction.BuildStopSequenceAction());
            ExecuteSequenceAction(SequenceControlAction.BuildPlaySequenceToAction(0, (bool finished) =>
            {
                IMode = ModePrevStep;

                for (int i = 0; i < ExerciseData.stepTransformations.Count; i++)
                {
                    ExerciseData.stepTransformations[i].Reset();
                }
                uiRoot.sequenceController.GreyoutAllItems(true);
                uiRoot.sequenceController.SetActiveSequenceIndexRange(0, 0, true, false);

                Exercise.Data.stateIndex = 0;

                foreach (Sink sink in sinks)
                {
                    sink.Clear();
                }
                // Rechecks the solution with the emptied sinks, which also updates the
                // next-exercise button and the interaction mode.
                CheckSolution();
                resettingExercise = false;
            }));
        }
        else
        {
            foreach (Sink sink in sinks)
            {
                sink.Clear();
            }
            CheckSolution();
            resettingExercise = false;
        }
    }

    private void Update()
    {
        if (PeriodicCheckForSequenceControlActionInput)
        {
            // The slot is emptied before the action runs, so an action queued during its execution
            // is kept for later and not wiped.
            sequenceActionQueueNext.ExecSome((action) =>
            {
                sequenceActionQueueNext = Option.None<SequenceControlAction>();
                ExecuteSequenceAction(action);
            });
        }
        // The delay counts down every frame. The particles start only on the frame it reaches zero
        // while timebeforison is set, and that flag is cleared at once so they start a single
        // time.
        timebeforParticalestart -= Time.deltaTime;
        if (timebeforParticalestart <= 0f && timebeforison == true)
        {
            timebeforison = false;
            LevelFinishParticleon();
        }
        // After the effect's three seconds the timer goes negative and the effect is switched off.
        // LevelFinishParticleoff resets the timer to 0, and the next frame drives it negative
        // again, so the off call repeats each frame while no effect is running.
        particeltimer -= Time.deltaTime;
        if (particeltimer < 0)
        {
            LevelFinishParticleoff();

        }
    }

    /// <summary>
    /// The session duration is added before SaveState, so the saved exercise includes the time just
    /// spent. The websocket unsubscribe is guarded against a missing instance.
    /// </summary>
    private void OnDestroy()
    {
        float duration = Time.time - startTime;
        exercise.TimeInExercise += duration;

        SaveState();
        
        if(WASWebSocket.Instance != null)
        {
            WASWebSocket.Instance.GotStatusUpdate -= GotStatusUpdate;
        }
        ConnectionStateHandler.Instance.ConnectionStateChange -= StateChanged;
    }

    /// <summary>
    /// On pause the websocket is disconnected, and on resume it is reconnected. Both happen only
    /// while ServerConnection reports a connection, and only when the socket's state needs
    /// changing.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            if (ServerConnection.Instance.IsConnected)
            {
                if (WASWebSocket.Instance.Connected)
                {
                    WASWebSocket.Instance.Disconnect();
                }
            }
        }
        else
        {
            if (ServerConnection.Instance.IsConnected)
            {
                if (!WASWebSocket.Instance.Connected)
                {
                    WASWebSocket.Instance.EstablishConnection();
                }
            }
        }
    }

    /// <summary>
    /// The atom is spawned at zero scale under this object and handed to touchInput to be dragged.
    /// Its radius comes from the style matching its label, or 1 if there is none.
    /// </summary>
    public void CreateDraggableAtom(AtomCandidateDescriptor descriptor)
    {
        Atom draggedAtom = Instantiate(atomPrefab);
        draggedAtom.gameObject.name = "DAtom_" + descriptor.id;
        draggedAtom.transform.SetParent(transform);
        draggedAtom.transform.localPosition = Vector3.zero;
        draggedAtom.transform.localScale = Vector3.zero;
        draggedAtom.Descriptor = descriptor;
        draggedAtom.IsDraggable = true;
        draggedAtom.Candidate = descriptor.candidate;
        float atomRadius = 1;
        if (Styles.ContainsKey(descriptor.label))
        {
            atomRadius = (float)Styles[descriptor.label].radius;
        }
        draggedAtom.Radius = atomRadius;
        touchInput.StartDrag(draggedAtom);
        // Only non-negative counts are decremented. For example, 2 becomes 1 and 0 becomes -1, and
        // after that the count stays at -1.
        if (descriptor.numberOfAtomsLeft >= 0)
        {
            descriptor.numberOfAtomsLeft--;
        }
    }

    public void IntroRotate()
    {
        if (!hasRotated && ConnectionStateHandler.Instance.CurrentState != ConnectionStateHandler.ConnectionState.remoteMode)
        {
            solutionCamera.RotateOnce();
            hasRotated = true;
        }
    }

    public Dictionary<string, Data.StyleElement> Styles { get { return styles; } }

    public Dictionary<uint, Object3DDescriptor> Object3Ddescriptors { get { return object3Ddescriptors; } }

    public Dictionary<string, AtomCandidateDescriptor> Candiates
    {
        get
        {
            return candiates;
        }
        set
        {
            candiates = value;
        }
    }

    public List<Sink> Sinks { get { return sinks; } }
    public List<Atom> Atoms { get { return atoms; } }
    public List<LinearBond> Bonds { get { return bonds; } }

    public Dictionary<uint, IAtom> IdToIAtom { get { return idToIAtom; } }
    public Dictionary<uint, LinearBond> IdToBond { get { return idToBond;} }

    public Dictionary<AtomDescriptor, Atom> AtomDescriptorToAtom { get { return atomDescriptorToAtom; } }

    /// <summary>
    /// Each bond re-reads its two atoms' transforms. Call this after atoms move, because bonds are
    /// not updated from the atoms here.
    /// </summary>
    public void UpdateBondPositionsAndOrientations()
    {
        for (int i = 0; i < bonds.Count; i++)
        {
            bonds[i].UpdatePositionAndOrientation();
        }
    }

    /// <summary>
    /// finished is true only if every sink reports isCorrect, which includes the case of no sinks
    /// at all. The solved state is recorded only on the change from not-valid to valid, and only
    /// when the exercise has no steps or the reaction has been played to its end.
    /// </summary>
    public void CheckSolution()
    {
        finished = true;

        foreach (Sink sink in sinks)
        {
            if (!sink.isCorrect)
            {
                finished = false;
            }
        }
        Data.ExerciseState solutionstate;
        if (finished)
        {          
            solutionstate = Data.ExerciseState.ES_SOLVED_VALID;
            if (exercise.Solvable)
            {
                Data.ExerciseGroup g = Data.DH.I.ExerciseGroupByExerciseId(exercise.Id);
                // A solvable exercise shows the next button here only when its group holds more
                // than one exercise and it has no reaction steps. An exercise that is not solvable
                // shows it whenever the sinks are correct.
                if (g.ExerciseIds.Count > 1 && ExerciseData.stepTransformations.Count == 0)
                {
                    uiRoot.nextExerciseButton.gameObject.SetActive(true);
                }
            }
            else
            {
                uiRoot.nextExerciseButton.gameObject.SetActive(true);
            }
        }
        else
        {
            solutionstate = Data.ExerciseState.ES_SOLVED_INVALID;
            uiRoot.nextExerciseButton.gameObject.SetActive(false);
        }
        print(exercise.State);
        print(solutionstate);
        // Comparing against the stored state keeps repeated checks from rotating the camera,
        // finishing the sinks or starting the particles again once the exercise is already saved
        // as solved.
        if ((exercise.State != Data.ExerciseState.ES_SOLVED_VALID) && (solutionstate == Data.ExerciseState.ES_SOLVED_VALID))
        {
            if (ExerciseData.stepTransformations.Count == 0 || reactionFinished)
            {
                if (ConnectionStateHandler.Instance.CurrentState != ConnectionStateHandler.ConnectionState.remoteMode)
                {
                    solutionCamera.RotateOnce();
                }
                foreach (Sink sink in sinks)
                {
                    sink.Finished();
                }
                // The state is set before SaveState, so the saved exercise is already marked
                // solved. The particles start 2.5 s later through the timer in Update.
                Data.DH.I.SetExerciseState(exercise, solutionstate);

                SaveState();

                exhd.ExpCalculator(activate);
                LevelFinishParticletimerbefor(); 
            }
        }

        if (exercise.State == Data.ExerciseState.ES_SOLVED_VALID)
        {
            // Once solved, the mode follows the next step, or atom placement back at state 0. If
            // that step unlocks (already solved), interaction stays off.
            IMode = UnlockNextState() ? InteractionMode.None : ModePrevStep;
        }
    }

    /// <summary>
    /// The bond-change step counts as solved only if, for every forward change, the existing bond
    /// holds exactly Atom1Change electrons for atom 1 and Atom2Change for atom 2. For example, a
    /// change of 2 and 1 needs ElectronsForAtom to return 2 and 1. The bond must already exist,
    /// which entering BondPlacement ensures.
    /// </summary>
    public void CheckBondChangeSolutionForNextStep()
    {
        GetBondChangeDataFromNextStep().ExecSome((changes) =>
        {
            bool solved = true;

            foreach (var change in changes)
            {
                Data.ElectronChangeBondData nextConfig = change.Value;

                LinearBond bond = IdToBond[nextConfig.BondId];
                    solved = solved && bond.ElectronsForAtom(nextConfig.Atom1Id) == nextConfig.Atom1Change
                    && bond.ElectronsForAtom(nextConfig.Atom2Id) == nextConfig.Atom2Change;
            }
            if (solved)
            {
                NextStateContainer.ExecSome((nextStep) =>
                {
                    nextStep.Match((translation) => { },
                    (rotation) =>
                    {
                    },
                    (adjust) =>
                    {
                    },
                    (bondChange) =>
                    {
                        // The first IMode call uses the unchanged index. The step now reads as
                        // solved, so the mode is None and the bond colliders are turned off. After
                        // the index moves past the step the player has already carried out,
                        // without animating it, the second call picks the mode for the following
                        // step.
                        bondChange.Solved = true;
                        IMode = ModeNextStep;
                        GetComponent<StructHandler>().UpdateStructConfiguration(bondChange.ForwardStructures);
                        UnlockNextState();
                        ExerciseData.stateIndex++;

                        IMode = ModeNextStep;

                        SaveState();

                        uiRoot.sequenceController.SetActiveSequenceIndex(ExerciseData.stateIndex);
                        // Called again after the increment, so the item after the new index is
                        // also unlocked if that step was solved before.
                        UnlockNextState();
                    });
                });
            }
        });
    }

    public void SaveState()
    {
        Data.DH.I.SaveExercise(exercise.Id);
    }

    /// <summary>
    /// Applies a remote status update. Each field is applied only when its flag is set. The FromTo
    /// target is its second element, and it is queued, so it replaces any pending action and is
    /// ignored during a reset.
    /// </summary>
    protected void GotStatusUpdate(STATUS_UPDATE update)
    {
        if (update.ExerciseId_Set && !exercise.Id.Equals(update.ExerciseId))
        {
            Data.DH.I.LoadExercise(update.ExerciseId);
        }
        if (update.Rotation_Set)
        {
            solutionCamera.SetPose((float)update.RotAngle, update.RotAxis);
        }
        if (update.Zoom_Set)
        {
            solutionCamera.SetZoomLevel(update.Zoom);
        }
        if (update.FromTo_Set)
        {
            QueueSequenceAction(SequenceControlAction.BuildPlaySequenceToAction(update.FromTo[1], (bool finished) => { }));
        }
    }

    public void GotoNextExercise()
    {
        Data.ExerciseGroup g = Data.DH.I.ExerciseGroupByExerciseId(exercise.Id);
        // Wraps around. With three ids and the current one at index 2, (2 + 1) % 3 = 0 loads the
        // first exercise. An id that is not found gives -1, which also becomes 0.
        int curExIndex = g.ExerciseIds.FindIndex((string id) => { return id == exercise.Id; });
        curExIndex = (curExIndex + 1) % g.ExerciseIds.Count;
        Data.DH.I.LoadExercise(g.ExerciseIds[curExIndex]);
    }

    public Data.Exercise Exercise
    {
        get { return exercise; }
        // Assigning an exercise also copies its slot colour and bond style into the properties
        // below.
        set
        {
            exercise = value;
            SinkColor = exercise.EStyle.slotcolor;
            BondStyle = exercise.EStyle.bstyle;
        }
    }
    public Data.Atombau ExerciseData
    {
        get
        {
            return exercise.Data;
        }
        set
        {
            exercise.Data = value;
        }
    }


    public Color SinkColor
    {
        get { return sinkColor; }
        set { sinkColor = value; }
    }

    public Data.ExerciseStyle.BondStyle BondStyle
    {
        get { return bondStyle; }
        set { bondStyle = value; }
    }

    public bool HasRotated
    {
        get { return hasRotated; }
        set { hasRotated = value; }
    }

    /// <summary>
    /// Puts the cursor back at state 0 in atom placement mode and always returns 0.
    /// </summary>
    public int SetupSequence()
    {
        Exercise.Data.stateIndex = 0;
        IMode = InteractionMode.AtomPlacement;
        return 0;
    }

    /// <summary>
    /// Stop runs at once, so it takes effect in the middle of playback. Every other type waits in
    /// the single slot, and all of them are dropped while a reset is running.
    /// </summary>
    public void QueueSequenceAction(SequenceControlAction action)
    {
        if (resettingExercise)
        {
            return;
        }
        if (action.Type == SequenceControlActionType.StopSequence)
        {
            ExecuteSequenceAction(action);
        }
        else
        {
            sequenceActionQueueNext = Option.Some(action);
        }
    }

    /// <summary>
    /// Prev, Next and PlayTo each turn off polling in Update. When they complete, they either run
    /// the pending action directly or turn polling back on, so only one command runs at a time. Any
    /// other type falls to StopSequence.
    /// </summary>
    void ExecuteSequenceAction(SequenceControlAction action)
    {
        switch (action.Type)
        {
            case SequenceControlActionType.PrevState:
                PeriodicCheckForSequenceControlActionInput = false;
                PrevState((bool finished) =>
                {
                    action.Finished(finished);
                    sequenceActionQueueNext.Exec((nextAction) =>
                    {
                        sequenceActionQueueNext = Option.None<SequenceControlAction>();
                        ExecuteSequenceAction(nextAction);
                    }, () =>
                    {
                        PeriodicCheckForSequenceControlActionInput = true;
                    });
                });
                break;
            case SequenceControlActionType.NextState:
                PeriodicCheckForSequenceControlActionInput = false;
                NextState((bool finished) =>
                {
                    action.Finished(finished);
                    sequenceActionQueueNext.Exec((nextAction) =>
                    {
                        sequenceActionQueueNext = Option.None<SequenceControlAction>();
                        ExecuteSequenceAction(nextAction);
                    }, () =>
                    {
                        PeriodicCheckForSequenceControlActionInput = true;
                    });
                });
                break;
            case SequenceControlActionType.PlaySequenceTo:
                PeriodicCheckForSequenceControlActionInput = false;
                PlaySequenceTo(action.IndexToPlayTo, () =>
                {
                    action.Finished(finished);
                    sequenceActionQueueNext.Exec((nextAction) =>
                    {
                        sequenceActionQueueNext = Option.None<SequenceControlAction>();
                        ExecuteSequenceAction(nextAction);
                    }, () =>
                    {
                        PeriodicCheckForSequenceControlActionInput = true;
                    });
                });
                break;
            default:
                StopSequence();
                break;
        }
    }

    /// <summary>
    /// Back at state 0 the atoms can be placed again, as on the first opening, unless the teacher
    /// has control; at any other state the mode follows the next step.
    /// </summary>
    InteractionMode ModePrevStep { get {
            if (ExerciseData.stateIndex == 0 && !WAS.Instance.IsRemoteControlled)
            {
                return InteractionMode.AtomPlacement;
            }
            else
            {
                return ModeNextStep;
            }
        }
    }

    /// <summary>
    /// The step that leads from the current state to the next one, which is the step at stateIndex.
    /// It is None at the end: with three steps and stateIndex 3 there is no next step.
    /// </summary>
    private Option<Data.ReactionStepContainer> NextStateContainer
    {
        get
        {
            if (ExerciseData.stateIndex < ExerciseData.stepTransformations.Count)
            {
                return Option<Data.ReactionStepContainer>.Some(ExerciseData.stepTransformations[ExerciseData.stateIndex]);
            }
            else
            {
                return Option<Data.ReactionStepContainer>.None;
            }
        }
    }

    /// <summary>
    /// Remote control always gives None. An unsolved bond-change step gives BondPlacement, and
    /// solved or non-bond steps give None. Past the last step, the result is None if the exercise
    /// has steps and AtomPlacement if it has none.
    /// </summary>
    InteractionMode ModeNextStep {
        get {
            if (WAS.Instance.IsRemoteControlled)
            {
                return InteractionMode.None;
            }
            return NextStateContainer.Map(
                    (rs) =>
                    {
                        if (rs.Step.Solved)
                        {
                            return InteractionMode.None;
                        }
                        return rs.Map((translation) => { return InteractionMode.None; },
                                (rotation) => { return InteractionMode.None; },
                                (adjust) => { return InteractionMode.None; },
                                (bondSwitch) => { return InteractionMode.BondPlacement; }
                        );
                    }, () =>
                    {
                        return ExerciseData.stepTransformations.Count > 0 ? InteractionMode.None : InteractionMode.AtomPlacement;
                    }
                );
        }
    }

    private Option<Dictionary<uint, Data.ElectronChangeBondData>> GetBondChangeDataFromNextStep()
    {
        return NextStateContainer.Map((nextStepContainer) =>
        {
            return GetBondChangeDataFromStep(nextStepContainer, true);
        }, () =>
        {
            return Option<Dictionary<uint, Data.ElectronChangeBondData>>.None;
        });
    }

    private Option<Dictionary<uint, Data.ElectronChangeBondData>> GetInverseBondChangeDataFromNextStep()
    {
        return NextStateContainer.Map((nextStepContainer) =>
        {
            return GetBondChangeDataFromStep(nextStepContainer, false);
        }, () =>
        {
            return Option<Dictionary<uint, Data.ElectronChangeBondData>>.None;
        });
    }

    /// <summary>
    /// Only bond-change steps yield data. forward chooses ForwardChanges over ReverseChanges, and
    /// each call returns that dictionary as the step stores it.
    /// </summary>
    private Option<Dictionary<uint, Data.ElectronChangeBondData>> GetBondChangeDataFromStep(Data.ReactionStepContainer rst, bool forward)
    {
        return rst.Map((translate) =>
        {
            return Option<Dictionary<uint, Data.ElectronChangeBondData>>.None;
        }, (rotation) =>
        {
            return Option<Dictionary<uint, Data.ElectronChangeBondData>>.None;
        }, (adjust) =>
        {
            return Option<Dictionary<uint, Data.ElectronChangeBondData>>.None;
        }, (change) =>
        {
            return Option<Dictionary<uint, Data.ElectronChangeBondData>>.Some(forward ? change.ForwardChanges : change.ReverseChanges);
        });
    }

    /// <summary>
    /// Ungreys the sequence item after the current index only when the sinks are solved and the
    /// next step is already marked solved, and returns whether it did. NextState uses the result as
    /// its gate.
    /// </summary>
    private bool UnlockNextState()
    {
        return NextStateContainer.Map((nextStepContainer) =>
        {
            if (IsFinished && nextStepContainer.Step.Solved)
            {
                uiRoot.sequenceController.GreyoutItem(ExerciseData.stateIndex + 1, false, false);
                return true;
            }
            else
            {
                return false;
            }
        }, () =>
        {
            return false;
        });
    }

    /// <summary>
    /// Refused, with a false callback, while a step is animating or at state 0. The index is
    /// decremented and saved before anything animates, so the saved index is already the target.
    /// st, the step between the new index and the next, is then replayed in reverse.
    /// </summary>
    void PrevState(System.Action<bool> finishedCallback)
    {
        if (sequenceStepIsApplied)
        {
            finishedCallback(false);
            return;
        }

        if (ExerciseData.stateIndex > 0)
        {
            IMode = InteractionMode.None;

            Option<Data.ReactionStepContainer> prevStep;
            // The step after the new index. When it is a bond change, its half-done changes are
            // undone first, then st is reverted as usual.
            if (ExerciseData.stateIndex < ExerciseData.stepTransformations.Count)
            {
                prevStep = Option<Data.ReactionStepContainer>.Some(ExerciseData.stepTransformations[ExerciseData.stateIndex]);
            }
            else
            {
                prevStep = Option<Data.ReactionStepContainer>.None;
            }

            ExerciseData.stateIndex--;
            SaveState();
            uiRoot.sequenceController.SetActiveSequenceIndex(ExerciseData.stateIndex);

            var st = ExerciseData.stepTransformations[ExerciseData.stateIndex];
            // Read before the flag is cleared, so the cleanup decision is kept for the callbacks
            // below.
            var cleanupRequired = electronBondsExisted;
            electronBondsExisted = false;
            if (cleanupRequired)
            {
                CloseElectronBonds();
            }

            var standardRevert = new System.Action(() =>
             {
                 ApplyStep(st, false, () =>
                 {
                     IMode = ModePrevStep;
                     finishedCallback(true);
                 });
             });

            // With no step after the current index, only st is reverted. For a non-bond step after
            // it, nothing extra happens. For a bond-change step, its reverse changes run first,
            // after the deformation stacks are cleared if electron bonds were open.
            prevStep.Exec((cs) =>
            {
                cs.Match((translation) => { standardRevert(); }, (rotation) => { standardRevert(); }, (adjust) => { standardRevert(); }, (bondChange) =>
                {
                    if (cleanupRequired)
                    {
                        ClearDeformationStacks(() =>
                        {
                            ApplyStep(cs, false, standardRevert);
                        });
                    }
                    else
                    {
                        ApplyStep(cs, false, standardRevert);
                    }
                });
            }, () =>
            {
                ApplyStep(st, false, () =>
                {
                    IMode = ModePrevStep;
                    finishedCallback(true);
                });
            });
        }
        else
        {
            finishedCallback(false);
        }
    }

    /// <summary>
    /// Refused while a step is animating or the next item is not unlocked, unless the exercise is
    /// remote controlled; then it goes ahead regardless. The index is incremented and saved before
    /// the step animates.
    /// </summary>
    void NextState(System.Action<bool> finishedCallback)
    {
        if (sequenceStepIsApplied || !UnlockNextState())
        {
            if (!WAS.Instance.IsRemoteControlled)
            {
                finishedCallback(false);
                return;
            }
        }
        if (ExerciseData.stateIndex < ExerciseData.stepTransformations.Count)
        {
            Data.ReactionStepContainer st = ExerciseData.stepTransformations[ExerciseData.stateIndex];
            ExerciseData.stateIndex++;
            SaveState();
            uiRoot.sequenceController.SetActiveSequenceIndex(ExerciseData.stateIndex);
            ApplyStep(st, true, () =>
            {
                UnlockNextState();
                IMode = ModeNextStep;
                finishedCallback(true);
            });
        }
        else
        {
            finishedCallback(false);
        }

        // Reached whenever the index now equals the step count, including when no step was applied
        // because the index was already at the end. This check does not wait for the step's
        // animation callback.
        if (ExerciseData.stateIndex == ExerciseData.stepTransformations.Count)
        {
            reactionFinished = true;
            CheckSolution();
        }
    }

    public bool SequenceIsPlaying()
    {
        return playingSequence;
    }

    public void StopSequence()
    {
        playingSequence = false;
    }


    void PlaySequenceTo(uint stateIndex, System.Action finished)
    {
        if (sequenceStepIsApplied)
        {
            // Played once the running step is done, so finished still runs.
            StartCoroutine(PlaySequenceToAfterStep(stateIndex, finished));
            return;
        }

        playingSequence = true;

        IterateToState(stateIndex, finished);
    }

    /// <summary>
    /// Polls once per frame until the running step's callback clears the flag.
    /// </summary>
    System.Collections.IEnumerator PlaySequenceToAfterStep(uint stateIndex, System.Action finished)
    {
        while (sequenceStepIsApplied)
            yield return null;
        PlaySequenceTo(stateIndex, finished);
    }

    /// <summary>
    /// Moves one step per callback until the index equals the target, a step is refused, or
    /// StopSequence clears playingSequence. finished is called in each of these cases. Example:
    /// from state 1 to 3 it calls NextState twice, and the third call finds the two equal.
    /// </summary>
    void IterateToState(uint stateIndex, System.Action finished)
    {
        if (playingSequence && stateIndex > ExerciseData.stateIndex)
        {
            NextState((bool stepApplied) =>
            {
                if (stepApplied)
                {
                    IterateToState(stateIndex, finished);
                }
                else
                {
                    playingSequence = false;
                    finished();
                }
            });
            return;
        }
        else if (playingSequence && stateIndex < ExerciseData.stateIndex)
        {
            PrevState((bool stepApplied) =>
            {
                if (stepApplied)
                {
                    IterateToState(stateIndex, finished);
                }
                else
                {
                    playingSequence = false;
                    finished();
                }
            });
            return;
        }
        playingSequence = false;
        finished();
    }

    /// <summary>
    /// Sets sequenceStepIsApplied, builds animation targets for the step's type and direction, and
    /// clears the flag in the animation callback before calling stepApplied. The flag therefore
    /// covers the whole animation.
    /// </summary>
    void ApplyStep(Data.ReactionStepContainer step, bool forward, System.Action stepApplied)
    {
        sequenceStepIsApplied = true;
        TransformationUtil lerpingUtil = GetComponent<TransformationUtil>();
        step.Match((translationStep) =>
        {
            Dictionary<uint, Vector3> trafos;
            if (forward)
            {
                trafos = translationStep.ForwardTrafos;
            }
            else
            {
                trafos = translationStep.ReverseTrafos;
            }

            List<Vector3> targets = new List<Vector3>(trafos.Count);
            List<Transform> targetTransforms = new List<Transform>(trafos.Count);

            foreach (var trafo in trafos)
            {
                Transform curTrans = GetComponent<StructHandler>().GetStruct(trafo.Key).transform;
                targetTransforms.Add(curTrans);
                // Translations are offsets added to each struct's current world position, so the
                // stored reverse offsets must cancel the forward ones.
                targets.Add(curTrans.position + trafo.Value);
            }

            lerpingUtil.Translate(targets, translationStep.Speed, targetTransforms, true,
                TransformationUtil.TransformationType.Atoms, () =>
                {
                    sequenceStepIsApplied = false;
                    stepApplied();
                });
        }, (rotationStep) =>
        {
            Dictionary<uint, Quaternion> trafos;
            if (forward)
            {
                trafos = rotationStep.ForwardTrafos;
            }
            else
            {
                trafos = rotationStep.ReverseTrafos;
            }
            List<Quaternion> targets = new List<Quaternion>(trafos.Count);
            List<Transform> targetTransforms = new List<Transform>(trafos.Count);

            foreach (var trafo in trafos)
            {
                Transform curTrans = GetComponent<StructHandler>().GetStruct(trafo.Key).transform;
                targetTransforms.Add(curTrans);
                // The stored rotation is multiplied on the right, so it is applied in the struct's
                // own local frame.
                targets.Add(curTrans.rotation * trafo.Value);
            }

            lerpingUtil.Rotate(targets,
                rotationStep.Speed, targetTransforms,
                () =>
                {
                    sequenceStepIsApplied = false;
                    stepApplied();
                });
        }, (adjustStep) =>
        {
            List<Data.BondAdjustmentData> adjustments;
            if (forward)
            {
                adjustments = adjustStep.ForwardAdjustments;
            }
            else
            {
                adjustments = adjustStep.ReverseAdjustments;
            }
            List<Vector3> targets = new List<Vector3>(adjustments.Count);
            List<Transform> targetTransforms = new List<Transform>(adjustments.Count);
            for (int i = 0; i < adjustments.Count; i++)
            {
                Data.BondAdjustmentData adjustment = adjustments[i];
                IAtom pivotAtom = IdToIAtom[adjustment.Pivot];
                IAtom adjustAtom = IdToIAtom[adjustment.ToRotate];
                Vector3 distaceToPivot = adjustAtom.Transform.position - pivotAtom.Transform.position;
                // The pivot-to-atom vector is rotated and then scaled. Example: atom at (1,0,0),
                // pivot at the origin, 90 degrees about Y and scale 2 gives the target (0,0,-2).
                distaceToPivot = adjustment.Scale * (adjustment.Rotation * distaceToPivot);
                targetTransforms.Add(adjustAtom.Transform);
                targets.Add(pivotAtom.Transform.position + distaceToPivot);
            }

           lerpingUtil.Translate(targets, adjustStep.Speed, targetTransforms, true, TransformationUtil.TransformationType.Bonds, () =>
            {
                GetComponent<StructHandler>().UpdateBarycenters();
                sequenceStepIsApplied = false;
                stepApplied();
            });
        }, (changeBondStep) =>
        {
            Dictionary<uint, Data.ElectronChangeBondData> changes;
            if (forward)
            {
                changes = changeBondStep.ForwardChanges;
            }
            else
            {
                changes = changeBondStep.ReverseChanges;
            }
            List<LinearBond> changedBonds = new List<LinearBond>();
            List<int> bondElectrons = new List<int>();

            foreach (KeyValuePair<uint, Data.ElectronChangeBondData> keyVal in changes)
            {
                // Reverse changes can name bonds that do not exist yet, so they are created here
                // just as they are when BondPlacement is entered.
                if (!IdToBond.ContainsKey(keyVal.Key))
                {
                    LinearBond singleBond = Instantiate(singleBondPrefab);
                    singleBond.gameObject.name = "Bond_" + keyVal.Key;
                    singleBond.Id = keyVal.Key;
                    singleBond.transform.SetParent(transform);
                    singleBond.transform.localScale = Vector3.one;
                    float bondScaleY = (float)Styles["SingleBond"].radius;
                    singleBond.SetBond(IdToIAtom[keyVal.Value.Atom1Id], IdToIAtom[keyVal.Value.Atom2Id], bondScaleY, 0, Color.white);
                    bonds.Add(singleBond);
                    IdToBond.Add(keyVal.Key, singleBond);
                }
                changedBonds.Add(IdToBond[keyVal.Key]);
                // Each bond is animated to the smaller of its two atom counts. For example,
                // changes of 2 and 1 animate the bond to 1.
                bondElectrons.Add(Mathf.Min(keyVal.Value.Atom1Change, keyVal.Value.Atom2Change));
            }

            lerpingUtil.AnimatedBondConfigChange(changedBonds, bondElectrons, changeBondStep.Speed, () =>
            {
                GetComponent<StructHandler>().UpdateStructConfiguration(forward ? changeBondStep.ForwardStructures : changeBondStep.ReverseStructures);
                sequenceStepIsApplied = false;
                stepApplied();
            });
        });
    }

    public void FullscreenTouch()
    {
    }

    public void AddStruct(uint id, List<uint> atomIds)
    {
        GetComponent<StructHandler>().AddStruct(id, atomIds);
    }

    /// <summary>
    /// Hides the linear bond and shows its electron bond, creating and linking one on first use,
    /// then registers it as open and pushes the structures apart. The guard is released only when
    /// that animation finishes.
    /// </summary>
    public void PlaceElectronBond(LinearBond bond)
    {
        if (bondModeIsChanging)
        {
            return;
        }
        bondModeIsChanging = true;

        bond.gameObject.SetActive(false);
        ElectronBond eBond = bond.ElectronBond.Match((value) =>
        {
            return value;
        }, () =>
        {
            ElectronBond newElectronBond = Instantiate(electronBondPrefab);
            newElectronBond.gameObject.name = "Electron_Bond_" + bond.Id;
            newElectronBond.transform.SetParent(transform);
            newElectronBond.transform.localScale = Vector3.one;
            newElectronBond.gameLogic = this;
            newElectronBond.SetBond(bond, freeElectrons);
            newElectronBond.Setup();
            return newElectronBond;
        });
        if (bond.ElectronBond.HasNone)
        {
            bond.ElectronBond = Option<ElectronBond>.Some(eBond);
        }

        electronBondsExisted = true;

        eBond.gameObject.SetActive(true);

        activeElectronBonds[eBond.bond.Id] = eBond;

        BondChangeTranslation(bond, true, () =>
        {
            bondModeIsChanging = false;
        });
    }

    /// <summary>
    /// Closes the electron bond with the chosen number of connectors and contracts the structures.
    /// Once that animation ends with no electron bonds left open, the step is checked.
    /// </summary>
    public void PlaceLinearBond(ElectronBond bond, int numConnectors)
    {
        if (bondModeIsChanging)
        {
            return;
        }
        bondModeIsChanging = true;
        ReplaceElectronBondWithLinearBond(bond, numConnectors);

        BondChangeTranslation(bond.bond, false, () =>
        {
            bondModeIsChanging = false;
            if (activeElectronBonds.Count == 0)
            {
                CheckBondChangeSolutionForNextStep();
            }
        });
    }

    private void ReplaceElectronBondWithLinearBond(ElectronBond bond, int numConnectors)
    {
        // The linear bond takes its new connector count before it is shown again, and the electron
        // bond leaves activeElectronBonds.
        bond.bond.ChangeBondConfig(numConnectors);
        bond.gameObject.SetActive(false);
        activeElectronBonds.Remove(bond.bond.Id);
        bond.bond.gameObject.SetActive(true);
    }

    /// <summary>
    /// Finds a struct that contains both atoms; if several do, the last one in GetStructIds wins.
    /// If none does, FREE_DEFORM_ID is used. The deformation is computed on a fresh snapshot and
    /// the atoms are then animated to it.
    /// </summary>
    void BondChangeTranslation(LinearBond bond, bool expand, System.Action finished)
    {
        IAtom atom1 = bond.Atom1;
        IAtom atom2 = bond.Atom2;

        StructHandler strucHandler = GetComponent<StructHandler>();
        List<uint> structIds = strucHandler.GetStructIds();
        Option<uint> expandStructId = Option<uint>.None;

        for (int i = 0; i < structIds.Count; i++) {
            if (strucHandler.StructHasAtom(structIds[i], atom1.Id) && strucHandler.StructHasAtom(structIds[i], atom2.Id))
            {
                expandStructId = Option<uint>.Some(structIds[i]);
            }
        }

        uint expStructId = expandStructId.Match((v) => { return v; }, () => { return FREE_DEFORM_ID; });
        StructAndAtomState state = new StructAndAtomState(this, strucHandler);

        if (expand)
        {
            ExpandingBondChangeDeformation(expStructId, new List<uint> { bond.Id }, state);
        } else
        {
            ContractingBondChangeDeformation(expStructId, bond.Id, state);
        }
        UpdateAtomAndStructPositions(strucHandler, state, () =>
        {
            finished();
        });
    }

    /// <summary>
    /// World positions of all structs, keyed by struct id, as read from their transforms at the
    /// time of the call.
    /// </summary>
    private Dictionary<uint, Vector3> GetStructPositions()
    {
        StructHandler sh = GetComponent<StructHandler>();
        Dictionary<uint, Vector3> structPositions = new Dictionary<uint, Vector3>();
        List<uint> structIds = new List<uint>(sh.GetStructIds());
        for (int i = 0; i < structIds.Count; i++)
        {
            structPositions.Add(structIds[i], sh.GetStruct(structIds[i]).transform.position);
        }
        return structPositions;
    }

    private Dictionary<IAtom, Vector3> GetAllAtomPositions()
    {
        Dictionary<IAtom, Vector3> atomPositions = new Dictionary<IAtom, Vector3>();
        foreach (KeyValuePair<uint, IAtom> entry in idToIAtom)
        {
            atomPositions.Add(entry.Value, entry.Value.Transform.position);
        }
        return atomPositions;
    }

    private Tuple<Dictionary<IAtom, Vector3>, Dictionary<uint, Vector3>> GetAtomAndStructPositions(uint structId)
    {
        StructHandler sh = GetComponent<StructHandler>();
        Dictionary<IAtom, Vector3> atomPositions = new Dictionary<IAtom, Vector3>();

        sh.AtomIdsForStruct(structId).ExecSome((v) =>
        {
            for (int i = 0; i < v.Count; i++)
            {
                atomPositions.Add(idToIAtom[v[i]], idToIAtom[v[i]].Transform.position);
            }
        });

        return new Tuple<Dictionary<IAtom, Vector3>, Dictionary<uint, Vector3>>(atomPositions, GetStructPositions());
    }

    private Tuple<Dictionary<IAtom, Vector3>, Dictionary<uint, Vector3>> GetPosFromStructPos (uint structId, Dictionary<uint, Vector3> structPositons)
    {
        StructHandler sh = GetComponent<StructHandler>();
        Dictionary<IAtom, Vector3> atomPositions = new Dictionary<IAtom, Vector3>();

        sh.AtomIdsForStruct(structId).ExecSome((v) =>
        {
            if (structPositons.ContainsKey(structId))
            {
                for (int i = 0; i < v.Count; i++)
                {
                    atomPositions.Add(idToIAtom[v[i]], idToIAtom[v[i]].Transform.localPosition + structPositons[structId]);
                }
            } else
            {
                for (int i = 0; i < v.Count; i++)
                {
                    atomPositions.Add(idToIAtom[v[i]], idToIAtom[v[i]].Transform.position);
                }
            }
        });

        Dictionary<uint, Vector3> sPos = GetStructPositions();
        List<uint> structIds = sPos.Keys.ToList();

        for (int i = 0; i < structIds.Count; i++)
        {
            if (structPositons.ContainsKey(structIds[i]))
            {
                sPos[structIds[i]] = structPositons[structIds[i]];
            }

        }
        return new Tuple<Dictionary<IAtom, Vector3>, Dictionary<uint, Vector3>>(atomPositions, sPos);
    }

    /// <summary>
    /// If the bond lies in a real struct and free deformations are present, those are undone first
    /// and reapplied at the end, so they stay on top of their stack. Each bond is pushed with
    /// expanded false when its atoms are farther apart than electronBondDistance. Otherwise it is
    /// pushed with expanded true, and the structures are split on both sides of the bond's
    /// mid-plane.
    /// </summary>
    private void ExpandingBondChangeDeformation(uint expandStructId, List<uint> bondIds, StructAndAtomState state)
    {
        Option<List<uint>> freeDeformBondRevert = Option<List<uint>>.None;
        if (expandStructId != FREE_DEFORM_ID && structDeformationStacks.ContainsKey(FREE_DEFORM_ID) && structDeformationStacks[FREE_DEFORM_ID].Count > 0)
        {
            freeDeformBondRevert = Option<List<uint>>.Some(ClearDeformationStack(FREE_DEFORM_ID, structDeformationStacks[FREE_DEFORM_ID], state));
        }

        for (int i = 0; i < bondIds.Count; i++)
        {
            Vector3 electronsV1 = state.WorldAtomPos(idToBond[bondIds[i]].Atom1);
            Vector3 electronsV2 = state.WorldAtomPos(idToBond[bondIds[i]].Atom2);

            int localLateralExpansionIndex = (electronsV1 - electronsV2).magnitude > electronBondDistance ? 0 : 1;

            if (!structDeformationStacks.ContainsKey(expandStructId))
            {
                structDeformationStacks.Add(expandStructId, new Stack<Tuple<uint, Deformation>>());
            }

            Vector3 planeP = (electronsV1 + electronsV2) / 2.0f;
            Vector3 planeN = (electronsV1 - planeP).normalized;

            if (localLateralExpansionIndex != 0)
            {
                Deformation deform = new Deformation(new Tuple<IAtom, IAtom, Vector3>(idToBond[bondIds[i]].Atom1, idToBond[bondIds[i]].Atom2, planeN), true);
                structDeformationStacks[expandStructId].Push(new Tuple<uint, Deformation>(bondIds[i], deform));

                Vector3 side = planeN * (electronBondDistance / 2.0f);
                // Which side of the mid-plane a point is on; a point exactly on the plane counts
                // as -1. Example: atoms at (0,0,0) and (2,0,0) give planeP (1,0,0) and planeN
                // (-1,0,0). The first atom gets +1 and moves by (-1.45,0,0), the second gets -1
                // and ends at (3.45,0,0).
                Func<Vector3, int> sideFunc = (position) => { return Vector3.Dot(planeN, position - planeP) > 0 ? 1 : -1; };

                Dictionary<uint, Vector3> structPos = state.AllWorldStructPos();

                uint atomStruct1 = state.StructContainingAtom(idToBond[bondIds[i]].Atom1);
                uint atomStruct2 = state.StructContainingAtom(idToBond[bondIds[i]].Atom2);
                // When both atoms share a struct, that struct's atoms are split individually and
                // the struct is then left out of the whole-struct moves. Every other struct moves
                // as a unit to the side its position lies on.
                if (atomStruct1 == atomStruct2)
                {
                    Dictionary<IAtom, Vector3> atomPos = state.WorldAtomsPosStruct(atomStruct1);
                    List<IAtom> structAtoms = new List<IAtom>(atomPos.Keys);
                    for (int j = 0; j < structAtoms.Count; j++)
                    {
                        IAtom atom = structAtoms[j];
                        Vector3 sideTrans = sideFunc(atomPos[atom]) * side;
                        state.UpdateAtomWorldPos(atom, atomPos[atom] + sideTrans);
                    }
                    structPos.Remove(atomStruct1);
                }

                List<uint> structIds = new List<uint>(structPos.Keys);
                for (int j = 0; j < structIds.Count; j++)
                {
                    uint structId = structIds[j];
                    Vector3 sideTrans = sideFunc(structPos[structId]) * side;
                    state.UdpateStructWorldPos(structId, structPos[structId] + sideTrans);
                }
            }
            else
            {
                Deformation deform = new Deformation(new Tuple<IAtom, IAtom, Vector3>(idToBond[bondIds[i]].Atom1, idToBond[bondIds[i]].Atom2, planeN), false);
                structDeformationStacks[expandStructId].Push(new Tuple<uint, Deformation>(bondIds[i], deform));
            }
        }

        freeDeformBondRevert.ExecSome((v) =>
        {
            ExpandingBondChangeDeformation(FREE_DEFORM_ID, v, state);
        });
    }

    /// <summary>
    /// Reverts every stack in key order on one snapshot and then animates to the result. The stacks
    /// are left empty but their keys stay, and the returned bond ids are discarded, so nothing is
    /// reapplied.
    /// </summary>
    private void ClearDeformationStacks(System.Action finished)
    {
        if (structDeformationStacks.Count == 0)
        {
            finished();
            return;
        }
        StructHandler sh = GetComponent<StructHandler>();
        StructAndAtomState state = new StructAndAtomState(this, sh);

        int curIdIndex = 0;
        List<uint> structIds = new List<uint>(structDeformationStacks.Keys);
        RecursiveDeformationStacksClear(curIdIndex, structIds, state);
        UpdateAtomAndStructPositions(sh, state, () =>
        {
            finished();
        });
    }

    private void RecursiveDeformationStacksClear(int idIdx, List<uint> structIds, StructAndAtomState state)
    {
        ClearDeformationStack(structIds[idIdx], structDeformationStacks[structIds[idIdx]], state);
        ++idIdx;

        if (idIdx < structIds.Count)
        {
            RecursiveDeformationStacksClear(idIdx, structIds, state);
        }
    }

    /// <summary>
    /// Pops every entry, newest first, and reverts it. The returned bond ids are in push order
    /// (oldest first), so reapplying them keeps the original sequence.
    /// </summary>
    private List<uint> ClearDeformationStack(uint structId, Stack<Tuple<uint, Deformation>> stack, StructAndAtomState state)
    {
        List<uint> deformedBonds = new List<uint>();

        // The count is taken once, so the loop pops exactly the entries that were present when it
        // started.
        int stackCount = stack.Count;
        while (stackCount-- != 0)
        {
            Tuple<uint, Deformation> deformation = stack.Pop();
            deformation.Unpack(out uint bondId, out Deformation sDeformation);
            deformedBonds.Insert(0, bondId);
            RevertDeformation(sDeformation, state);
        }
        return deformedBonds;
    }

    /// <summary>
    /// Pops and reverts entries until the given bond's entry comes off, then reapplies the newer
    /// ones oldest first. The stack must exist and contain bondId, or Pop on an empty stack throws.
    /// Example: stack A, B, C with C on top; contracting B pops C and then B, and C is opened
    /// again.
    /// </summary>
    private void ContractingBondChangeDeformation(uint contractStructId, uint bondId, StructAndAtomState state)
    {
        Option<List<uint>> freeDeformBondRevert = Option<List<uint>>.None;
        if (contractStructId != FREE_DEFORM_ID && structDeformationStacks.ContainsKey(FREE_DEFORM_ID) && structDeformationStacks[FREE_DEFORM_ID].Count > 0)
        {
            freeDeformBondRevert = Option<List<uint>>.Some(ClearDeformationStack(FREE_DEFORM_ID, structDeformationStacks[FREE_DEFORM_ID], state));
        }

        Stack<Tuple<uint, Deformation>> stack = structDeformationStacks[contractStructId];
        List<uint> expandBonds = new List<uint>();
        uint curBondId;
        do
        {
            Deformation deform;
            stack.Pop().Unpack(out curBondId, out deform);

            RevertDeformation(deform, state);

            if (curBondId != bondId)
            {
                expandBonds.Insert(0, curBondId);
            }

        } while (curBondId != bondId);
        if (expandBonds.Count > 0)
        {
            ExpandingBondChangeDeformation(contractStructId, expandBonds, state);
        }

        freeDeformBondRevert.ExecSome((v) =>
        {
            ExpandingBondChangeDeformation(FREE_DEFORM_ID, v, state);
        });
    }

    /// <summary>
    /// Only atom transforms are animated, at speed 3. Struct moves reach the screen through the
    /// atoms' world positions, and UpdateBarycenters recomputes the struct centres once the atoms
    /// arrive.
    /// </summary>
    private void UpdateAtomAndStructPositions(StructHandler sh, StructAndAtomState state, Action finished)
    {
        Dictionary<IAtom, Vector3> atomPos = state.AllWorldAtomPos();
        List<Transform> atomsToMove = new List<Transform>();
        List<Vector3> atomPosToMove = new List<Vector3>();
        foreach (var entry in atomPos)
        {
            atomsToMove.Add(entry.Key.Transform);
            atomPosToMove.Add(entry.Value);
        }

        GetComponent<TransformationUtil>().Translate(atomPosToMove, 3.0f, atomsToMove, true,
            TransformationUtil.TransformationType.Atoms,
            () =>
            {
                sh.UpdateBarycenters();
                finished();
        });
    }

    /// <summary>
    /// Mirror of the expansion. The mid-plane is recomputed from the current, expanded positions,
    /// each atom or struct is tested with the stored normal, and the half distance is subtracted.
    /// Example: atoms at -1.45 and 3.45 have midpoint 1 and return to 0 and 2. Entries that were
    /// not expanded are left untouched.
    /// </summary>
    private void RevertDeformation(Deformation sDeformation, StructAndAtomState state)
    {
        if (sDeformation.expanded)
        {
            sDeformation.plane.Unpack(out IAtom atom1, out IAtom atom2, out Vector3 planeN);

            Vector3 planeP = (state.WorldAtomPos(atom1) + state.WorldAtomPos(atom2)) / 2.0f;
            Vector3 side = planeN * (electronBondDistance / 2.0f);
            Func<Vector3, int> sideFunc = (position) => { return Vector3.Dot(planeN, position - planeP) > 0 ? 1 : -1; };

            Dictionary<uint, Vector3> structPos = state.AllWorldStructPos();

            uint atomStruct1 = state.StructContainingAtom(atom1);
            uint atomStruct2 = state.StructContainingAtom(atom2);
            if (atomStruct1 == atomStruct2)
            {
                Dictionary<IAtom, Vector3> atomPos = state.WorldAtomsPosStruct(atomStruct1);
                List<IAtom> structAtoms = new List<IAtom>(atomPos.Keys);
                for (int j = 0; j < structAtoms.Count; j++)
                {
                    IAtom atom = structAtoms[j];
                    Vector3 sideTrans = sideFunc(atomPos[atom]) * side;
                    state.UpdateAtomWorldPos(atom, atomPos[atom] - sideTrans);
                }
                structPos.Remove(atomStruct1);
            }

            List<uint> structIds = new List<uint>(structPos.Keys);
            for (int j = 0; j < structIds.Count; j++)
            {
                uint structId = structIds[j];
                Vector3 sideTrans = sideFunc(structPos[structId]) * side;
                state.UdpateStructWorldPos(structId, structPos[structId] - sideTrans);
            }
        }
    }


    #region Web Communication


    /// <summary>
    /// Entering remote mode turns interaction off, closes open electron bonds and undoes a current
    /// bond-change step, then rewinds to state 0. Leaving remote mode replays the steps up to the
    /// first unsolved one, or returns to atom placement when the exercise has no steps.
    /// </summary>
    public void StateChanged(ConnectionStateHandler.ConnectionState oldState, ConnectionStateHandler.ConnectionState newState)
    {
        if (newState == ConnectionStateHandler.ConnectionState.remoteMode)
        {
            IMode = InteractionMode.None;
            Option<Data.ReactionStepContainer> cStep;
            if (ExerciseData.stateIndex < ExerciseData.stepTransformations.Count)
            {
                cStep = Option<Data.ReactionStepContainer>.Some(ExerciseData.stepTransformations[ExerciseData.stateIndex]);
            } else
            {
                cStep = Option<Data.ReactionStepContainer>.None;
            }

            var cleanupRequired = electronBondsExisted;
            electronBondsExisted = false;
            if (cleanupRequired)
            {
                CloseElectronBonds();
            }

            // The reverse bond-change step is applied only when electron bonds were open. The
            // rewind below is queued, so it waits in the single slot while this runs.
            cStep.Exec((cs) => 
            {
                cs.Match(translation => { }, rotation => { }, adjust => { }, (bondChange) =>
                {
                    if (cleanupRequired)
                    {
                        ClearDeformationStacks(() => {
                            ApplyStep(cs, false, () => { });
                        });
                    }
                });
            }, () => { });

            uiRoot.sequenceController.GreyoutAllItems(false);
            ExecuteSequenceAction(SequenceControlAction.BuildStopSequenceAction());
            // Goes through the queue, so it is dropped if a reset is in progress and runs once the
            // current command, if any, completes.
            QueueSequenceAction(SequenceControlAction.BuildPlaySequenceToAction(0, (bool finished) => { }));
        }
        else
        {
            if (oldState == ConnectionStateHandler.ConnectionState.remoteMode)
            {
                if (ExerciseData.stepTransformations.Count > 0)
                {
                    bool breakPoint = true;
                    uint gotoState = 0;
                    // gotoState becomes the number of leading solved steps, and breakPoint stays
                    // true only if every step is solved. Example: solved flags true, true, false,
                    // true give gotoState 2 and breakPoint false.
                    for (int i = 0; i < ExerciseData.stepTransformations.Count; i++)
                    {

                        if (breakPoint)
                        {
                            Data.ReactionStepContainer curStep = ExerciseData.stepTransformations[i];
                            if (curStep.Step.Solved)
                            {
                                gotoState = (uint)(i + 1);
                            }
                            breakPoint = breakPoint && curStep.Step.Solved;
                        }
                    }
                    // If every step is solved, nothing is replayed and the interaction mode stays
                    // as it was.
                    if (!breakPoint)
                    {
                        resettingExercise = true;
                        IMode = InteractionMode.None;
                        ExecuteSequenceAction(SequenceControlAction.BuildStopSequenceAction());
                        ExecuteSequenceAction(SequenceControlAction.BuildPlaySequenceToAction(gotoState, (bool finished) =>
                        {
                            IMode = ModePrevStep;
                            PeriodicCheckForSequenceControlActionInput = true;
                            resettingExercise = false;
                            uiRoot.sequenceController.GreyoutAllItems(true);
                            // Ungreys items 0 through gotoState inclusive; gotoState 2 unlocks
                            // items 0, 1 and 2.
                            for (int i = 0; i <= gotoState; i++)
                            {
                                uiRoot.sequenceController.GreyoutItem(i, false, false);
                            }
                        }));
                    }
                }
                else
                {
                    IMode = InteractionMode.AtomPlacement;
                }
            }
        }
    }

    #endregion

    /// <summary>
    /// Turns every open electron bond back into a linear bond with its current connector count and
    /// makes that bond non-interactive. The key list is copied first, because each replacement
    /// removes an entry from activeElectronBonds. The guard stays set for the whole loop.
    /// </summary>
    private void CloseElectronBonds()
    {
        bondModeIsChanging = true;
        var keys = new List<uint>(activeElectronBonds.Keys);
        for (int i = 0; i < keys.Count; i++)
        {
            var electronBond = activeElectronBonds[keys[i]];
            ReplaceElectronBondWithLinearBond(electronBond, electronBond.GetCurrentBondCount());
            electronBond.bond.Interactive = false;
        }
        bondModeIsChanging = false;
    }

    /// <summary>
    /// The finish particles start 2.5 s after this call, counted down in Update.
    /// </summary>
    public void LevelFinishParticletimerbefor()
    {
        timebeforison = true;
        timebeforParticalestart = 2.5f;
    }

    /// <summary>
    /// Shows the finish particles for 3 s; Update hides them when the timer runs out.
    /// </summary>
    public void LevelFinishParticleon()
    {
        gmparticel.SetActive(true);
        particeltimer = 3f;
    }

	public void LevelFinishParticleoff()
	{
		gmparticel.SetActive(false);
		particeltimer = 0f;
	}
}
