/*
 * On click, moves the gallery handler to the previous or next item, wrapping within ids 0 to 11,
 * or loads scene 0, as set by buttonType.
 */
using UnityEngine;

public class GalleryButton : MonoBehaviour {

	public int buttonType; 			// 1 for prev, 2 for next, 3 for Back
	private int id;
	private GalleryHandler galleryHandlerIns;

	// Use this for initialization
	void Start () {
		galleryHandlerIns = GameObject.Find ("Main Camera").GetComponent<GalleryHandler> ();
	}
	
	// OnClick
	void OnClick(){		
		switch(buttonType){
		case 1:
			id = galleryHandlerIns.currentID;
			// For example, prev at id 0 wraps to 11, and next at 11 wraps to 0.
			if(id <= 0){
				id = 11;
			}else{
				id = id - 1;
			}
			galleryHandlerIns.OnArrowClick (id);
			break;
		case 2:
			id = galleryHandlerIns.currentID;
			if(id >= 11){
				id = 0;
			}else{
				id = id + 1;
			}
			galleryHandlerIns.OnArrowClick (id);
			break;
		case 3:
			Application.LoadLevel (0);
			break;
		default:
			break;
		}
	}
}
