/// <summary>
/// Contract for an in-progress request that can be cancelled by calling Abort.
/// </summary>
public interface IRequestHandle
{
    void Abort();
}
