/*
 * Wraps exactly one step of one of the four kinds; each public constructor sets Type and the one
 * matching field, and the private constructor is used by JSON deserialization. Map switches on
 * Type, and Step, Match and Reset are all built on top of it.
 */
using System;
using Newtonsoft.Json;

namespace Data
{
    /// <summary>
    /// Holds one reaction step of any of the four kinds and dispatches on its kind.
    /// </summary>
    public class ReactionStepContainer
    {
        /// <summary>
        /// Without a string enum converter, Newtonsoft stores these as integers, so reordering the
        /// members changes the meaning of saved data.
        /// </summary>
        public enum StepType
        {
            Translation,
            Rotation,
            Adjust,
            BondConfigChange
        }

        [JsonProperty]
        public StepType Type { get; private set; }

        /// <summary>
        /// Only the field matching Type is set by the constructors; the other three stay null.
        /// </summary>
        [JsonProperty]
        private TranslationStep translation;
        [JsonProperty]
        private RotationStep rotation;
        [JsonProperty]
        private AdjustStep adjust;
        [JsonProperty]
        private BondChangeStep bondChange;

        [JsonConstructor]
        private ReactionStepContainer()
        {
        }

        public ReactionStepContainer(TranslationStep step)
        {
            Type = StepType.Translation;
            translation = step;
        }

        public ReactionStepContainer(RotationStep step)
        {
            Type = StepType.Rotation;
            rotation = step;
        }

        public ReactionStepContainer(AdjustStep step)
        {
            Type = StepType.Adjust;
            adjust = step;
        }

        public ReactionStepContainer(BondChangeStep step)
        {
            Type = StepType.BondConfigChange;
            bondChange = step;
        }

        [JsonIgnore]
        public ReactionStep Step
        {
            // Each identity function turns its concrete step into the common ReactionStep type.
            get { return Map<ReactionStep>(t => t, r => r, a => a, b => b); }
        }

        public R Map<R>(Func<TranslationStep, R> translationStep, Func<RotationStep, R> rotationStep, Func<AdjustStep, R> adjustStep, Func<BondChangeStep, R> bondChangeStep)
        {
            switch (Type)
            {
                case StepType.Translation:
                    return translationStep(translation);
                case StepType.Rotation:
                    return rotationStep(rotation);
                case StepType.Adjust:
                    return adjustStep(adjust);
                // The default branch also takes any Type outside the four members, for example an
                // integer 7 read from JSON, and sends it to the bond change function.
                default:
                    return bondChangeStep(bondChange);
            }
        }

        public void Match(Action<TranslationStep> translationStep, Action<RotationStep> rotationStep, Action<AdjustStep> adjustStep, Action<BondChangeStep> bondChangeStep)
        {
            // The bool results only let the actions go through Map; they are discarded.
            Map<bool>(t => { translationStep(t); return true; }, r => { rotationStep(r); return true; },
                a => { adjustStep(a); return true; }, b => { bondChangeStep(b); return true; });
        }

        public void Reset()
        {
            Step.Reset();
        }
    }
}
