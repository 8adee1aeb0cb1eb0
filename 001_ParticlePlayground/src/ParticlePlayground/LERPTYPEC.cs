namespace ParticlePlayground
{
	/// <summary>
	/// Enumerator specifying the lerp type. Lerp type defines the type of target property to affect.
	/// </summary>
	public enum LERPTYPEC
	{
		/// <summary>
		/// Handle position and color.
		/// </summary>
		PositionColor,
		/// <summary>
		/// Only handle position.
		/// </summary>
		Position,
		/// <summary>
		/// Only handle color.
		/// </summary>
		Color
	}
}
