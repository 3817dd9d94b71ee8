/*
 * Enumerates four sides, Left, Right, Top and Bottom, backed by integers 0 to 3.
 */
using UnityEngine;

public enum Border
{
    Left, Right, Top, Bottom
}
