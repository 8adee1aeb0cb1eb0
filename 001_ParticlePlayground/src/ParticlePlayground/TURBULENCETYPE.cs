namespace ParticlePlayground
{
	/// <summary>
	/// Specify the turbulence type
	/// </summary>
	public enum TURBULENCETYPE
	{
		/// <summary>
		/// No turbulence.
		/// </summary>
		None,
		/// <summary>
		/// Simplex 3D noise turbulence.
		/// </summary>
		Simplex,
		/// <summary>
		/// Perlin 3D noise turbulence.
		/// </summary>
		Perlin
	}
}
