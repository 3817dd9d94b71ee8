/*
 * Touch target that forwards each touch to its ElectronBond's CreateBond.
 */
using UnityEngine;

public class ElectronBondCreateBtn : MonoBehaviour, ITouchable
{
    public ElectronBond ec;

    private void Start()
    {
    }

    private void Update()
    {
    }

    public void Touched()
    {
        ec.CreateBond();
    }
}
