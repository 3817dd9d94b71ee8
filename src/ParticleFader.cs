using UnityEngine;

public class ParticleFader : MonoBehaviour
{
    private ParticleSystem myPparticleSystem;
    public Color targetColor;

    // Use this for initialization
    void Start()
    {
        targetColor = Color.white;
        targetColor.a = 0;
        myPparticleSystem = GetComponent<ParticleSystem>();
    }

    // Update is called once per frame
    void Update()
    {
        // A fresh buffer sized to the live count each frame, so every particle alive now gets
        // read.
        ParticleSystem.Particle[] particles = new ParticleSystem.Particle[myPparticleSystem.particleCount];
        myPparticleSystem.GetParticles(particles);

        for (int i = 0; i < particles.Length; i++)
        {
            // Goes from 1 at birth to 0 at death, so the colour moves from the start colour to
            // transparent white.
            float lerpVal = particles[i].remainingLifetime / particles[i].startLifetime;
            particles[i].startColor = Color.Lerp(targetColor, myPparticleSystem.startColor, lerpVal);
        }
        //set the particles once we’ve changed the ones we need to
        myPparticleSystem.SetParticles(particles, myPparticleSystem.particleCount);
    }
}
