/*
 * Abstract Unity component base whose subclasses handle drag begin, move and end at given
 * positions, with a settable flag for whether dragging is allowed.
 */
using UnityEngine;

public abstract class Draggable : MonoBehaviour
{
    public abstract void DragBegin(Vector3 pos);
    public abstract void DragMove(Vector3 pos);
    public abstract void DragEnd(Vector3 pos);
    public abstract bool IsDraggable { get; set; }
}
