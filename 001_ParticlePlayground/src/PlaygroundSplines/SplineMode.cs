using UnityEngine;

namespace PlaygroundSplines
{
	/// <summary>
	/// Spline mode.
	/// </summary>
	public enum SplineMode
	{
		/// <summary>
		/// Points are stored in a Vector3.
		/// </summary>
		Vector3,
		/// <summary>
		/// Points are stored in a Vector3 that are derived from a Transform.
		/// </summary>
		Transform
	}
}
