/*
 * Animates transforms and bonds with coroutines. Rotations and translations ease each target
 * toward its goal over a duration derived from a speed and refresh bond positions every frame.
 * Bond configuration changes fade the bonds out, change them, and fade them back in. A shared
 * counter object tracks the coroutines started by one call and runs the caller's callback when the
 * last one ends. GameLogic is looked up on the same object in Start, so animations need Start to
 * have run.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TransformationUtil : MonoBehaviour {
   
    public delegate void TransformationFinished();

    private GameLogic gameLogic;

    public void Start()
    {
        gameLogic = this.GetComponent<GameLogic>();
    }

    /*
     * 
     * Bond Transformation utils
     * 
     * */

    #region Bonds
    private class CoroutineFinishHandler
    {

        TransformationFinished callback;
        int activeCoroutines;

        public CoroutineFinishHandler(TransformationFinished callback)
        {
            this.callback = callback;
        }

        /// <summary>
        /// Each coroutine adds one on its first step and subtracts one at its end, and the callback
        /// fires whenever the value is set to zero. StartCoroutine runs a coroutine up to its first
        /// yield at once, so the count reaches the number of coroutines before any can finish, and
        /// the callback runs once, after the last one.
        /// </summary>
        public int ActiveCoroutineCounter {
            get { return activeCoroutines; }
            set { 
                activeCoroutines = value;
                if (activeCoroutines == 0)
                {
                    callback();
                }
            }
        }

    }

    /// <summary>
    /// These times are in milliseconds; they are divided by speed and by 1000 to get seconds.
    /// </summary>
    private const int       ROTATION_TIME  = 700;

    private const int       TRANSLATION_TIME_FACTOR = 7;

    private const int       BOND_ADJUST_TIME = 700;

    private const int       BOND_CHANGE_TIME = 700;

    private IEnumerator Rotate(CoroutineFinishHandler cfh, Quaternion rotateTo, float duration, Transform transform)
    {
        cfh.ActiveCoroutineCounter++;

        Quaternion startRot = new Quaternion(transform.rotation.x, transform.rotation.y, transform.rotation.z, transform.rotation.w);
        float t = 0.0f;
        while (t <= duration)
        {
            // The eased fraction is clamped to 0..1; t grows by the frame time after each yield,
            // so the first frame uses the start rotation.
            transform.rotation = Quaternion.Slerp(startRot, rotateTo, Easing.easeInOutQuadratic(Mathf.Clamp(t / duration, 0.0f, 1.0f)));
            gameLogic.UpdateBondPositionsAndOrientations();
            yield return null;
            t += Time.deltaTime;
        }
        // The loop can stop short of the goal, so the final value is set exactly.
        transform.rotation = rotateTo;
        cfh.ActiveCoroutineCounter--;
    }

    public void Rotate(List<Quaternion> rotateTo, float speed, List<Transform> transforms, TransformationFinished callback)
    {
        // Speed 1 gives 0.7 s and speed 2 gives 0.35 s. rotateTo needs an entry for every
        // transform; with no transforms no coroutine starts and the callback is never called.
        float duration = ROTATION_TIME / speed / 1000;
        CoroutineFinishHandler cfh = new CoroutineFinishHandler(callback);

        for (int i = 0; i < transforms.Count; i++)
        {
            StartCoroutine(Rotate(cfh, rotateTo[i], duration , transforms[i]));
        }
    }


    private IEnumerator Translate(CoroutineFinishHandler cfh, Vector3 translateTo, float duration, System.Func<float, float> easeFunc, bool updateWorldPos, Transform transform)
    {
        cfh.ActiveCoroutineCounter++;
        // updateWorldPos decides whether position or localPosition is animated and set at the end.
        Vector3 startPos = updateWorldPos ? transform.position : transform.localPosition;
        float t = 0.0f;
        while (t <= duration)
        {
            if (updateWorldPos)
                transform.position = Vector3.Lerp(startPos, translateTo, easeFunc(Mathf.Clamp(t / duration, 0.0f, 1.0f)));
            else
                transform.localPosition = Vector3.Lerp(startPos, translateTo, easeFunc(Mathf.Clamp(t / duration, 0.0f, 1.0f)));
            gameLogic.UpdateBondPositionsAndOrientations();
            yield return null;
            t += Time.deltaTime;
        }
        if (updateWorldPos)
            transform.position = translateTo;
        else
            transform.localPosition = translateTo;
        cfh.ActiveCoroutineCounter--;
    }

    public enum TransformationType { Atoms, Bonds }

    public void Translate(List<Vector3> translateTo, float speed, List<Transform> transforms, bool updateWorldPos, TransformationType toTranslate, TransformationFinished callback)
    {
        // With no transforms it returns without calling the callback.
        if (transforms.Count == 0)
            return;
        float duration = 0;
        System.Func<float, float> easeFunc = delegate(float t) { return t; };
        if(toTranslate == TransformationType.Atoms)
        {
            // Every transform gets its duration from the first one's world distance. Distance 2 at
            // speed 0.01 gives 200, which is above the floor of 100; times 7 that is 1400 ms, or
            // 1.4 s. Any shorter move still takes 0.7 s.
            duration = Mathf.Floor(Vector3.Distance(translateTo[0], transforms[0].position) / speed);
            duration = Mathf.Max(duration, 100) * TRANSLATION_TIME_FACTOR;
            easeFunc = Easing.easeInOutSinusoidal;
        }
        else if(toTranslate == TransformationType.Bonds)
        {
            // Bonds take 700 ms divided by speed, whatever the distance.
            duration = BOND_ADJUST_TIME / speed;
            easeFunc = Easing.easeInOutQuadratic;
        }
        duration = duration / 1000;

        CoroutineFinishHandler cfh = new CoroutineFinishHandler(callback);

        for (int i = 0; i < transforms.Count; i++)
        {
            StartCoroutine(Translate(cfh, translateTo[i], duration, easeFunc, updateWorldPos, transforms[i]));
        }
    }

    private IEnumerator FadeOut(List<LinearBond> bonds, float duration, System.Action finished)
    {
        // Alpha runs from 1 down to 0 over the duration, then is set to exactly 0 before finished
        // runs.
        for (float t = duration; t >= 0; t-=Time.deltaTime)
        {
            for (int i = 0; i < bonds.Count; i++)
            {
                bonds[i].UpdateAlpha(Easing.easeInOutQuadratic(Mathf.Clamp(t / duration, 0.0f, 1.0f)));
            }
            yield return null;
        }
        for (int i = 0; i < bonds.Count; i++)
        {
            bonds[i].UpdateAlpha(0.0f);
        }
        finished();
    }

    private IEnumerator FadeIn(List<LinearBond> bonds, float duration, System.Action finished)
    {
        for (float t = 0.0f; t <= duration; t+=Time.deltaTime)
        {
            for (int i = 0; i < bonds.Count; i++)
            {
                bonds[i].UpdateAlpha(Easing.easeInOutQuadratic(Mathf.Clamp(t / duration, 0.0f, 1.0f)));
            }
            yield return null;
        }
        for (int i = 0; i < bonds.Count; i++)
        {
            bonds[i].UpdateAlpha(1.0f);
        }
        finished();
    }

    public void AnimatedBondConfigChange(List<LinearBond> bonds, List<int> numConnectors, float speed, TransformationFinished callback)
    {
        // Each half takes half of BOND_CHANGE_TIME: at speed 1 that is 0.35 s fading out and 0.35
        // s fading in.
        float duration = (BOND_CHANGE_TIME / (2 * speed)) / 1000;
        StartCoroutine(FadeOut(bonds, duration, delegate
        {
            for (int i = 0; i < bonds.Count; i++)
            {
                // Configurations change while the bonds are invisible; numConnectors is matched to
                // bonds by index.
                bonds[i].ChangeBondConfig(numConnectors[i], true, true);
            }
            StartCoroutine(FadeIn(bonds, duration, delegate
            {
                callback();
            }));
        }));
    }
    #endregion


}
