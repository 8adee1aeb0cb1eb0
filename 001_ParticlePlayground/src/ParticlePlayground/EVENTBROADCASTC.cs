namespace ParticlePlayground
{
    /// <summary>
    /// Targets that receives a message.
    /// </summary>
    public enum EVENTBROADCASTC
    {
        /// <summary>
        /// Send message to the target gameobject only.
        /// </summary>
        Target,
        /// <summary>
        /// Send message to all the event listeners of a particle.
        /// </summary>
        EventListeners,
        /// <summary>
        /// Send message to both target and event listeners.
        /// </summary>
        Both
    }
}
