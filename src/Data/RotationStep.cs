using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Data
{
    /// <summary>
    /// Representation of a reaction mechanism step that turns whole structures about their centres.
    /// </summary>
    public class RotationStep : ReactionStep
    {
        [JsonProperty]
        private Dictionary<uint, ExVec4> trafos = new Dictionary<uint, ExVec4>();

        [JsonProperty]
        public uint Id { get; private set; }

        [JsonProperty]
        public bool Unlocked { get; private set; }

        [JsonIgnore]
        public bool BondInteractionRequried { get { return false; } }

        [JsonIgnore]
        public bool Solved { get { return true; } }

        [JsonProperty]
        public float Speed;

        public RotationStep()
        {
        }

        public RotationStep(uint id)
        {
            Id = id;
        }

        public void AddTrafo(uint structId, Quaternion rotation)
        {
            trafos[structId] = new ExVec4(rotation);
        }

        [JsonIgnore]
        public Dictionary<uint, Quaternion> ForwardTrafos
        {
            get { return UnityUtils.MapDictionary(trafos, (uint id, ExVec4 q) => q.toQuaternion()); }
        }

        /// <summary>
        /// The inverse rotations, which turn each structure back.
        /// </summary>
        [JsonIgnore]
        public Dictionary<uint, Quaternion> ReverseTrafos
        {
            get { return UnityUtils.MapDictionary(trafos, (uint id, ExVec4 q) => Quaternion.Inverse(q.toQuaternion())); }
        }

        public void Reset()
        {
            Unlocked = false;
        }
    }
}
