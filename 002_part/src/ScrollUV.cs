/*
 * Scrolls the main texture each frame by adding speed times frame time to per-axis offsets and
 * writing them to the material.
 */
using System;

[global::System.Serializable]
public partial class ScrollUV : global::UnityEngine.MonoBehaviour
{
	public float offsetX;
	public float offsetY;
	public float scrollSpeed_X;
	public float scrollSpeed_Y;

	public virtual void Update()
	{
		offsetX += global::UnityEngine.Time.deltaTime * scrollSpeed_X;
		// At the default speed of 0.5, the offset passes 10 after about 20 seconds and restarts
		// from zero.
		if (offsetX > 10 || offsetX < -10)
		{
			offsetX = 0.0f;
		}
		offsetY += global::UnityEngine.Time.deltaTime * scrollSpeed_Y;
		if (offsetY > 10 || offsetY < -10)
		{
			offsetY = 0.0f;
		}
		GetComponent<global::UnityEngine.Renderer>().material.mainTextureOffset = new global::UnityEngine.Vector2(offsetX, offsetY);
	}

	public virtual void Main()
	{
	}

	public ScrollUV()
	{
		scrollSpeed_X = 0.5f;
		scrollSpeed_Y = 0.5f;
	}
}
