/*
 * Puts the photo saved as <animalName>.jpg in persistent storage onto the material's main texture,
 * or clears that texture; a missing file leaves the material unchanged.
 */
using UnityEngine;

public class PutImageToAnimal : MonoBehaviour {

	public Material matInScene1;
	public string animalName;
	private Texture2D tex1;
	private byte[] bytes;

	// Use this for initialization
	void Start () {


	}

	private void ClearAniamlTexture(){

		matInScene1.mainTexture = null;


	}

	private void PutTexture(){
		if(System.IO.File.Exists(Application.persistentDataPath + "/"+ animalName + ".jpg")){

			Debug.Log ("get the texture to put");
			bytes = System.IO.File.ReadAllBytes(Application.persistentDataPath + "/"+ animalName + ".jpg");
			// LoadImage resizes this 800x600 texture to the decoded image.
			tex1 = new Texture2D(800,600);

			tex1.LoadImage(bytes);

			matInScene1.mainTexture = tex1;

			bytes = null;
		}
	}




	// Update is called once per frame
	void Update () {
	
	}
}
