namespace ParticlePlayground
{
    /// <summary>
    /// Determines the type of event.
    /// </summary>
    public enum EVENTTYPEC
    {
        /// <summary>
        /// Triggered when particle is born.
        /// </summary>
        Birth,
        /// <summary>
        /// Triggered when particle is dead.
        /// </summary>
        Death,
        /// <summary>
        /// Triggered when particle is collided.
        /// </summary>
        Collision,
        /// <summary>
        /// Triggered when particle's lifetime reaches the specified lifetime time setting.
        /// </summary>
        Time
    }
}
