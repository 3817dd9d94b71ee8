/*
 * A slot in the molecule that takes one dropped Atom. On a drop or a removal it updates the
 * candidate recorded in its descriptor's wasAtom, asks game logic to save state, and hides or
 * shows its own renderer. While the slot is filled, Update holds the atom on the sink's position.
 * Finished plays particles in the descriptor's colour and, a tenth of a second later, calls
 * Finished on each connected atom that game logic maps to an object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Sink : MonoBehaviour, IAtom
{
    private AtomDescriptor    descriptor;
    private Atom              droppedAtom;
    private ParticleSystem    finishParticles;
    private Color             sinkColor;
    public  Color             SinkFillColor = new Color(1, 1, 1, 1);
    private GameLogic         gameLogic;
    private bool              init = false;
    private Renderer          internalRenderer;

    public Dictionary<AtomDescriptor, LinearBond> ConnectedAtoms { get { return descriptor.connectedAtoms; } }

    public bool               HasDependentAtom { get { return droppedAtom != null; } }

    public IAtom              DependentAtom { get { return droppedAtom; } }

    public Transform          Transform { get { return transform; } }

    public uint               Id { get { return descriptor.id; } }

    private void Start()
    {
        Init();
    }

    /// <summary>
    /// Runs its body once, so Dropped, Removed and the Descriptor setter find their components even
    /// when they run before Start.
    /// </summary>
    private void              Init()
    {
        if (init)
            return;
        init = true;
        finishParticles = GetComponent<ParticleSystem>();
        internalRenderer = GetComponent<Renderer>();
        gameLogic = UnityUtils.FindComponentInParents<GameLogic>(gameObject);
    }

    private void Update()
    {
        if (IsFull)
        {
            // The atom is snapped back once it is more than 0.01 units away, so it stays on the
            // sink while the slot is filled.
            if ((droppedAtom.Transform.position - Transform.position).magnitude > 0.01)
                droppedAtom.Transform.position = new Vector3(Transform.position.x, Transform.position.y, Transform.position.z);
        }
    }

    public void Dropped(Atom atom)
    {
        Init();
        droppedAtom = atom;
        // The atom becomes a sibling of the sink, not its child.
        atom.gameObject.transform.SetParent(gameObject.transform.parent);
        Data.BodyAtom atomData = new Data.BodyAtom();
        atomData.atype = Data.BodyAtom.BodyAtomType.AT_FILLED;
        atomData.chem = atom.Descriptor.chem;
        atomData.label = atom.Descriptor.label;
        // The recorded position is the sink's local position, not the atom's.
        Vector3 pos = new Vector3();
        pos.x = transform.localPosition.x;
        pos.y = transform.localPosition.y;
        pos.z = transform.localPosition.z;
        atomData.pos = pos;
        descriptor.wasAtom.candidate = atomData;
        gameLogic.SaveState();
        internalRenderer.enabled = false;
    }

    public void Removed(Atom atom)
    {
        Init();
        internalRenderer.enabled = true;
        droppedAtom = null;
        descriptor.wasAtom.candidate = null;
        gameLogic.SaveState();
    }

    /// <summary>
    /// Unlike Dropped and Removed, this does not call Init, so Init must already have run.
    /// </summary>
    public void Clear()
    {
        internalRenderer.enabled = true;
        // The field and the saved state are cleared before the atom is removed from the game.
        Atom a = droppedAtom;
        droppedAtom = null;
        descriptor.wasAtom.candidate = null;
        gameLogic.SaveState();
        if (a != null)
        {
            a.RemoveFromGame();
        }
    }

    public bool IsFull { get { return droppedAtom != null; } }

    public bool isCorrect
    {
        get
        {
            // An empty sink counts as correct only when it has no descriptor; a filled one is
            // correct when the atom's label matches the descriptor's.
            if (droppedAtom == null && descriptor != null)
                return false;
            else if (droppedAtom == null && descriptor == null)
                return true;
            else if (droppedAtom.Descriptor.label == descriptor.label)
                return true;
            else
                return false;
         }
    }

    public AtomDescriptor Descriptor { get { return descriptor; } set { Init(); descriptor = value; finishParticles.startColor = descriptor.color; } }

    public void Finished()
    {
        if (descriptor != null)
            finishParticles.Play();
        StartCoroutine(StartNeighbors());
    }

    private IEnumerator StartNeighbors()
    {
        yield return new WaitForSeconds(0.1f);
        if (descriptor == null)
            yield break;
        foreach (AtomDescriptor neighbor in descriptor.connectedAtoms.Keys)
        {
            if (gameLogic.AtomDescriptorToAtom.ContainsKey(neighbor))
                gameLogic.AtomDescriptorToAtom[neighbor].Finished();
        }
    }

    public Color SinkColor
    {
        get { return sinkColor;  }
        set { sinkColor = value; 
            Renderer r = GetComponent<Renderer>();
            // The renderer first gets its own material copy so the colours apply to it alone; the
            // fill is always SinkFillColor and the outline is the given colour.
            r.material = Instantiate(r.material);
            r.material.SetColor("_Color", SinkFillColor);
            r.material.SetColor("_OutlineColor", sinkColor);
        }
    }
}
