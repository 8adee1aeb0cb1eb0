namespace ParticlePlayground
{
	/// <summary>
	/// Enumerator specifying the sorting of the source sampling.
	/// </summary>
	public enum SORTINGC
	{
		/// <summary>
		/// Use a randomized order for sampling and will sample the same points.
		/// </summary>
		Scrambled,
		/// <summary>
		/// Use a randomized order for sampling but will sample the same points for each array. (Good for shapes like Nurbs).
		/// </summary>
		ScrambledLinear,
		/// <summary>
		/// No sorting. Throws randomized pixels which will clump together (when used for Texture2D). Extremely fast method for 2D Sprite like textures.
		/// </summary>
		Burst,
		/// <summary>
		/// Linear sampling.
		/// </summary>
		Linear,
		/// <summary>
		/// Reversed sampling.
		/// </summary>
		Reversed,
		/// <summary>
		/// Nearest neighbor 'junk yard sort'. Particles are sorted based on defined rules.
		/// </summary>
		NearestNeighbor,
		/// <summary>
		/// Nearest neighbor 'junk yard sort' reversed. Particles are sorted based on defined rules.
		/// </summary>
		NearestNeighborReversed,
		/// <summary>
		/// Custom sorting of points based on custom rules.
		/// </summary>
		Custom
	}
}
