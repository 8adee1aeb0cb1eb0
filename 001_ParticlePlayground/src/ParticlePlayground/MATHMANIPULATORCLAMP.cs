using UnityEngine;

namespace ParticlePlayground
{
	/// <summary>
	/// Math manipulator clamp type.
	/// </summary>
	public enum MATHMANIPULATORCLAMP
	{
		/// <summary>
		/// No clamping.
		/// </summary>
		None,
		/// <summary>
		/// Clamp in value.
		/// </summary>
		ClampInValue,
		/// <summary>
		/// Clamp out value.
		/// </summary>
		ClampOutValue
	}
}
