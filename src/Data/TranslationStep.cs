using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Data
{
    /// <summary>
    /// Representation of a reaction mechanism step that moves whole structures by a vector each.
    /// </summary>
    public class TranslationStep : ReactionStep
    {
        [JsonProperty]
        private Dictionary<uint, ExVec3> trafos = new Dictionary<uint, ExVec3>();

        [JsonProperty]
        public uint Id { get; private set; }

        [JsonProperty]
        public bool Unlocked { get; private set; }

        [JsonIgnore]
        public bool BondInteractionRequried { get { return false; } }

        /// <summary>
        /// Nothing is asked of the player, so the step counts as solved.
        /// </summary>
        [JsonIgnore]
        public bool Solved { get { return true; } }

        [JsonProperty]
        public float Speed;

        public TranslationStep()
        {
        }

        public TranslationStep(uint id)
        {
            Id = id;
        }

        public void AddTrafo(uint structId, Vector3 translation)
        {
            trafos[structId] = new ExVec3(translation);
        }

        [JsonIgnore]
        public Dictionary<uint, Vector3> ForwardTrafos
        {
            get { return UnityUtils.MapDictionary(trafos, (uint id, ExVec3 v) => v.toVector3()); }
        }

        /// <summary>
        /// The opposite vectors, which move each structure back.
        /// </summary>
        [JsonIgnore]
        public Dictionary<uint, Vector3> ReverseTrafos
        {
            get { return UnityUtils.MapDictionary(trafos, (uint id, ExVec3 v) => -v.toVector3()); }
        }

        public void Reset()
        {
            Unlocked = false;
        }
    }
}
