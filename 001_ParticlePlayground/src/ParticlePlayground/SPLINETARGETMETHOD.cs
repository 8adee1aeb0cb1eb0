/*
 * Enumerates two spline target methods, SplineTime and ParticleTime, numbered 0 and 1.
 */
using UnityEngine;

namespace ParticlePlayground
{
    public enum SPLINETARGETMETHOD
    {
        SplineTime,
        ParticleTime
    }
}
