using UnityEngine;

public class ImageRotation : MonoBehaviour
{
    // This script accepts speed as a parameter
    public int speed = 100;
    void Start()
    {

    }
    // Update is called once per frame
    void Update()
    {
        // Scaling by deltaTime makes speed degrees per second, so the spin rate does not depend on
        // frame rate.
        transform.Rotate(0, 0, speed * Time.deltaTime);
    }
}
