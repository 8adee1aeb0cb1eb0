namespace ParticlePlayground
{
	/// <summary>
	/// Enumerator specifying the types of collision systems.
	/// </summary>
	public enum COLLISIONTYPEC
	{
		/// <summary>
		/// Use 3D Physics collision.
		/// </summary>
		Physics3D,
		/// <summary>
		/// Use 2D Physics collision.
		/// </summary>
		Physics2D
	}
}
