using System;

namespace ParticlePlayground
{
	/// <summary>
	/// Trail uv mode
	/// </summary>
	[Flags]
	public enum TrailUvMode
	{
		/// <summary>
		/// Sample the texture using the Uv's defined on Lifetime
		/// </summary>
		Lifetime,
		/// <summary>
		/// Specify different UV for each point in the trail.
		/// </summary>
		PointArray
	}
}
