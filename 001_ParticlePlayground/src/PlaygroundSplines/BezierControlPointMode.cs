using UnityEngine;

namespace PlaygroundSplines
{
	/// <summary>
	/// Control modes for splines.
	/// </summary>
	public enum BezierControlPointMode
	{
		/// <summary>
		/// Control points are aligned together (control points A and B)
		/// </summary>
		Aligned,
		/// <summary>
		/// Control points are mirrored to same positions.
		/// </summary>
		Mirrored,
		/// <summary>
		/// Control points are free and can be places independently.
		/// </summary>
		Free,
	}
}
