namespace ParticlePlayground
{
	/// <summary>
	/// Enumerator specifying the sorting of targets.
	/// </summary>
	public enum TARGETSORTINGC
	{
		/// <summary>
		/// Use a randomized order.
		/// </summary>
		Scrambled,
		/// <summary>
		/// Use targets in order.
		/// </summary>
		Linear,
		/// <summary>
		/// Use targets in reversed order.
		/// </summary>
		Reversed
	}
}
