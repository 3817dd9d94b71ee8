using UnityEngine;

/// <summary>
/// An electron that an exercise places as a 3D object, shown with its label.
/// </summary>
public class LegacyElectron : MonoBehaviour
{
    public TextMesh label;

    public void SetDescriptor(Object3DDescriptor descriptor)
    {
        gameObject.name = "Electron3D_" + descriptor.id;
        if (label != null)
        {
            label.text = descriptor.label;
        }
    }
}
