using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Data
{
    /// <summary>
    /// Representation of a reaction mechanism step that turns and stretches bonds about a pivot atom.
    /// </summary>
    public class AdjustStep : MotionStep
    {
        [JsonProperty]
        private List<BondAdjustmentData> adjustments = new List<BondAdjustmentData>();

        public AdjustStep()
        {
        }

        public AdjustStep(uint id) : base(id)
        {
        }

        public void AddAdjustment(uint pivot, uint toRotate, float scale, Quaternion rotation)
        {
            adjustments.Add(new BondAdjustmentData(pivot, toRotate, scale, rotation));
        }

        [JsonIgnore]
        public List<BondAdjustmentData> ForwardAdjustments
        {
            get { return new List<BondAdjustmentData>(adjustments); }
        }

        /// <summary>
        /// The inverse adjustments in reverse order: the opposite rotation and the reciprocal scale.
        /// </summary>
        [JsonIgnore]
        public List<BondAdjustmentData> ReverseAdjustments
        {
            get
            {
                List<BondAdjustmentData> reverse = new List<BondAdjustmentData>();
                for (int i = adjustments.Count - 1; i >= 0; i--)
                {
                    BondAdjustmentData a = adjustments[i];
                    reverse.Add(new BondAdjustmentData(a.Pivot, a.ToRotate, 1.0f / a.Scale, Quaternion.Inverse(a.Rotation)));
                }
                return reverse;
            }
        }
    }
}
