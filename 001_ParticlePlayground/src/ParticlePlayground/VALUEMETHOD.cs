namespace ParticlePlayground
{
	/// <summary>
	/// Enumerator specifying the value formula to use.
	/// </summary>
	public enum VALUEMETHOD
	{
		/// <summary>
		/// Use a constant value.
		/// </summary>
		Constant,
		/// <summary>
		/// Use a random value between first and second value.
		/// </summary>
		RandomBetweenTwoValues
	}
}
