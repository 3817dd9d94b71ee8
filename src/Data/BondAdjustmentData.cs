using Newtonsoft.Json;
using UnityEngine;

namespace Data
{
    /// <summary>
    /// One bond adjustment: the atom ToRotate moves about the atom Pivot by Rotation, its distance scaled by Scale.
    /// </summary>
    public class BondAdjustmentData
    {
        [JsonProperty]
        public uint Pivot { get; private set; }

        [JsonProperty]
        public uint ToRotate { get; private set; }

        [JsonProperty]
        public float Scale { get; private set; }

        [JsonProperty]
        private ExVec4 rotation;

        [JsonConstructor]
        private BondAdjustmentData()
        {
        }

        public BondAdjustmentData(uint pivot, uint toRotate, float scale, Quaternion rotation)
        {
            Pivot = pivot;
            ToRotate = toRotate;
            Scale = scale;
            this.rotation = new ExVec4(rotation);
        }

        [JsonIgnore]
        public Quaternion Rotation
        {
            get { return rotation.toQuaternion(); }
        }
    }
}
