using UnityEngine;

namespace ParticlePlayground
{
	/// <summary>
	/// Enumerators defining the different source types that Particle Playground offers.
	/// </summary>
	public enum SOURCEC
	{
		/// <summary>
		/// Values are set explicitly, so stored integers keep their meaning if members are
		/// reordered.
		/// </summary>
		State = 0,
		Transform = 1,
		WorldObject = 2,
		SkinnedWorldObject = 3,
		Script = 4,
		Paint = 5,
		Projection = 6,
		Spline = 7
	}
}
