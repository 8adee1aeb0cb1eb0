using System;
using System.Linq;

namespace ParticlePlayground
{
    /// <summary>
    /// Type of velocity bending
    /// </summary>
    public enum VELOCITYBENDINGTYPEC
    {
        /// <summary>
        /// Bend the velocity based on the vector of the source position and particle position.
        /// </summary>
        SourcePosition,
        /// <summary>
        /// Bend the velocity based on the change in position from last delta update.
        /// </summary>
        ParticleDeltaPosition
    }
}
