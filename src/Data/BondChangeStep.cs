/*
 * Records one mechanism step as electron changes per bond, in two maps keyed by bond id and then
 * atom id: one holds each atom's value before the step and one holds it after. AddChange writes to
 * both maps, while ForwardChanges reads the after map and ReverseChanges reads the before map,
 * turning each bond into an ElectronChangeBondData. The step also tracks whether it is locked and
 * solved, and Reset returns Solved to the value last given to InitSolved. Fields marked
 * JsonProperty, private ones included, are written to and restored from JSON.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Data
{
    /// <summary>
    /// Representation of a reaction mechanism single step, where bonds are changed.
    /// </summary>
    public class BondChangeStep : ReactionStep
    {
        [JsonProperty]
        public Dictionary<uint, List<uint>> ForwardStructures;
        [JsonProperty]
        public Dictionary<uint, List<uint>> ReverseStructures;

        /// <summary>
        /// Bond id to atom id to that atom's value before the step; ReverseChanges reads this map,
        /// so the reverse of a step restores these values.
        /// </summary>
        [JsonProperty]
        private Dictionary<uint, Dictionary<uint, int>> forwardBefore;

        [JsonProperty]
        private Dictionary<uint, Dictionary<uint, int>> forwardAfter;

        [JsonProperty]
        public uint Id { get; private set; }

        [JsonProperty]
        public bool Unlocked { get; private set; }
        [JsonIgnore]
        public bool BondInteractionRequried { get { return true; } }

        [JsonProperty]
        public bool Solved { get; set; }

        [JsonProperty]
        public float Speed;

        [JsonProperty]
        private bool DefaultSolved { get; set; }

        /// <summary>
        /// Only InitSolved sets DefaultSolved. Without it DefaultSolved stays false, so Reset sets
        /// Solved to false even though the id constructor starts Solved at true.
        /// </summary>
        public void InitSolved(bool solved)
        {
            this.DefaultSolved = solved;
            this.Solved = solved;
        }

        /// <summary>
        /// Leaves every dictionary null. AddChange and both change properties need them to be set
        /// before use.
        /// </summary>
        public BondChangeStep()
        {
        }

        /// <summary>
        /// Constructor to create a new BondChangeStep with empty change dictionaries.
        /// </summary>
        /// <param name="id">ReactionStep id.</param>
        public BondChangeStep(uint id)
        {
            Id = id;

            forwardBefore = new Dictionary<uint, Dictionary<uint, int>>();
            forwardAfter = new Dictionary<uint, Dictionary<uint, int>>();
            ForwardStructures = new Dictionary<uint, List<uint>>();
            ReverseStructures = new Dictionary<uint, List<uint>>();

            Unlocked = false;
            Solved = true;
        }

        /// <summary>
        /// Reset the solved state to its default and lock the step.
        /// </summary>
        public void Reset()
        {
            Solved = DefaultSolved;
            Unlocked = false;
        }

        /// <summary>
        /// Adds an electron bond change to the before and after change dictionaries.
        /// </summary>
        public void AddChange(uint bondId, uint atom1Id, int atom1before, int atom1after, uint atom2Id, int atom2before, int atom2after)
        {
            if (!forwardBefore.ContainsKey(bondId))
            {
                forwardBefore.Add(bondId, new Dictionary<uint, int>());
            }
            // Dictionary.Add throws if the atom id is already present for this bond. A bond
            // therefore takes each atom only once, and passing the same id for atom1 and atom2
            // throws.
            forwardBefore[bondId].Add(atom1Id, atom1before);
            forwardBefore[bondId].Add(atom2Id, atom2before);

            if (!forwardAfter.ContainsKey(bondId))
            {
                forwardAfter.Add(bondId, new Dictionary<uint, int>());
            }
            forwardAfter[bondId].Add(atom1Id, atom1after);
            forwardAfter[bondId].Add(atom2Id, atom2after);
        }

        [JsonIgnore]
        public Dictionary<uint, ElectronChangeBondData> ForwardChanges
        {
            get
            {
                // Builds a new dictionary on each get, so edits to the result do not change the
                // step.
                var forwardChanges = new Dictionary<uint, ElectronChangeBondData>();

                foreach (var entry in this.forwardAfter)
                {
                    var bond = entry.Value;
                    var keys = new List<uint>(bond.Keys);

                    // Uses the first two keys of the bond's inner map. For example, AddChange(5,
                    // 1, 2, 0, 2, 2, 0) stores {1:0, 2:0} under bond 5, which gives (5, 1, 0, 2,
                    // 0). Any further atoms added to the same bond are ignored here.
                    forwardChanges.Add(entry.Key,
                                       new ElectronChangeBondData(entry.Key,
                                                                  keys[0], bond[keys[0]],
                                                                  keys[1], bond[keys[1]])
                    );
                }
                return forwardChanges;
            }
        }

        [JsonIgnore]
        public Dictionary<uint, ElectronChangeBondData> ReverseChanges
        {
            get
            {
                var reverseChanges = new Dictionary<uint, ElectronChangeBondData>();

                foreach (var entry in this.forwardBefore)
                {
                    Dictionary<uint, int> bond = entry.Value;
                    var keys = new List<uint>(bond.Keys);

                    reverseChanges.Add(entry.Key,
                                       new ElectronChangeBondData(entry.Key,
                                                                  keys[0], bond[keys[0]],
                                                                  keys[1], bond[keys[1]])
                    );
                }
                return reverseChanges;
            }
        }
    }
}
