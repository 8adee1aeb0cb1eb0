using System;

namespace ParticlePlayground
{
    /// <summary>
    /// Type of overflow modes.
    /// </summary>
    public enum OVERFLOWMODEC
    {
        /// <summary>
        /// Keep movement rotation.
        /// </summary>
        SourceTransform,
        /// <summary>
        /// Don't keep volume rotation.
        /// </summary>
        World,
        /// <summary>
        /// Keep volume rotation in sync.
        /// </summary>
        SourcePoint
    }
}
