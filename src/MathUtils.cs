using UnityEngine;

public static class MathUtils
{
    /// <summary>
    /// Moves current toward target so that the remaining distance shrinks by the factor e every
    /// timeConstant seconds, independent of the frame rate.
    /// </summary>
    public static Vector3 ExponentialDecayFilter(Vector3 current, Vector3 target, float timeConstant, float deltaTime)
    {
        return Vector3.Lerp(target, current, Mathf.Exp(-deltaTime / timeConstant));
    }
}
