// Stand-in for the TouchKit plug-in: tap, pan and swipe recognizers.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>A short touch that barely moves, reported when the finger lifts.</summary>
public class TKTapRecognizer : TKAbstractGestureRecognizer
{
    public event Action<TKTapRecognizer> gestureRecognizedEvent;
    public float maxDuration = 0.5f;
    public float maxMovement = 20;

    protected override void touchesBegan(List<TKTouch> touches) { Track(touches, 1); }

    protected override void touchesMoved(List<TKTouch> touches) { }

    protected override void touchesEnded(List<TKTouch> touches)
    {
        foreach (TKTouch t in touches)
        {
            if (!_trackingTouches.Contains(t)) continue;
            if (Time.time - t.startTime <= maxDuration && (t.position - t.startPosition).magnitude <= maxMovement)
            {
                state = TKGestureRecognizerState.Recognized;
                gestureRecognizedEvent?.Invoke(this);
            }
        }
    }
}

/// <summary>A moving touch: each move after the first few points is reported, then the end once.</summary>
public class TKPanRecognizer : TKAbstractGestureRecognizer
{
    public event Action<TKPanRecognizer> gestureRecognizedEvent;
    public event Action<TKPanRecognizer> gestureCompleteEvent;
    public int minimumNumberOfTouches = 1;
    public int maximumNumberOfTouches = 2;
    public float minimumMovement = 3;
    public Vector2 deltaTranslation;

    protected override void touchesBegan(List<TKTouch> touches) { Track(touches, maximumNumberOfTouches); }

    protected override void touchesMoved(List<TKTouch> touches)
    {
        if (_trackingTouches.Count < minimumNumberOfTouches) return;
        Vector2 delta = Vector2.zero;
        foreach (TKTouch t in _trackingTouches) delta += t.deltaPosition;
        deltaTranslation = delta / _trackingTouches.Count;
        if (state == TKGestureRecognizerState.Possible)
        {
            TKTouch first = _trackingTouches[0];
            if ((first.position - first.startPosition).magnitude < minimumMovement) return;
            state = TKGestureRecognizerState.RecognizedAndStillRecognizing;
        }
        gestureRecognizedEvent?.Invoke(this);
    }

    protected override void touchesEnded(List<TKTouch> touches)
    {
        if (EndRecognized(touches)) gestureCompleteEvent?.Invoke(this);
    }
}

[Flags]
public enum TKSwipeDirection
{
    Left = 1 << 0,
    Right = 1 << 1,
    Up = 1 << 2,
    Down = 1 << 3,
    Horizontal = Left | Right,
    Vertical = Up | Down,
    All = Horizontal | Vertical
}

/// <summary>A quick straight move in one of the allowed directions, reported when the finger lifts.</summary>
public class TKSwipeRecognizer : TKAbstractGestureRecognizer
{
    public event Action<TKSwipeRecognizer> gestureRecognizedEvent;
    public float minimumDistance = 100;
    public float timeToSwipe = 0.5f;
    public TKSwipeDirection swipesToDetect;
    public TKSwipeDirection completedSwipeDirection;
    public Vector2 startPoint;

    public TKSwipeRecognizer(TKSwipeDirection swipesToDetect) { this.swipesToDetect = swipesToDetect; }

    protected override void touchesBegan(List<TKTouch> touches) { Track(touches, 1); }

    protected override void touchesMoved(List<TKTouch> touches) { }

    protected override void touchesEnded(List<TKTouch> touches)
    {
        foreach (TKTouch t in touches)
        {
            if (!_trackingTouches.Contains(t) || Time.time - t.startTime > timeToSwipe) continue;
            Vector2 d = t.position - t.startPosition;
            TKSwipeDirection direction = Mathf.Abs(d.x) >= Mathf.Abs(d.y)
                ? (d.x < 0 ? TKSwipeDirection.Left : TKSwipeDirection.Right)
                : (d.y < 0 ? TKSwipeDirection.Down : TKSwipeDirection.Up);
            float along = Mathf.Max(Mathf.Abs(d.x), Mathf.Abs(d.y)), across = Mathf.Min(Mathf.Abs(d.x), Mathf.Abs(d.y));
            if (along < minimumDistance || across > along / 2 || (swipesToDetect & direction) == 0) continue;
            startPoint = t.startPosition;
            completedSwipeDirection = direction;
            state = TKGestureRecognizerState.Recognized;
            gestureRecognizedEvent?.Invoke(this);
        }
    }
}
