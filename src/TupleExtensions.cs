/*
 * Extension methods that copy the items of a two- or three-item Tuple into out variables, so one
 * call unpacks a returned tuple.
 */
using System;

/// <summary>
/// Unpacks tuples into out variables.
/// </summary>
public static class TupleExtensions
{
    public static void Unpack<T1, T2>(this Tuple<T1, T2> tuple, out T1 item1, out T2 item2)
    {
        item1 = tuple.Item1;
        item2 = tuple.Item2;
    }

    public static void Unpack<T1, T2, T3>(this Tuple<T1, T2, T3> tuple, out T1 item1, out T2 item2, out T3 item3)
    {
        item1 = tuple.Item1;
        item2 = tuple.Item2;
        item3 = tuple.Item3;
    }
}
