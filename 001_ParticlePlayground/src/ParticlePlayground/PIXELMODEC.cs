namespace ParticlePlayground
{
	/// <summary>
	/// Specifies the texture pixel mode.
	/// </summary>
	public enum PIXELMODEC
	{
		/// <summary>
		/// Bilinear filtering on texture for more quality but slower.
		/// </summary>
		Bilinear,
		/// <summary>
		/// Fast pixel picking. No Bilinear filtering.
		/// </summary>
		Pixel32
	}
}
