/*
 * Shrinks this text once its parent scale exceeds 2: a parent scale of 4 gives 1/3. At parent
 * scales of 2 or less, the text scale is not changed.
 */
using UnityEngine;

public class AtomTextScaler : MonoBehaviour
{
    float maxScale = 2;

    void Start()
    {

    }

    void Update()
    {
        float scale = transform.parent.localScale.x;
        if (scale > maxScale)
        {
            float counter = 1 / (scale - maxScale + 1);
            transform.localScale = new Vector3(counter, counter, counter);
        }
    }
}
