using Newtonsoft.Json;

namespace Data
{
    /// <summary>
    /// A reaction step that only moves atoms: nothing is asked of the player, so it counts as solved.
    /// </summary>
    public abstract class MotionStep : ReactionStep
    {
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

        protected MotionStep()
        {
        }

        protected MotionStep(uint id)
        {
            Id = id;
        }

        public void Reset()
        {
            Unlocked = false;
        }
    }
}
