using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Fader : MonoBehaviour
{
    /// <summary>
    /// This is the fade duration in seconds; at 0 the division yields infinity and the fade
    /// finishes in one frame.
    /// </summary>
    public float fadeSpeed;
    Graphic graphic;
    float baseAlpha;

    // Start is called before the first frame update
    void Start()
    {
        graphic = GetComponent<Graphic>();
        // The alpha at startup is the target FadeIn returns to.
        baseAlpha = graphic.color.a;
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void FadeIn()
    {
        // The object is activated first because a coroutine can't start on an inactive object. An
        // object that starts inactive has not run Start yet, so its graphic is looked up here.
        gameObject.SetActive(true);
        if (graphic == null) Start();
        // A fade still running would finish after this one and overwrite it.
        StopAllCoroutines();
        StartCoroutine(FadeInCoroutine());
    }
    public void FadeOut()
    {
        gameObject.SetActive(true);
        if (graphic == null) Start();
        StopAllCoroutines();
        StartCoroutine(FadeOutCoroutine());
    }

    IEnumerator FadeInCoroutine()
    {
        // Starts from the current alpha, so an interrupted fade continues from where it stopped.
        float startAlpha = graphic.color.a;
        for (float faded = 0; faded < 1f;)
        {
            faded += Time.deltaTime / fadeSpeed;
            // Lerp clamps, so the final step lands exactly on the target even when faded passes 1.
            var a = Mathf.Lerp(startAlpha, baseAlpha, faded);
            var c = graphic.color;
            c.a = a;
            graphic.color = c;
            yield return null;
        }
    }

    IEnumerator FadeOutCoroutine()
    {
        float startAlpha = graphic.color.a;
        for (float faded = 0; faded < 1f;)
        {
            faded += Time.deltaTime / fadeSpeed;
            var a = Mathf.Lerp(startAlpha, 0, faded);
            var c = graphic.color;
            c.a = a;
            graphic.color = c;
            yield return null;
        }
        gameObject.SetActive(false);
    }
}
