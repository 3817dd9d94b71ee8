using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Data
{
    /// <summary>
    /// Representation of a reaction mechanism step that moves whole structures by a vector each.
    /// </summary>
    public class TranslationStep : MotionStep
    {
        [JsonProperty]
        private Dictionary<uint, ExVec3> trafos = new Dictionary<uint, ExVec3>();

        public TranslationStep()
        {
        }

        public TranslationStep(uint id) : base(id)
        {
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
    }
}
