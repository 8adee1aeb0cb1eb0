namespace ParticlePlayground
{
	/// <summary>
	/// Enumerator specifying the transition type of a manipulator property.
	/// </summary>
	public enum MANIPULATORPROPERTYTRANSITIONC
	{
		/// <summary>
		/// No transition. The value will snap to the new set value.
		/// </summary>
		None,
		/// <summary>
		/// The value will lerp to the new value.
		/// </summary>
		Lerp = 1,
		/// <summary>
		/// The value will lerp to the new value at a linear speed.
		/// </summary>
		Linear = 2
	}
}
