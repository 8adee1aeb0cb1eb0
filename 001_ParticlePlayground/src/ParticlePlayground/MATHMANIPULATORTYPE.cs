using UnityEngine;

namespace ParticlePlayground
{
	/// <summary>
	/// Type of math calculations the manipulator should handle
	/// </summary>
	public enum MATHMANIPULATORTYPE
	{
		/// <summary>
		/// Sin.
		/// </summary>
		Sin,
		/// <summary>
		/// Cos.
		/// </summary>
		Cos,
		/// <summary>
		/// Lerp.
		/// </summary>
		Lerp,
		/// <summary>
		/// Add.
		/// </summary>
		Add,
		/// <summary>
		/// Subtract.
		/// </summary>
		Subtract
	}
}
