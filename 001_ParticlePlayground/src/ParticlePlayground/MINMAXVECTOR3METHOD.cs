namespace ParticlePlayground
{
	/// <summary>
	/// Enumerator specifying the method where to position the rectangular point.
	/// </summary>
	public enum MINMAXVECTOR3METHOD
	{
		/// <summary>
		/// Rectangular method. Points will be placed in a 3D rectangular shape between min and max Vector3.
		/// </summary>
		Rectangular,
		/// <summary>
		/// Rectangular (Linear) method. Points will be placed linearly through a 3D rectangular shape between min and max Vector3.
		/// </summary>
		RectangularLinear,
		/// <summary>
		/// Spherical mthod. Points will be placed in a 3D spherical shape between min and max Vector3.
		/// </summary>
		Spherical,
		/// <summary>
		/// Spherical (Linear) method. Points will be placed linearly through a 3D spherical shape between min and max Vector3.
		/// </summary>
		SphericalLinear
	}
}
