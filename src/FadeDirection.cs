/*
 * Four directions a fade can take, passed to IFadeableElement's FadeIn and FadeOut.
 */
using UnityEngine;

public enum FadeDirection
{
    Left, Right, Top, Bottom
}
