/*
 * Reports whether any listed particle system is still alive. An empty array gives false, and the
 * trail and line arrays are not checked.
 */
using UnityEngine;

public class ParticleManager : MonoBehaviour
{
    public ParticleSystem[] particleSystems;
    public TrailRenderer[] trailSystems;
    public LineRenderer[] lineSystems;
    
    public bool IsAlive()
    {
        for (int i = 0; i < particleSystems.Length; ++i)
        {
            if (particleSystems[i].IsAlive())
            {
                return true;
            }
        }
        return false;
    }
    
}
