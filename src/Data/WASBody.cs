using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Data
{
    /// <summary>
    /// Representation of a single chemical molecule.
    /// </summary>
    public class WASBody
    {
        public uint id { get; set; }
        public string name { get; set; }

        public List<BodyAtom> atoms { get; set; }
        public List<BodyBond> bonds { get; set; }

        /// <summary>
        /// Lists start empty rather than null, so callers can add or iterate at once.
        /// </summary>
        public WASBody()
        {
            atoms = new List<BodyAtom>();
            bonds = new List<BodyBond>();
        }
    }

    /// <summary>
    /// Represents all possibles bond changes of an exercise
    /// </summary>
    public class WASCandidates
    {
        public List<CandAtom> catoms { get; set; }

        /// <summary>
        /// Starts empty rather than null, so an exercise with no candidates gives an empty list.
        /// </summary>
        public WASCandidates()
        {
            catoms = new List<CandAtom>();
        }
    }
}
