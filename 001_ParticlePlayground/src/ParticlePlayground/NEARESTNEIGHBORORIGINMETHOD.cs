namespace ParticlePlayground
{
	/// <summary>
	/// Enumerator specifying the determine the nearest neighbor method (points, Transform or Vector3).
	/// </summary>
	public enum NEARESTNEIGHBORORIGINMETHOD
	{
		/// <summary>
		/// Uses the same information as the source points. No additional Transform is required for this method.
		/// </summary>
		SourcePoint,
		/// <summary>
		/// Uses Vector3 which will be provided through code. No additional Transform is required for this method.
		/// </summary>
		Vector3,
		/// <summary>
		/// An additional Transform is required to use nearest neigbhor based on the Transforms world position.
		/// </summary>
		Transform
	}
}
