/// <summary>
/// Single-method contract exposing a Touched notification with no arguments or result.
/// </summary>
public interface ITouchable
{
    void Touched();
}
