using System.Linq;

namespace ParticlePlayground
{
    /// <summary>
    /// Local system threading method.
    /// </summary>
    public enum ThreadMethodLocal
    {
        /// <summary>
        /// Inherit the default thread method from the Playground. Unless there is a good reason, its recommended to set this.
        /// </summary>
        Inherit,
        /// <summary>
        /// No threads will be used in the system.
        /// </summary>
        NoThreads,
        /// <summary>
        /// One thread per available system.
        /// </summary>
        OnePerSystem,
        /// <summary>
        /// One thread for all the systems available in the scene.
        /// </summary>
        OneForAll
    }
}
