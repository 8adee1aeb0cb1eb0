using UnityEngine;

namespace ParticlePlayground
{
	/// <summary>
	/// Enumerator specifying how to track a particle inside a manipulator.
	/// </summary>
	public enum TrackingMethod
	{
		/// <summary>
		/// Track the particle based on the manipulator it belongs to. Inside the manipulator, the events will be
		/// calculated only once which increases performance.
		/// Attraction, repellent and vortex manipulators tracks particles based on the manipulators.
		/// </summary>
		ManipulatorId,
		/// <summary>
		/// Track the particle based on the particle instead of the manipulator. Event based calculations will be
		/// calculated repeatedly for each particle inside a single manipulator that handles events.
		/// Has no impact on manipulators only interested in calculating point to converge on.
		/// </summary>
		ParticleId
	}
}
