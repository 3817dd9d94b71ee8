using System;

/// <summary>
/// An optional value: either Some value or None. A default Option is None.
/// </summary>
public struct Option<T>
{
    private readonly bool hasValue;
    private readonly T value;

    private Option(T value)
    {
        this.value = value;
        hasValue = true;
    }

    public static Option<T> None { get { return default(Option<T>); } }

    public static Option<T> Some(T value)
    {
        return new Option<T>(value);
    }

    public bool HasSome { get { return hasValue; } }

    public bool HasNone { get { return !hasValue; } }

    /// <summary>
    /// Runs the action only when a value is present.
    /// </summary>
    public void ExecSome(Action<T> some)
    {
        if (hasValue)
        {
            some(value);
        }
    }

    public void Exec(Action<T> some, Action none)
    {
        if (hasValue)
        {
            some(value);
        }
        else
        {
            none();
        }
    }

    public R Map<R>(Func<T, R> some, Func<R> none)
    {
        return hasValue ? some(value) : none();
    }

    public R Match<R>(Func<T, R> some, Func<R> none)
    {
        return hasValue ? some(value) : none();
    }
}

/// <summary>
/// Builds options with the value type inferred.
/// </summary>
public static class Option
{
    public static Option<T> Some<T>(T value)
    {
        return Option<T>.Some(value);
    }

    public static Option<T> None<T>()
    {
        return Option<T>.None;
    }
}
