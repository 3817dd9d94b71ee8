namespace Data
{
    /// <summary>
    /// The electrons that each of a bond's two atoms holds in that bond after a change.
    /// </summary>
    public class ElectronChangeBondData
    {
        public ElectronChangeBondData(uint bondId, uint atom1Id, int atom1Change, uint atom2Id, int atom2Change)
        {
            BondId = bondId;
            Atom1Id = atom1Id;
            Atom1Change = atom1Change;
            Atom2Id = atom2Id;
            Atom2Change = atom2Change;
        }

        public uint BondId { get; private set; }
        public uint Atom1Id { get; private set; }
        public int Atom1Change { get; private set; }
        public uint Atom2Id { get; private set; }
        public int Atom2Change { get; private set; }
    }
}
