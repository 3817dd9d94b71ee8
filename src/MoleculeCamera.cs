using System.Collections;
using UnityEngine;

/// <summary>
/// Turns the camera about the molecule: the camera looks at a pivot from a distance, and its orbit, the
/// distance and a pan of the pivot change with the player's gestures. A spin left after a pan slows down.
/// </summary>
public class MoleculeCamera : MonoBehaviour
{
    public Transform target;
    public float distance = 12;
    public float minDistance = 3;
    public float maxDistance = 40;
    public float spinDamping = 3;
    public float rotateOnceDuration = 2.5f;
    public float homeDuration = 0.5f;

    private Quaternion orbit = Quaternion.identity;
    private Vector3 pan = Vector3.zero;
    private float homeDistance;
    private Coroutine animation;

    /// <summary>
    /// The turn left after a pan, in degrees per second about the camera's up and right axes.
    /// </summary>
    public Vector2 RotationSpeed { get; set; }

    void Awake()
    {
        homeDistance = distance;
    }

    void Update()
    {
        if (RotationSpeed.sqrMagnitude > 1e-4f)
        {
            RotateCamera(RotationSpeed * Time.deltaTime);
            RotationSpeed = RotationSpeed * Mathf.Exp(-spinDamping * Time.deltaTime);
        }
        else
        {
            RotationSpeed = Vector2.zero;
        }
        Place();
    }

    private Vector3 Pivot
    {
        get { return (target != null ? target.position : Vector3.zero) + pan; }
    }

    private void Place()
    {
        transform.rotation = orbit;
        transform.position = Pivot + orbit * new Vector3(0, 0, -distance);
    }

    /// <summary>
    /// Turns the molecule with the finger: delta is in degrees about the camera's up and right axes.
    /// </summary>
    public void RotateCamera(Vector2 delta)
    {
        orbit = (orbit * Quaternion.AngleAxis(-delta.x, Vector3.up) * Quaternion.AngleAxis(delta.y, Vector3.right)).normalized;
        Place();
    }

    public void Zoom(float amount)
    {
        distance = Mathf.Clamp(distance - amount, minDistance, maxDistance);
        Place();
    }

    /// <summary>
    /// A zoom level as a factor of the home distance: 2 is twice as close.
    /// </summary>
    public void SetZoomLevel(float level)
    {
        if (level > 0)
        {
            distance = Mathf.Clamp(homeDistance / level, minDistance, maxDistance);
            Place();
        }
    }

    /// <summary>
    /// Moves the pivot in the camera's own axes.
    /// </summary>
    public void MoveCamera(Vector3 delta)
    {
        pan += orbit * delta;
        Place();
    }

    /// <summary>
    /// Turns the camera by angle degrees about axis from its home view, so the molecule shows turned
    /// the other way.
    /// </summary>
    public void SetPose(float angle, Vector3 axis)
    {
        Stop();
        orbit = Quaternion.AngleAxis(angle, axis);
        Place();
    }

    /// <summary>
    /// One full turn about the vertical axis.
    /// </summary>
    public void RotateOnce()
    {
        Stop();
        animation = StartCoroutine(TurnOnce());
    }

    /// <summary>
    /// Back to the home view: no turn, no pan and the home distance.
    /// </summary>
    public void RotateHome()
    {
        Stop();
        animation = StartCoroutine(GoHome());
    }

    private void Stop()
    {
        RotationSpeed = Vector2.zero;
        if (animation != null)
        {
            StopCoroutine(animation);
            animation = null;
        }
    }

    private IEnumerator TurnOnce()
    {
        float turned = 0;
        while (turned < 360)
        {
            float step = Mathf.Min(360 * Time.deltaTime / rotateOnceDuration, 360 - turned);
            orbit = (Quaternion.AngleAxis(-step, Vector3.up) * orbit).normalized;
            turned += step;
            Place();
            yield return null;
        }
    }

    private IEnumerator GoHome()
    {
        Quaternion startOrbit = orbit;
        Vector3 startPan = pan;
        float startDistance = distance;
        for (float t = 0; t < 1; t += Time.deltaTime / homeDuration)
        {
            float e = Easing.easeInOutQuadratic(t);
            orbit = Quaternion.Slerp(startOrbit, Quaternion.identity, e);
            pan = Vector3.Lerp(startPan, Vector3.zero, e);
            distance = Mathf.Lerp(startDistance, homeDistance, e);
            Place();
            yield return null;
        }
        orbit = Quaternion.identity;
        pan = Vector3.zero;
        distance = homeDistance;
        Place();
    }
}
