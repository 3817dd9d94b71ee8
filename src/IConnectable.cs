/*
 * Contract for any object that can hand out its underlying Unity GameObject.
 */
using UnityEngine;

public interface IConnectable
{
    GameObject GameObject { get; }
}
