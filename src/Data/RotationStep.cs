using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Data
{
    /// <summary>
    /// Representation of a reaction mechanism step that turns whole structures about their centres.
    /// </summary>
    public class RotationStep : MotionStep
    {
        [JsonProperty]
        private Dictionary<uint, ExVec4> trafos = new Dictionary<uint, ExVec4>();

        public RotationStep()
        {
        }

        public RotationStep(uint id) : base(id)
        {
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
    }
}
