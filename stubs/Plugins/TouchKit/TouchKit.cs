// Stand-in for the TouchKit plug-in: a small working replacement. Gesture recognizers are fed every frame
// from the engine's touches; touch locations are in screen points (runtimeScaleModifier is one).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class TouchKit : MonoBehaviour
{
    static TouchKit s_Instance;

    readonly List<TKAbstractGestureRecognizer> recognizers = new List<TKAbstractGestureRecognizer>();
    readonly Dictionary<int, TKTouch> live = new Dictionary<int, TKTouch>();

    public Vector2 designTimeResolution = new Vector2(Screen.width, Screen.height);
    public Vector2 runtimeScaleModifier = Vector2.one;

    /// <summary>The one TouchKit, made on first use and kept across scenes.</summary>
    public static TouchKit instance
    {
        get
        {
            if (s_Instance == null)
            {
                GameObject go = new GameObject("TouchKit");
                DontDestroyOnLoad(go);
                s_Instance = go.AddComponent<TouchKit>();
            }
            return s_Instance;
        }
    }

    public static void addGestureRecognizer(TKAbstractGestureRecognizer recognizer) { instance.recognizers.Add(recognizer); }

    void OnEnable() { SceneManager.sceneLoaded += SceneLoaded; }
    void OnDisable() { SceneManager.sceneLoaded -= SceneLoaded; }

    /// <summary>Recognizers are dropped with the scene that added them.</summary>
    void SceneLoaded(Scene scene, LoadSceneMode mode) { recognizers.Clear(); }

    void Update()
    {
        List<TKTouch> began = new List<TKTouch>(), moved = new List<TKTouch>(), ended = new List<TKTouch>();
        foreach (Touch t in Input.touches)
        {
            if (!live.TryGetValue(t.fingerId, out TKTouch touch))
            {
                touch = new TKTouch(t.fingerId);
                live[t.fingerId] = touch;
            }
            touch.Update(t);
            (t.phase == TouchPhase.Began ? began : t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled ? ended : moved).Add(touch);
        }
        foreach (TKAbstractGestureRecognizer r in recognizers.ToArray())
        {
            if (!r.enabled) continue;
            if (began.Count > 0) r.Began(began);
            if (moved.Count > 0) r.Moved(moved);
            if (ended.Count > 0) r.Ended(ended);
        }
        foreach (TKTouch t in ended) live.Remove(t.fingerId);
    }
}

/// <summary>A finger on the screen as the recognizers see it.</summary>
public class TKTouch
{
    public readonly int fingerId;
    public Vector2 position;
    public Vector2 startPosition;
    public Vector2 deltaPosition;
    public float startTime;

    public TKTouch(int fingerId) { this.fingerId = fingerId; }

    internal void Update(Touch t)
    {
        if (t.phase == TouchPhase.Began)
        {
            startPosition = t.position;
            startTime = Time.time;
        }
        deltaPosition = t.position - position;
        if (t.phase == TouchPhase.Began) deltaPosition = Vector2.zero;
        position = t.position;
    }
}

public struct TKRect
{
    public float x, y, width, height;
    public bool contains(Vector2 p) { return p.x >= x && p.x <= x + width && p.y >= y && p.y <= y + height; }
}

public enum TKGestureRecognizerState { Possible, Began, RecognizedAndStillRecognizing, Recognized, FailedOrEnded }

/// <summary>The base of every recognizer: it follows the touches it took and tells where they are.</summary>
public abstract class TKAbstractGestureRecognizer
{
    public bool enabled = true;
    public TKRect? boundaryFrame;
    public TKGestureRecognizerState state = TKGestureRecognizerState.Possible;
    protected readonly List<TKTouch> _trackingTouches = new List<TKTouch>();

    /// <summary>The average position of the tracked touches.</summary>
    public Vector2 touchLocation()
    {
        if (_trackingTouches.Count == 0) return Vector2.zero;
        Vector2 sum = Vector2.zero;
        foreach (TKTouch t in _trackingTouches) sum += t.position;
        return sum / _trackingTouches.Count;
    }

    protected bool IsInBoundary(TKTouch touch) { return boundaryFrame == null || boundaryFrame.Value.contains(touch.position); }

    /// <summary>Takes touches inside the boundary while fewer than max are tracked.</summary>
    protected void Track(List<TKTouch> touches, int max)
    {
        foreach (TKTouch t in touches)
            if (_trackingTouches.Count < max && IsInBoundary(t)) _trackingTouches.Add(t);
    }

    /// <summary>A recognized gesture ends when one of its touches lifts; true when this ended it.</summary>
    protected bool EndRecognized(List<TKTouch> touches)
    {
        if (state != TKGestureRecognizerState.RecognizedAndStillRecognizing || !touches.Exists(_trackingTouches.Contains)) return false;
        state = TKGestureRecognizerState.Recognized;
        return true;
    }

    internal void Began(List<TKTouch> touches) { touchesBegan(touches); }
    internal void Moved(List<TKTouch> touches) { touchesMoved(touches); }

    internal void Ended(List<TKTouch> touches)
    {
        touchesEnded(touches);
        _trackingTouches.RemoveAll(touches.Contains);
        if (_trackingTouches.Count == 0) state = TKGestureRecognizerState.Possible;
    }

    protected abstract void touchesBegan(List<TKTouch> touches);
    protected abstract void touchesMoved(List<TKTouch> touches);
    protected abstract void touchesEnded(List<TKTouch> touches);
}
