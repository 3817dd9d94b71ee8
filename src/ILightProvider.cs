/*
 * Single-method contract for objects that place lights when placeLights is called.
 */
using UnityEngine;

public interface ILightProvider
{
    void placeLights();
}
