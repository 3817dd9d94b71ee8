using System.Collections.Generic;
using UnityEngine;
using System.Linq;

/// <summary>
/// This class is used to group atoms to "structs". It is only stored the information about what atom should be in what struct
/// The actual creation of the structs is done from the GameLogic script when the GenerateAtoms is called
/// </summary>
public class StructHandler : MonoBehaviour
{

    #region Inspector Members

    public Transform StructContainer;

    #endregion


    #region Private members

    private Dictionary<uint, GameObject> structs = new Dictionary<uint, GameObject>();

    // structID (Hardcoded) -> atomID (Dynamic)
    private Dictionary<uint, List<uint>> structToAtomId = new Dictionary<uint, List<uint>>();

    #endregion

    #region Private Classes

    /// <summary>
    /// Used by RecursiveAtomCollector to find all atom belonging to single struct
    /// </summary>
    private struct StructGenerationData
    {
        public List<Transform> collectedTransforms;
        public HashSet<uint> collectedAtoms;
        public HashSet<uint> collectedBonds;
        //Used as barycenter for struct position
        public Vector3 posSum;
        public int numOfPos;

        public StructGenerationData(Vector3 initPosSum)
        {
            posSum = initPosSum;
            numOfPos = 0;
            collectedTransforms = new List<Transform>();
            collectedAtoms = new HashSet<uint>();
            collectedBonds = new HashSet<uint>();
        }
    };

    #endregion



    // Use this for initialization
    void Start()
    {

    }


    #region Public Functions


    /// <summary>
    /// Groups the given atoms into the struct with this id, reusing its root if the id is already
    /// known. Only atoms reachable through bonds from a listed atom, and themselves listed, are
    /// collected, and unknown ids are skipped.
    /// </summary>
    public void AddStruct(uint id, List<uint> atomIds)
    {
        GameLogic gameLogic = gameObject.GetComponent<GameLogic>();

        GameObject structRoot = null;
        //Take care of finding existing struct (testing use) or creating new struct container transform
        if (structs.ContainsKey(id))
        {
            structRoot = structs[id];
        }
        else
        {
            structRoot = Instantiate(StructContainer).gameObject;
            structRoot.name = "Struct_" + id;
            //Struct roots shouldn't have a parent, but grouping them to "heavensGate" aka GameEngine
            structRoot.transform.parent = gameLogic.transform;
        }

        // Starts from a zero sum so the barycenter is the plain average of the collected atom
        // positions.
        StructGenerationData generationData = new StructGenerationData(new Vector3(0, 0, 0));

        // Each atom id seeds a traversal only if no earlier traversal reached it, so a struct
        // split into several bonded pieces still gets all of them while shared atoms are counted
        // once.
        foreach (uint atomId in atomIds)
        {
            //Only collect atoms that haven't already been collected
            if (!generationData.collectedAtoms.Contains(atomId) && gameLogic.IdToIAtom.ContainsKey(atomId))
            {
                RecursiveAtomCollector(gameLogic.IdToIAtom[atomId], atomIds, ref generationData);
            }
        }

        //Update struct root to actual barycenter of collected atoms
        if (generationData.numOfPos != 0)
        {
            // Example: atoms at (0,0,0) and (2,4,0) give a root at (1,2,0).
            structRoot.transform.position = generationData.posSum / (float)generationData.numOfPos;
        }

        //Add all found atoms as child of the struct
        for (int i = 0; i < generationData.collectedTransforms.Count; ++i)
        {
            generationData.collectedTransforms[i].transform.SetParent(structRoot.transform, true);
        }

        structs[id] = structRoot;
        // Stores the caller's list itself, not a copy, so later changes to that list show up in
        // StructHasAtom and AtomIdsForStruct.
        structToAtomId[id] = atomIds;
    }

    //Fix the barycenters that were overwritten because of animation.
    public void UpdateBarycenters()
    {
        List<Transform> structContents = new List<Transform>();
        int numOfPos;
        Vector3 posSum = Vector3.zero;

        // Roots without children are left untouched.
        foreach (var it in structs)
        {
            numOfPos = 0;
            structContents.Clear();
            posSum = Vector3.zero;
            foreach (Transform child in it.Value.transform)
            {
                structContents.Add(child);
                // An atom dropped into a slot does not count on its own: its slot counts, as in AddStruct.
                Atom dropped = child.GetComponent<Atom>();
                if (dropped != null && dropped.Sink != null)
                {
                    continue;
                }
                ++numOfPos;
                posSum += child.transform.position;
            }
            if (numOfPos > 0)
            {
                for (int i = 0; i < structContents.Count; ++i)
                {
                    structContents[i].SetParent(it.Value.transform.parent, true);
                }
                it.Value.transform.position = posSum / (float)numOfPos;
                for (int i = 0; i < structContents.Count; ++i)
                {
                    structContents[i].SetParent(it.Value.transform, true);
                }
            }
        }
    }


