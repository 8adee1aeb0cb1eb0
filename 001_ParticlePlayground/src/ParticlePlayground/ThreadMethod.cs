namespace ParticlePlayground
{
    /// <summary>
    /// Methods of threading.
    /// </summary>
    public enum ThreadMethod
    {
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
        OneForAll,
        /// <summary>
        /// Automatically choose a threading method based on the amount of particles.
        /// </summary>
        Automatic
    }
}
