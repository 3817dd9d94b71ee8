/*
 * Declares a reaction step's id, unlock and solved status, and a Reset operation.
 */
namespace Data
{
    public interface ReactionStep
    {
        uint Id { get; }
        bool Unlocked { get; }
        bool BondInteractionRequried {
            get; 
        }
        bool Solved {
            get; 
        }
        void Reset();
    }
}
