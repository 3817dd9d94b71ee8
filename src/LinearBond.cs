using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A bond drawn as one Connector line per bond order between its two atoms, kept between them as they move.
/// It remembers how many electrons each atom holds in it; while an electron view of the bond exists, the
/// electrons in that view count instead. An interactive bond answers a tap by opening its electron view.
/// </summary>
public class LinearBond : MonoBehaviour, ITouchable
{
    public Connector connectorPrefab;
    public float connectorSpacing = 0.3f;

    private IAtom atom1;
    private IAtom atom2;
    private float radius = 1;
    private Color color = Color.white;
    private int electronsAtom1;
    private int electronsAtom2;
    private bool interactive;
    private List<Connector> connectors = new List<Connector>();

    public uint Id { get; set; }

    /// <summary>
    /// The electron view of this bond, once it has been opened.
    /// </summary>
    public Option<ElectronBond> ElectronBond { get; set; }

    public IAtom Atom1 { get { return atom1; } }
    public IAtom Atom2 { get { return atom2; } }
    public AtomDescriptor Atom1Desc { get { return atom1.Descriptor; } }
    public AtomDescriptor Atom2Desc { get { return atom2.Descriptor; } }
    public int ElectronsAtom1 { get { return electronsAtom1; } }
    public int ElectronsAtom2 { get { return electronsAtom2; } }

    public bool Interactive
    {
        get { return interactive; }
        set
        {
            interactive = value;
            foreach (Connector connector in connectors)
            {
                connector.SetInteractive(value);
            }
        }
    }

    /// <summary>
    /// Connects the two atoms with order lines; each atom starts with order electrons in the bond.
    /// </summary>
    public void SetBond(IAtom atom1, IAtom atom2, float radius, int order, Color color)
    {
        this.atom1 = atom1;
        this.atom2 = atom2;
        this.radius = radius;
        this.color = color;
        electronsAtom1 = order;
        electronsAtom2 = order;
        BuildConnectors(order);
        UpdatePositionAndOrientation();
    }

    void Update()
    {
        if (atom1 != null && atom2 != null)
        {
            UpdatePositionAndOrientation();
        }
    }

    /// <summary>
    /// Centres the bond between its atoms, points it from the first to the second and stretches its lines
    /// and its collider to their distance.
    /// </summary>
    public void UpdatePositionAndOrientation()
    {
        Vector3 from = atom1.Transform.position;
        Vector3 to = atom2.Transform.position;
        Vector3 direction = to - from;
        transform.position = (from + to) / 2f;
        if (direction.sqrMagnitude > 1e-8f)
        {
            transform.rotation = Quaternion.LookRotation(direction);
        }
        float length = direction.magnitude;

        CapsuleCollider capsule = GetComponent<CapsuleCollider>();
        if (capsule != null)
        {
            capsule.direction = 2;
            capsule.height = length;
        }

        foreach (Connector connector in connectors)
        {
            connector.transform.localScale = new Vector3(radius, radius, length / 2f);
        }
    }

    public void UpdateAlpha(float alpha)
    {
        foreach (Connector connector in connectors)
        {
            connector.UpdateAlpha(alpha);
        }
    }

    /// <summary>
    /// Draws the bond with numConnectors lines; the electrons stay as the electron view holds them.
    /// </summary>
    public void ChangeBondConfig(int numConnectors)
    {
        ChangeBondConfig(numConnectors, false, false);
    }

    /// <summary>
    /// Draws the bond with numConnectors lines and gives the chosen atoms that many electrons in it; an
    /// electron view of the bond is set up again with the new electrons.
    /// </summary>
    public void ChangeBondConfig(int numConnectors, bool setElectronsAtom1, bool setElectronsAtom2)
    {
        BuildConnectors(numConnectors);
        if (setElectronsAtom1)
        {
            electronsAtom1 = numConnectors;
        }
        if (setElectronsAtom2)
        {
            electronsAtom2 = numConnectors;
        }
        if (setElectronsAtom1 || setElectronsAtom2)
        {
            ElectronBond.ExecSome(view =>
            {
                view.Clear();
                view.Setup();
            });
        }
        UpdatePositionAndOrientation();
    }

    /// <summary>
    /// The electrons the atom holds in this bond; 0 for an atom the bond does not connect.
    /// </summary>
    public int ElectronsForAtom(uint atomId)
    {
        bool first = atom1.Id == atomId;
        if (!first && atom2.Id != atomId)
        {
            return 0;
        }
        return ElectronBond.Match(
            view => Count(first ? view.A1E1 : view.A2E1) + Count(first ? view.A1E2 : view.A2E2) + Count(first ? view.A1E3 : view.A2E3),
            () => first ? electronsAtom1 : electronsAtom2);
    }

    private static int Count(ElectronSink sink)
    {
        return sink.IsFull ? 1 : 0;
    }

    private void BuildConnectors(int count)
    {
        foreach (Connector connector in connectors)
        {
            Destroy(connector.gameObject);
        }
        connectors.Clear();
        for (int i = 0; i < count; i++)
        {
            Connector connector = Instantiate(connectorPrefab);
            connector.gameObject.name = name + "_Line" + (i + 1);
            connector.transform.SetParent(transform, false);
            connector.transform.localPosition = new Vector3((i - (count - 1) / 2f) * connectorSpacing, 0, 0);
            connector.transform.localRotation = Quaternion.identity;
            connector.SetColor(color, color);
            connector.SetInteractive(interactive);
            connectors.Add(connector);
        }
    }

    /// <summary>
    /// A tap on an interactive bond opens its electron view.
    /// </summary>
    public void Touched()
    {
        if (interactive)
        {
            UnityUtils.FindComponentInParents<GameLogic>(gameObject).PlaceElectronBond(this);
        }
    }
}
