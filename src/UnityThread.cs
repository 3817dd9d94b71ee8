using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs actions queued from any thread on the main thread, in the next Update.
/// </summary>
public class UnityThread : MonoBehaviour
{
    private static UnityThread instance;
    private static List<Action> queued = new List<Action>();
    private static readonly object queueSync = new object();

    /// <summary>
    /// Creates the executing object once; call it on the main thread before queuing actions.
    /// </summary>
    public static void initUnityThread(bool visible = false)
    {
        if (instance != null)
        {
            return;
        }
        lock (queueSync)
        {
            // A new executing object belongs to a new run of the game; actions of an earlier run are dropped.
            queued.Clear();
        }
        GameObject executer = new GameObject("MainThreadExecuter");
        instance = executer.AddComponent<UnityThread>();
        DontDestroyOnLoad(executer);
    }

    public static void executeInUpdate(Action action)
    {
        if (action == null)
        {
            throw new ArgumentNullException("action");
        }
        lock (queueSync)
        {
            queued.Add(action);
        }
    }

    void Update()
    {
        List<Action> actions;
        lock (queueSync)
        {
            if (queued.Count == 0)
            {
                return;
            }
            actions = queued;
            queued = new List<Action>();
        }
        foreach (Action action in actions)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                // One failing callback must not lose the replies queued after it.
                Debug.LogException(e);
            }
        }
    }
}
