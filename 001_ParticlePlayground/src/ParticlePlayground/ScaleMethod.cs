namespace ParticlePlayground
{
	/// <summary>
	/// Method of reading a transform's scale.
	/// </summary>
	public enum ScaleMethod
	{
		/// <summary>
		/// Use the local scale.
		/// </summary>
		Local,
		/// <summary>
		/// Use the lossy (world) scale.
		/// </summary>
		Lossy
	}
}
