namespace ParticlePlayground
{
	/// <summary>
	/// Enumerator specifying the type of manipulator shape.
	/// </summary>
	public enum MANIPULATORSHAPEC
	{
		/// <summary>
		/// Use a spherical shape.
		/// </summary>
		Sphere,
		/// <summary>
		/// Use a box shape.
		/// </summary>
		Box,
		/// <summary>
		/// Use an infinite shape. No colliders will be created. Calculation handled internally.
		/// </summary>
		Infinite
	}
}
