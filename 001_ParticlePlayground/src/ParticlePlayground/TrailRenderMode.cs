using System;

namespace ParticlePlayground
{
	/// <summary>
	/// Trail render mode for the material / texture
	/// </summary>
	[Flags]
	public enum TrailRenderMode
	{
		/// <summary>
		/// Automatically orient the trail towards the camera the mesh is rendered with (billboard)
		/// </summary>
		Billboard,
		/// <summary>
		/// Orient the trail orizontally
		/// </summary>
		Horizontal,
		/// <summary>
		/// Orient the trail vertically
		/// </summary>
		Vertical,
		/// <summary>
		/// Customize the render scale.
		/// </summary>
		CustomRenderScale
	}
}
