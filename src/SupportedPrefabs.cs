/*
 * Two prefab kinds, Atom and Connector, used by IShaderProvider.SetShaderForElement.
 */
using UnityEngine;

public enum SupportedPrefabs
{
    Atom,
    Connector
}