    public List<uint> GetStructIds()
    {
        return new List<uint>(structs.Keys);
    }

    /// <summary>
    /// Returns null for an unknown id.
    /// </summary>
    public GameObject GetStruct(uint id)
    {
        if (structs.ContainsKey(id))
        {
            return structs[id];
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Checks if a struct contains an atom id
    /// </summary>
    public bool StructHasAtom(uint structId, uint atomId)
    {
        bool contains = false;
        for(int i = 0; i < structToAtomId[structId].Count; ++i)
        {
            if(structToAtomId[structId][i] == atomId)
            {
                contains = true;
            }
        }
        return contains;
    }

    /// <summary>
    /// Returns structID for given atom. Atom should always belong to some struct
    /// </summary>
    public uint FindStructForAtom(uint atomId)
    {
        uint structId = 0;
        foreach(var it in structs)
        {
            if (StructHasAtom(it.Key, atomId))
            {
                structId = it.Key;
            }
        }
        return structId;
    }

    /// <summary>
    /// Returns a copy of the stored ids, so the caller cannot change the struct's membership
    /// through it.
    /// </summary>
    public Option<List<uint>> AtomIdsForStruct(uint structId)
    {
        Option<List<uint>> ret;

        if (structToAtomId.ContainsKey(structId))
        {
            ret = Option<List<uint>>.Some(new List<uint>(structToAtomId[structId]));
        }
        else
        {
            ret = Option<List<uint>>.None;
        }
        return ret;
    }

    #endregion


    #region Private Functions


    /// <summary>
    /// Collects all atoms and bonds of a structure by iterating from a root atom and recursively jumping to connected atoms.
    /// </summary>
    /// <param name="rootAtom">Starting point</param>
    /// <param name="structAtomIds">List of atom ids to check for</param>
    /// <param name="structData">Used to retrieve all information about the struct that was collected. </param>
    private void RecursiveAtomCollector(IAtom rootAtom, List<uint> structAtomIds, ref StructGenerationData structData)
    {
        GameLogic gameLogic = gameObject.GetComponent<GameLogic>();

        
        structData.collectedTransforms.Add(rootAtom.Transform);
        structData.collectedAtoms.Add(rootAtom.Descriptor.id);
        structData.posSum += rootAtom.Transform.position;
        ++structData.numOfPos;

        //Dependent atoms are probably not included in the connected atom list. So add them explicitly
        if (rootAtom.HasDependentAtom)
        {
            structData.collectedTransforms.Add(rootAtom.DependentAtom.Transform);
        }

        //Recursively jump to connected atoms
        foreach (LinearBond bond in rootAtom.ConnectedAtoms.Values)
        {
            // A bond holds both ends, so the neighbour is whichever end is not the current atom.
            AtomDescriptor nextAtom = (bond.Atom1Desc.id == rootAtom.Descriptor.id) ? bond.Atom2Desc : bond.Atom1Desc;
            // Bonds to atoms outside this struct's list are not followed, which keeps a struct
            // from spreading into a bonded neighbour.
            if (structAtomIds.Contains(nextAtom.id))
            {
                if (!structData.collectedBonds.Contains(bond.Id))
                {
                    structData.collectedBonds.Add(bond.Id);
                }
                if (!structData.collectedAtoms.Contains(nextAtom.id) && gameLogic.IdToIAtom.ContainsKey(nextAtom.id))
                {
                    RecursiveAtomCollector(gameLogic.IdToIAtom[nextAtom.id], structAtomIds, ref structData);
                }
            }
        }
    }


    /// <summary>
    /// Uses the given structures to regroup all atoms to structs.
    /// The structToAtomId which is used by some helper functions is updated in the AddStruct function
    /// </summary>
    public void UpdateStructConfiguration(Dictionary<uint, List<uint>> structures)
    {
        //structToAtomID is cleared of atoms because they will be regathered. Struct IDs are conserved
        foreach(var it in structToAtomId)
        {
            it.Value.Clear();
        }

        // The atoms leave their roots first, so that moving a root to its new barycenter leaves them in place.
        foreach (GameObject root in structs.Values)
        {
            List<Transform> children = new List<Transform>();
            foreach (Transform child in root.transform)
            {
                children.Add(child);
            }
            foreach (Transform child in children)
            {
                child.SetParent(root.transform.parent, true);
            }
        }

        

        foreach(KeyValuePair<uint, List<uint>> kvp in structures)
        {
            // Copies each list so the caller's dictionary is not aliased by structToAtomId.
            List<uint> lst = new List<uint>();
            for(int i = 0; i < structures[kvp.Key].Count; i++)
            {
                lst.Add(structures[kvp.Key][i]);
            }
            AddStruct(kvp.Key, lst);
        }
    }

    #endregion
}
