/*
 * Contract for an atom that exposes its transform, descriptor, id, an optional dependent atom and
 * its bonds.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IAtom
{
    Transform Transform { get; }
    AtomDescriptor Descriptor { get; }
    /// <summary>
    /// Keyed by descriptor, so it holds at most one bond per descriptor.
    /// </summary>
    Dictionary<AtomDescriptor, LinearBond> ConnectedAtoms { get; }

    uint Id { get; }
    bool HasDependentAtom { get; }
    IAtom DependentAtom { get; }

}
