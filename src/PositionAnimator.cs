/*
 * Moves this object to another object's position over animSpeed seconds, then calls a callback.
 */
using System.Collections;
using UnityEngine;

public class PositionAnimator : MonoBehaviour
{
    public float animSpeed;

    bool init;
    Coroutine activeRoutine;

    void Start()
    {
        Init();
    }

    private void Init()
    {
        if (init)
            return;

        init = true;
    }

    // Update is called once per frame
    void Update ()
    {
        
    }

    public void AnimateTo(GameObject gObject, System.Action finished)
    {
        Init();
        // A new request stops the running animation, and that animation's finished callback is
        // never called.
        if (activeRoutine != null)
            StopCoroutine(activeRoutine);

        // The target position is taken now, so later movement of gObject is not followed.
        activeRoutine = StartCoroutine(AnimateObject(gObject.transform.position, finished));
    }

    IEnumerator AnimateObject(Vector3 pos, System.Action finished)
    {
        var startPos = transform.position;
        float timer = 0;
        while (timer < 1)
        {
            // animSpeed is the duration in seconds. For example, 0.5 reaches the target after
            // about half a second of frames.
            timer += Time.deltaTime / animSpeed;
            transform.position = Vector3.Lerp(startPos, pos, timer);
            yield return null;
        }

        transform.position = pos;
        finished();
    }
}
