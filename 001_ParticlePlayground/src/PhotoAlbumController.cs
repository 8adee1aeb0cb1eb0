/*
 * Drives a three-tab photo album. Each tab shows one album root, whose Image slots are filled from
 * JPEG files in Application.persistentDataPath named after each slot's GameObject. ButtonClick
 * routes UI presses by the pressed object's tag: to tab switching, to a one-time album load, or to
 * opening and closing an enlarged view of one photo. The enlarged view keeps at most one texture
 * and sprite of its own, destroying the previous pair before it shows the next.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class PhotoAlbumController : MonoBehaviour {


	public GameObject InfoBoard;
	public GameObject photoBigForDetail;
	public Image photoBig;

	public GameObject forestAlbum;
	public GameObject oceanAlbum;
	public GameObject parkAlbum;

	string[] forestAnimalName = new string[]{};
	string[] oceanAnimalName = new string[]{};
	string[] parkAnimalName = new string[]{};

	public Image[] UITex_ForestAnimal;
	public Image[] UITex_OceanAnimal;
	public Image[] UITex_ParkAnimal;

    public Texture2D defaultTexture;
    

	/// <summary>
	/// Each flag is set the first time its tab button is pressed, so that album is read from disk
	/// only once. Start loads Forest without setting its flag, so the first Forest press loads it
	/// again.
	/// </summary>
	private bool trigger_ForestAlbum;
	private bool trigger_OceanAlbum;
	private bool trigger_ParkAlbum;
	private GameObject[] buttons ;
	private Texture2D bigPhotoTex;
	private Sprite bigPhotoSprite;

    private static Dictionary<string, int> ale;

	public GameObject userRegisterPage;




	// Use this for initialization
	void Start () {

		Debug.Log (Application.persistentDataPath);

     

		// The detail panel starts hidden, and Forest is the tab shown first.
		photoBigForDetail.SetActive(false);
		ShowDifferentAlbum("Forest");

		LoadPhotoFromLocalSave("Forest");
	}

	public void ButtonClick(GameObject button)
    {
		switch (button.tag) {

		case "ForestAlbum":
                ShowDifferentAlbum("Forest");
			   if (!trigger_ForestAlbum) {
					trigger_ForestAlbum = true;
					LoadPhotoFromLocalSave("Forest");
				}

		break;

		case "OceanAlbum":
            ShowDifferentAlbum("Ocean");
                 if (!trigger_OceanAlbum) {
					trigger_OceanAlbum = true;
					LoadPhotoFromLocalSave("Ocean");
				}

            break;

		case "ParkAlbum":
			    ShowDifferentAlbum("Park");
                if (!trigger_ParkAlbum) {
					trigger_ParkAlbum = true;
					LoadPhotoFromLocalSave("Park");
				}

			break;


		// The pressed photo's GameObject name doubles as the file's base name, so a button named
		// Lion opens Lion.jpg.
		case "AnimalPhoto":
			string animalName = button.name;
			ShowAndHideBigPhotoDetail(true,animalName);
			break;

		case "CancelBigPhoto":
			ShowAndHideBigPhotoDetail(false,null);
			break;

		case "Competition":

			break;

        case "pictureLink":
				Debug.Log ("go to links !!!");
				Application.OpenURL("http://www.parkapp.example/Download/app_inpage.html");
            break;


		default:
			break;

		}
	}




	




	private void LoadPhotoFromLocalSave(string  sceneName)
    {
		switch (sceneName) {


		case "Forest":
				ReadAndLoadPhoto(UITex_ForestAnimal);
			break;


		case "Ocean":
				ReadAndLoadPhoto(UITex_OceanAnimal);
			break;


		case "Park":
				ReadAndLoadPhoto(UITex_ParkAnimal);
			break;


		default:
			break;
		}

	}

	/// <summary>
	/// Slots without a matching file keep their current sprite. The 800x600 size is only a starting
	/// size, since LoadImage replaces it with the decoded image's size; each sprite spans the whole
	/// texture with a centred pivot.
	/// </summary>
	private void ReadAndLoadPhoto(Image[] sceneAnimalName)
    {
		for (int i = 0; i < sceneAnimalName.Length; i++) {

			//获取按钮显示图片
			if(System.IO.File.Exists(Application.persistentDataPath + "/"+ sceneAnimalName[i].name + ".jpg")){

				byte[] bytes = System.IO.File.ReadAllBytes(Application.persistentDataPath + "/"+ sceneAnimalName[i].name + ".jpg");

				Texture2D tex = new Texture2D(800,600);
				tex.LoadImage(bytes);
				//按钮显示图片

				Sprite sprite = Sprite.Create(tex,new Rect(0,0,tex.width,tex.height),new Vector2(0.5f,0.5f));

				sceneAnimalName[i].sprite = sprite;

				bytes = null;

			}


		}

	}






	private void ShowAndHideBigPhotoDetail(bool trigger, string name)
    {

        // Opening hands off to RetrivePhotoForBig, which decides visibility from whether the file
        // exists; both branches do nothing when photoBigForDetail is unassigned.
        if (trigger == true) {
			
            if (photoBigForDetail != null)
            {
				RetrivePhotoForBig(name);

			}
		} else
        {

			if (photoBigForDetail != null) {
				photoBigForDetail.SetActive(false);
			}
            

		}

	}

	/// <summary>
	/// A missing file hides the detail panel rather than leaving an older photo on screen.
	/// Destroying the previous sprite and texture before replacing them keeps only one enlarged
	/// image in memory across repeated opens.
	/// </summary>
	private void RetrivePhotoForBig(string name){

		//获取按钮显示图片
		if(System.IO.File.Exists(Application.persistentDataPath + "/"+ name + ".jpg")){


			byte[] bytes = System.IO.File.ReadAllBytes(Application.persistentDataPath + "/" + name + ".jpg");

			Texture2D tex = new Texture2D(800,600);
			tex.LoadImage(bytes);

			if (bigPhotoSprite != null) {
				Destroy(bigPhotoSprite);
				Destroy(bigPhotoTex);
			}

			Sprite sprite = Sprite.Create(tex,new Rect(0,0,tex.width,tex.height),new Vector2(0.5f,0.5f));

			photoBig.sprite = sprite;
			bigPhotoTex = tex;
			bigPhotoSprite = sprite;


			bytes = null;

			photoBigForDetail.SetActive(true);

		}else{
			photoBigForDetail.SetActive(false);
		}
	}

	/// <summary>
	/// For a known name exactly one album root ends up active; any other name leaves all three as
	/// they were.
	/// </summary>
	private void ShowDifferentAlbum(string albumName)
    {
		switch (albumName) {

            
		case "Forest":
            forestAlbum.SetActive(true);
            oceanAlbum.SetActive(false);
            parkAlbum.SetActive(false);

                break;

			case "Ocean":
            oceanAlbum.SetActive(true);
            forestAlbum.SetActive(false);
            parkAlbum.SetActive(false);

                break;

			case "Park":
            parkAlbum.SetActive(true);
            forestAlbum.SetActive(false);
            oceanAlbum.SetActive(false);

                break;

			default:
				break;
		}
	}



#region Retrive Info From Server

    private void GetInfoForBoard()
    {

      
       

    }

#endregion

    // Update is called once per frame
    void Update () {
	
	}
}
