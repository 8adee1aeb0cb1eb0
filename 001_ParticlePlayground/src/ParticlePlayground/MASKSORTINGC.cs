namespace ParticlePlayground
{
	/// <summary>
	/// Specifies type of material sorting.
	/// </summary>
	public enum MASKSORTINGC
	{
		/// <summary>
		/// Use pixels in order.
		/// </summary>
		Linear,
		/// <summary>
		/// Use pixels in reversed order.
		/// </summary>
		Reversed,
		/// <summary>
		/// Use a randomized order of the pixels.
		/// </summary>
		Scrambled
	}
}
