using UnityEngine;

/// <summary>
/// Easing curves over t in 0..1, each starting at 0 and ending at 1.
/// </summary>
public static class Easing
{
    public static float easeInOutQuadratic(float t)
    {
        return t < 0.5f ? 2 * t * t : -1 + (4 - 2 * t) * t;
    }

    public static float easeInOutSinusoidal(float t)
    {
        return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1);
    }
}
