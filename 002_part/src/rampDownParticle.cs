/*
 * Delays a particle emitter's start, then fades its emission out. Start saves the original rates
 * and stops emission; Update counts the delay down, turns emission on when it ends, and once
 * delayPlusTime more seconds pass scales both rates by a shrinking factor.
 */
using System;

[global::System.Serializable]
public partial class rampDownParticle : global::UnityEngine.MonoBehaviour
{
	public float origMinEmission;
	public float origMaxEmission;
	public float delayTime;
	public float delayPlusTime;
	public float rampDownTime;

	public virtual void Start()
	{
		origMinEmission = GetComponent<global::UnityEngine.ParticleEmitter>().minEmission;
		origMaxEmission = GetComponent<global::UnityEngine.ParticleEmitter>().maxEmission;
		GetComponent<global::UnityEngine.ParticleEmitter>().emit = false;
	}

	public virtual void Update()
	{
		if (delayTime + delayPlusTime > 0)
		{
			delayTime -= global::UnityEngine.Time.deltaTime;
		}
		if (delayTime <= 0)
		{
			if (!GetComponent<global::UnityEngine.ParticleEmitter>().emit)
			{
				GetComponent<global::UnityEngine.ParticleEmitter>().emit = true;
			}
		}
		if (delayTime + delayPlusTime <= 0)
		{
			GetComponent<global::UnityEngine.ParticleEmitter>().minEmission = origMinEmission * rampDownTime;
			GetComponent<global::UnityEngine.ParticleEmitter>().maxEmission = origMaxEmission * rampDownTime;
			// The factor starts at one and drops by one per second, clamped at zero.
			rampDownTime -= global::UnityEngine.Time.deltaTime;
			if (rampDownTime < 0)
			{
				rampDownTime = 0.0f;
			}
		}
	}

	public virtual void Main()
	{
	}

	public rampDownParticle()
	{
		rampDownTime = 1f;
	}
}
