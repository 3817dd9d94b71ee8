/// <summary>
/// Screen contract with fade in and fade out, each taking a boolean direction flag.
/// </summary>
public interface IScreen
{
    void FadeIn(bool up);
    void FadeOut(bool up);
}
