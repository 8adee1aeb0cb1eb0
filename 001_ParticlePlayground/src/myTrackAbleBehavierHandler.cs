/*
 * Caches the first child transform, in both Awake and Start, and reads needRegister from
 * PlayerPrefs, which gives 0 when the key is absent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class myTrackAbleBehavierHandler: MonoBehaviour
{
	public Transform childTarget;
	private bool isOk = false;
	private float timer = 0.0f;
	private int _needRegister;


    void Awake(){

		childTarget = this.transform.GetChild (0);
	}

    void Start()
    {
        childTarget = this.transform.GetChild(0);

        _needRegister = PlayerPrefs.GetInt("needRegister");

    }

    void LateUpdate()
    {


        
    }


	IEnumerator TrackerFoundManager()
    {
		yield return new WaitForEndOfFrame();
	}
}
