using UnityEngine;

namespace ParticlePlayground
{
	/// <summary>
	/// Enum for frame type.
	/// </summary>
	public enum FrameType
	{
		/// <summary>
		/// First frame of the animation.
		/// </summary>
		Start,
		/// <summary>
		/// Middle of the animation.
		/// </summary>
		Middle,
		/// <summary>
		/// End of the animation.
		/// </summary>
		End
	}
}
