using System;

namespace ParticlePlayground
{
    /// <summary>
    /// Action performed when particle reaches it lifetime. 
    /// </summary>
    public enum ONDONE
    {
        /// <summary>
        /// Sets the particle in Inactive state so it can be reused for emitting new ones.
        /// </summary>
        Inactivate,
        /// <summary>
        /// Immediately destroys the GameObject.
        /// </summary>
        Destroy
    }
}
