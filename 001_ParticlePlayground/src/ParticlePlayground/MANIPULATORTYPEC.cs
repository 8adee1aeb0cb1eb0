using UnityEngine;

namespace ParticlePlayground
{
	/// <summary>
	/// Type of manipulators (interactives) for Playground.
	/// </summary>
	public enum MANIPULATORTYPEC
	{
		/// <summary>
		/// No Behavior
		/// </summary>
		None,
		/// <summary>
		/// Attractor - Pulls particles towards it.
		/// </summary>
		Attractor,
		/// <summary>
		/// Attractor based on the 'Gravitational Constant * particle mass' - Pulls particles towards it. Set Attraction property to 1 for 'Earth gravitational constant'.
		/// </summary>
		AttractorGravitational,
		/// <summary>
		/// Repellent - Repels particles away.
		/// </summary>
		Repellent,
		/// <summary>
		/// Custom Property Manipulator that can manipulate different aspects of particle behavior (Velocity, Color, LifetimeColor, Size)
		/// </summary>
		Property,
		/// <summary>
		/// Combined Attractor mode where both Attractor and Repellent behavior is possible.
		/// </summary>
		Combined,
		/// <summary>
		/// Vortex manipulator.
		/// </summary>
		Vortex
	}
}
