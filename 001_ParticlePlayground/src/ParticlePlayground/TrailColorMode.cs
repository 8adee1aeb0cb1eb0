using System;

namespace ParticlePlayground
{
	/// <summary>
	/// Trail color mode
	/// </summary>
	[Flags]
	public enum TrailColorMode
	{
		/// <summary>
		/// Use the trail color that is on Lifetime
		/// </summary>
		Lifetime,
		/// <summary>
		/// Specify different colors for each point in the trail.
		/// </summary>
		PointArray
	}
}
