namespace ParticlePlayground
{
    /// <summary>
    /// Method for source particle initial positions.
    /// </summary>
    public enum SOURCEBIRTHMETHOD
    {
        /// <summary>
        /// Birth of the particle at source birth position. Source birth position is the position of the source when the particle is born. 
        /// Source birth positions will default to the sources current position if no source birth positions are set prerun.
        /// </summary>
        BirthPositions,
        /// <summary>
        /// Birth of the particle at their current positions. Future emitted particles will follow the source when being emitted.
        /// </summary>
        ParticlePositions
    }
}
