/// <summary>
/// A descriptor for a candidate atom that adds a remaining-atom count and a candidate. The copy
/// constructor carries over the count but leaves candidate unset.
/// </summary>
public class AtomCandidateDescriptor : AtomDescriptor
{
    public int numberOfAtomsLeft;

    public Data.CandAtom candidate;

    public AtomCandidateDescriptor() : base()
    {
    }

    public AtomCandidateDescriptor(AtomCandidateDescriptor copy) : base(copy)
    {
        numberOfAtomsLeft = copy.numberOfAtomsLeft;
    }

    public AtomCandidateDescriptor(AtomDescriptor copy)
    : base(copy)
    {}

    public AtomCandidateDescriptor(Data.BodyAtom atom) : base(atom)
    {
    }
}
