using UnityEngine;

namespace ParticlePlayground
{
	/// <summary>
	/// Thread method for components.
	/// </summary>
	public enum ThreadMethodComponent
	{
		/// <summary>
		/// Component will only use threads for particle based calculations. Everything else will be calculated on the main thread.
		/// </summary>
		InsideParticleCalculation,
		/// <summary>
		/// Component will create one thread per Playground system used in the scene.
		/// </summary>
		OnePerSystem,
		/// <summary>
		/// Component will create one thread used by all Playground systems.
		/// </summary>
		OneForAll
	}
}
