namespace ParticlePlayground
{
	/// <summary>
	/// Transition type.
	/// </summary>
	public enum TRANSITIONTYPEC
	{
		/// <summary>
		/// Linear transition.
		/// </summary>
		Linear,
		/// <summary>
		/// Ease in.
		/// </summary>
		EaseIn,
		/// <summary>
		/// Ease out.
		/// </summary>
		EaseOut
	}
}
