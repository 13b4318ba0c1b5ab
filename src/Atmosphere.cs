/*
 * Each late update reads the clouds system's live particles into a reusable buffer, loops over
 * them and writes the same count back to the system.
 */
using UnityEngine;

public class Atmosphere : MonoBehaviour
{
    public ParticleSystem clouds;

    private ParticleSystem.Particle[] m_Particles;
    public float ScaleFactor = 1f;

    public Vector3 rotax = Vector3.one;
    // Use this for initialization
    void Awake()
    {
        // Sized to maxParticles so GetParticles can return every live particle without allocating
        // a new array each frame.
        m_Particles = new ParticleSystem.Particle[clouds.maxParticles];
    }

    void LateUpdate()
    {
        int particleCount = clouds.GetParticles(m_Particles);
        for (int j = 0; j < particleCount; j++)
        {
        }

        clouds.SetParticles(m_Particles, particleCount);
    }

	void OnEnable()
	{
		
	}//onenable

	void OnDisable()
	{
		
	}//ondisable
}//class
