/*
 * Fade contract; extending IEventSystemHandler lets Unity's ExecuteEvents send these calls to
 * implementers.
 */
using UnityEngine.EventSystems;

public interface IFadeableElement : IEventSystemHandler
{
    void FadeIn(FadeDirection direction, bool reset);

    void FadeOut(FadeDirection direction, bool reset);
}
