using UnityEngine;

/// <summary>
/// The 3D gallery, on the "Main Camera": GalleryButton's arrows show the model with the next or
/// previous id (0 to 11), one at a time, and its first sound plays.
/// </summary>
public class GalleryHandler : MonoBehaviour {

	public GalleryModel[] models;
	public int currentID;

	public void OnArrowClick (int id) {
		models[currentID].sound1.GetComponent<AudioSource> ().Stop ();
		models[currentID].gameObject.SetActive (false);
		currentID = id;
		models[id].gameObject.SetActive (true);
		models[id].sound1.GetComponent<AudioSource> ().Play ();
	}
}
