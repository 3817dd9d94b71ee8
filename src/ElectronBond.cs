/*
 * Places a bond's electrons into six slots, three per atom, and keeps the bond widget midway
 * between the two atoms, facing the camera. SetBond must run before Setup, Clear or
 * CreateElectron, since it supplies the bond, the atoms and the shared queue of spare electrons.
 * Setup fills slots from the bond's electron counts. Clear deactivates every placed electron and
 * returns it to that queue. A touch passes CreateBond the number of electron pairs on
 * GameLogic.PlaceLinearBond.
 */
using UnityEngine;
using System.Collections.Generic;

using LanguageExt;

public class ElectronBond : MonoBehaviour
{
    public ElectronSink A1E1;
    public ElectronSink A1E2;
    public ElectronSink A1E3;
    public ElectronSink A2E1;
    public ElectronSink A2E2;
    public ElectronSink A2E3;

    public LinearBond bond;

    public GameLogic gameLogic;

    /// <summary>
    /// Shared by all bonds, so every newly instantiated electron gets a distinct Id.
    /// </summary>
    private static uint electronIdCount = 0;

    public Electron electronPrefab;

    private IAtom atom1;
    private IAtom atom2;

    public IAtom Atom1
    {
        get { return atom1; }
    }

    public IAtom Atom2
    {
        get { return atom2; }
    }

    public AtomDescriptor Atom1Desc
    {
        get { return atom1.Descriptor; }
    }

    public AtomDescriptor Atom2Desc
    {
        get { return atom2.Descriptor; }
    }

    private Queue<Electron> freeElectrons;

    private void Start()
    {
        reactToTouch = false;
    }

    private bool reactToTouch = false;
    private uint lastTouchActiveCount = 0;
    private uint initialTouchActiveCount = 0;

    private void Update()
    {
        Vector3 viewDir = Camera.main.transform.position - transform.position;
        Vector3 direction = atom2.Transform.position - atom1.Transform.position;
        transform.rotation = Quaternion.LookRotation(direction, viewDir.normalized);

        transform.position = (atom1.Transform.position + atom2.Transform.position) / 2f;

        // Touches arriving before reactToTouch is set only bump initialTouchActiveCount. Update
        // copies that count over, and it sets the flag in the first frame that sees no new touch.
        // With no early touches the first Update sets it. Nothing here clears it again.
        if (lastTouchActiveCount == initialTouchActiveCount) {
            reactToTouch = true;
        } else {
            lastTouchActiveCount = initialTouchActiveCount;
        }
    }

    public void CreateBond()
    {
        if (reactToTouch) {
            gameLogic.PlaceLinearBond(this, GetCurrentBondCount());
        } else {
            initialTouchActiveCount++;
        }
    }

    public int GetCurrentBondCount()
    {
        // Pairs need one electron from each side, so 3 filled slots on atom 1 and 2 on atom 2 give
        // a count of 2.
        return Mathf.Min(getNumElectrons(true), getNumElectrons(false));
    }

    public void SetBond(LinearBond bond, Queue<Electron> freeElectrons)
    {
        this.bond = bond;

        atom1 = bond.Atom1;
        atom2 = bond.Atom2;

        transform.position = (atom1.Transform.position + atom2.Transform.position) / 2f;
        Vector3 direction = atom2.Transform.position - atom1.Transform.position;
        transform.localRotation = Quaternion.LookRotation(direction);

        // This queue is owned by the caller and may be shared. CreateElectron takes from it and
        // ClearSlot puts back into it.
        this.freeElectrons = freeElectrons;
    }

    public void Setup()
    {
        // Setup according to bond.

        SetupElectrons(true, bond.ElectronsAtom1);
        SetupElectrons(false, bond.ElectronsAtom2);
    }

    private void ClearSlot(ElectronSink es)
    {
        es.Electron.ExecSome(electron =>
        {
            // Clears the slot, then hides the electron and pools it for reuse.
            es.Removed(electron);
            electron.gameObject.SetActive(false);
            freeElectrons.Enqueue(electron);
        });
    }

    public void Clear()
    {
        ClearSlot(A1E1);
        ClearSlot(A1E2);
        ClearSlot(A1E3);
        ClearSlot(A2E1);
        ClearSlot(A2E2);
        ClearSlot(A2E3);
    }

    private void SetupElectrons(bool atom1, int numElectrons)
    {
        // One electron goes in the middle slot, two go in the outer slots, and three fill all of
        // them. Any other count places nothing.
        switch (numElectrons)
        {
            case 0:
                break;
            case 1:
                CreateElectron(atom1 ? A1E2 : A2E2);
                break;
            case 2:
                CreateElectron(atom1 ? A1E1 : A2E1);
                CreateElectron(atom1 ? A1E3 : A2E3);
                break;
            case 3:
                CreateElectron(atom1 ? A1E1 : A2E1);
                CreateElectron(atom1 ? A1E2 : A2E2);
                CreateElectron(atom1 ? A1E3 : A2E3);
                break;
        }
    }

    private void CreateElectron(ElectronSink es)
    {
        Electron electron;

        // Pooled electrons are reused first and keep their old Id and name. Only new instances
        // take a fresh Id.
        if (freeElectrons.Count > 0) {
            electron = freeElectrons.Dequeue();
            electron.gameObject.SetActive(true);
        } else {
            electron = Instantiate(electronPrefab);
            electron.Id = electronIdCount++;
            electron.gameObject.name = "Electron_" + electron.Id;
        }

        electron.IsDraggable = true;
        // Sink is set before Dropped, so the electron and the slot agree on where it sits.
        electron.Sink = Option<ElectronSink>.Some(es);

        es.Dropped(electron);
    }

    private int getNumElectrons(bool atom1)
    {
        int count = 0;
        count += (atom1 ? A1E1 : A2E1).IsFull ? 1 : 0;
        count += (atom1 ? A1E2 : A2E2).IsFull ? 1 : 0;
        count += (atom1 ? A1E3 : A2E3).IsFull ? 1 : 0;
        return count;
    }
}
