/*
 * Keeps the distance between two tracked touches and their touch location, and on each move stores
 * the change since the previous event in deltaScale and centerDeltaMovement before raising
 * gestureRecognizedEvent. The complete event fires when EndRecognized accepts the ending touches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Two-finger pinch that reports linear changes: how far the fingers moved apart and how far their centre
/// moved since the last event, in points.
/// </summary>
public class LinearPinchRecognizer : TKAbstractGestureRecognizer
{
    public event Action<LinearPinchRecognizer> gestureRecognizedEvent;
    public event Action<LinearPinchRecognizer> gestureCompleteEvent;

    public float deltaScale;
    public Vector2 centerDeltaMovement;

    private float lastDistance;
    private Vector2 lastCenter;

    protected override void touchesBegan(List<TKTouch> touches)
    {
        Track(touches, 2);
        // Baselines are set only once two touches are tracked, so the first move measures from
        // that moment.
        if (_trackingTouches.Count == 2)
        {
            lastDistance = Distance();
            lastCenter = touchLocation();
            state = TKGestureRecognizerState.Began;
        }
    }

    protected override void touchesMoved(List<TKTouch> touches)
    {
        // Distance reads two tracked touches, so moves with fewer are ignored.
        if (_trackingTouches.Count < 2)
        {
            return;
        }
        float distance = Distance();
        Vector2 center = touchLocation();
        // Deltas are per event: fingers 100 then 130 points apart give 30, and a location moving
        // from (200, 300) to (210, 300) gives (10, 0).
        deltaScale = distance - lastDistance;
        centerDeltaMovement = center - lastCenter;
        lastDistance = distance;
        lastCenter = center;
        state = TKGestureRecognizerState.RecognizedAndStillRecognizing;
        if (gestureRecognizedEvent != null)
        {
            gestureRecognizedEvent(this);
        }
    }

    protected override void touchesEnded(List<TKTouch> touches)
    {
        if (EndRecognized(touches) && gestureCompleteEvent != null)
        {
            gestureCompleteEvent(this);
        }
    }

    private float Distance()
    {
        return (_trackingTouches[0].position - _trackingTouches[1].position).magnitude;
    }
}
