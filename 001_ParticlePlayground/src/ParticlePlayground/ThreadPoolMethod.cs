namespace ParticlePlayground
{
	/// <summary>
	/// Thread pooling methods
	/// </summary>
	public enum ThreadPoolMethod
	{
		/// <summary>
		/// Use a single ThreadPool pool.
		/// </summary>
		ThreadPool,
		/// <summary>
		/// Use Playground created and manually managed threads.
		/// </summary>
		PlaygroundPool
	}
}
