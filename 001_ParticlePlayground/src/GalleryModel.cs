using UnityEngine;

public class GalleryModel : MonoBehaviour {

	/// <summary>
	/// Two sound objects, assigned in the Inspector.
	/// </summary>
	public GameObject sound1;
	public GameObject sound2;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
