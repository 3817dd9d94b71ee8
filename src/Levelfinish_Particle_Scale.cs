/*
 * Each frame sets the particle velocity from the screen size, leftward width/50 and upward
 * height/50, so a screen 1920 wide gives x = -38.4.
 */
using UnityEngine;

public class Levelfinish_Particle_Scale : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        ParticleSystem m_System = GetComponent<ParticleSystem>();
        float height = Screen.height;
        float width = Screen.width;
        var velocityModule = m_System.velocityOverLifetime;
        velocityModule.x = -width / 50;
        velocityModule.y = height / 50; ;


    }
}
