namespace ParticlePlayground
{
    /// <summary>
    /// Specifies type of color source.
    /// </summary>
    public enum COLORSOURCEC
    {
        /// <summary>
        /// Use color of the source.
        /// </summary>
        Source,
        /// <summary>
        /// Use a lifetime color.
        /// </summary>
        LifetimeColor,
        /// <summary>
        /// Use a lifetime color array.
        /// </summary>
        LifetimeColors
    }
}
