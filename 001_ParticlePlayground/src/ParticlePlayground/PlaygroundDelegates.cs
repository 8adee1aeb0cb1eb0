namespace ParticlePlayground
{
	/// <summary>
	/// Callback receiving a follower.
	/// </summary>
	public delegate void OnPlaygroundFollower(PlaygroundFollower follower);

	/// <summary>
	/// Callback receiving an event particle.
	/// </summary>
	public delegate void OnPlaygroundParticle(PlaygroundEventParticle particle);
}
