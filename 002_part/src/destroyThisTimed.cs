/*
 * Destroys its game object a set number of seconds after start, 15 by default.
 */
using System;

[Serializable]
public partial class destroyThisTimed : global::UnityEngine.MonoBehaviour
{
	public float destroyTime;

	public virtual void Start()
	{
		global::UnityEngine.Object.Destroy(gameObject, destroyTime);
	}

	public virtual void Update()
	{
	}

	public destroyThisTimed()
	{
		destroyTime = 15.0f;
	}

	public virtual void Main()
	{
	}
}
