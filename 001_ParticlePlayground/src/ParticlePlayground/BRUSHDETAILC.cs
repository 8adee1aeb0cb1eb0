namespace ParticlePlayground
{
	/// <summary>
	/// Enumerator specifying the Brush Detail.
	/// </summary>
	public enum BRUSHDETAILC
	{
		/// <summary>
		/// Perfect lines.
		/// </summary>
		Perfect,
		/// <summary>
		/// High sampling.
		/// </summary>
		High,
		/// <summary>
		/// Medium sampling.
		/// </summary>
		Medium,
		/// <summary>
		/// Low Sampling.
		/// </summary>
		Low
	}
}
