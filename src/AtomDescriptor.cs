/*
 * Describes one atom (name, color, radius, sink flag and bonds) on top of a Data.BodyAtom,
 * wasAtom. The chem, label, id and position properties read and write straight through to wasAtom.
 * Constructors either copy another descriptor or build from a BodyAtom, using the element template
 * whose key matches its label.
 */
using UnityEngine;
using System.Collections.Generic;

public class AtomDescriptor
{
    public string name;
    public Color color;
    public float radius;

    public Data.BodyAtom wasAtom;

    public Dictionary<AtomDescriptor, LinearBond> connectedAtoms
        = new Dictionary<AtomDescriptor, LinearBond>();

    public bool isSink;

    public AtomDescriptor()
    {
        // Gives the chained constructors a BodyAtom to write into, so the pass-through properties
        // have a target.
        wasAtom = new Data.BodyAtom();
        wasAtom.pos = Vector3.zero;
    }

    public AtomDescriptor(AtomDescriptor copy) : this()
    {
        Copy(copy);
    }

    public AtomDescriptor(Data.BodyAtom atom) : this()
    {
        // Template values are written into the fresh BodyAtom from this(). Replacing wasAtom on
        // the next line discards chem, label, id and position, so only name, color and isSink
        // survive.
        if (Elements.Instance.ElementDescriptorMap.ContainsKey(atom.label))
        {
            Copy(Elements.Instance.ElementDescriptorMap[atom.label]);
        }

        wasAtom = atom;
        isSink = atom.atype == Data.BodyAtom.BodyAtomType.AT_SLOT;
    }

    /// <summary>
    /// This constructor does not chain to this(), so wasAtom is not set here.
    /// </summary>
    public AtomDescriptor(string name, Color color, float radius, bool isSink)
    {
        this.name = name;
        this.color = color;
        this.radius = radius;
        this.isSink = isSink;
    }

    /// <summary>
    /// radius and connectedAtoms are not copied.
    /// </summary>
    private void Copy(AtomDescriptor copy)
    {
        wasAtom = new Data.BodyAtom();
        wasAtom.pos = Vector3.zero;

        name = copy.name;
        color = copy.color;
        chem = copy.chem;
        label = copy.label;
        id = copy.id;
        position = copy.position;
        isSink = copy.isSink;
    }

    public override string ToString()
    {
        return name;
    }

    public string chem
    {
        get { return wasAtom.chem; }
        set { wasAtom.chem = value; }
    }

    public string label
    {
        get { return wasAtom.label; }
        set { wasAtom.label = value; }
    }

    public uint id
    {
        get { return wasAtom.id; }
        set { wasAtom.id = value; }
    }

    public Vector3 position
    {
        get
        {
            // Copies the components, so the caller and wasAtom never share one vector.
            return new Vector3(wasAtom.pos.x, wasAtom.pos.y, wasAtom.pos.z);
        }
        set
        {
            wasAtom.pos = new Vector3(value.x, value.y, value.z);
        }
    }
}
