namespace ParticlePlayground
{
    /// <summary>
    /// Defines methods of lifetime color calculation.
    /// </summary>
    public enum COLORMETHOD
    {
        /// <summary>
        /// Use a predefined lifetime color.
        /// </summary>
        Lifetime,
        /// <summary>
        /// Use an array of particle colors.
        /// </summary>
        ParticleArray
    }
}
