using UnityEngine;

namespace ParticlePlayground
{
	/// <summary>
	/// Math manipulator property.
	/// </summary>
	public enum MATHMANIPULATORPROPERTY
	{
		/// <summary>
		/// Affect the size.
		/// </summary>
		Size,
		/// <summary>
		/// Affect the rotation.
		/// </summary>
		Rotation,
		/// <summary>
		/// Affect the velocity.
		/// </summary>
		Velocity,
		/// <summary>
		/// Affect the position.
		/// </summary>
		Position
	}
}
