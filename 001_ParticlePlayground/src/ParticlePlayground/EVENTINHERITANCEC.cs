namespace ParticlePlayground
{
    /// <summary>
    /// Defines type of data inheritance.
    /// </summary>
    public enum EVENTINHERITANCEC
    {
        /// <summary>
        /// Use user defined data.
        /// </summary>
        User,
        /// <summary>
        /// Use the data of the particle that triggered the event.
        /// </summary>
        Particle,
        /// <summary>
        /// Use the data of the source of which the mentioned particle belongs to.
        /// </summary>
        Source
    }
}
