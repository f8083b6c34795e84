/*
 * Provides methods that stop and clear, or play, this object's ParticleSystem, which is fetched
 * once in Start.
 */
using UnityEngine;

public class RestartParticles : MonoBehaviour
{
    private ParticleSystem particles;
    
    void Start()
    {
        particles = GetComponent<ParticleSystem>();
    }



    public void restartParticles()
    {
        particles.Stop();
        particles.Clear();
    }
    public void startParticles()
    {
        particles.Play();
    }
    
}
