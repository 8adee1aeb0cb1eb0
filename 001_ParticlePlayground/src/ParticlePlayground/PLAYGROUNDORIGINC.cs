namespace ParticlePlayground
{
	/// <summary>
	/// Enumerator that specifies the position position of the Playground.
	/// </summary>
	public enum PLAYGROUNDORIGINC
	{
		/// <summary>
		/// The Playground will be located on its local position. Origin will be top left.
		/// </summary>
		TopLeft,
		/// <summary>
		/// The Playground will be located on its local position. Origin will be top center.
		/// </summary>
		TopCenter,
		/// <summary>
		/// The Playground will be located on its local position. Origin will be top right.
		/// </summary>
		TopRight,
		/// <summary>
		/// The Playground will be located on its local position. Origin will be middle left.
		/// </summary>
		MiddleLeft,
		/// <summary>
		/// The Playground will be located on its local position. Origin will be middle center.
		/// </summary>
		MiddleCenter,
		/// <summary>
		/// The Playground will be located on its local position. Origin will be middle right.
		/// </summary>
		MiddleRight,
		/// <summary>
		/// The Playground will be located on its local position. Origin will be bottom left.
		/// </summary>
		BottomLeft,
		/// <summary>
		/// The Playground will be located on its local position. Origin will be bottom center.
		/// </summary>
		BottomCenter,
		/// <summary>
		/// The Playground will be located on its local position. Origin will be bottom right.
		/// </summary>
		BottomRight
	}
}
