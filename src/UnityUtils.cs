using System;
using System.Collections.Generic;
using UnityEngine;

public static class UnityUtils
{
    /// <summary>
    /// The first component of type T on the object itself or on one of its parents, or null.
    /// </summary>
    public static T FindComponentInParents<T>(GameObject gameObject) where T : Component
    {
        for (Transform t = gameObject.transform; t != null; t = t.parent)
        {
            T component = t.GetComponent<T>();
            if (component != null)
            {
                return component;
            }
        }
        return null;
    }

    /// <summary>
    /// A new dictionary with the same keys and each value mapped.
    /// </summary>
    public static Dictionary<K, R> MapDictionary<K, V, R>(Dictionary<K, V> dictionary, Func<K, V, R> map)
    {
        Dictionary<K, R> result = new Dictionary<K, R>();
        foreach (KeyValuePair<K, V> entry in dictionary)
        {
            result.Add(entry.Key, map(entry.Key, entry.Value));
        }
        return result;
    }
}
