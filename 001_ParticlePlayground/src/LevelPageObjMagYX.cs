using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the zoo level page's scene objects; LevelhandleYX on the same object copies these
/// public fields by name when it starts.
/// </summary>
public class LevelPageObjMagYX : MonoBehaviour {

	public GameObject loadingImg;
	public GameObject CourseTips;
	public GameObject canvas;

	public Button CourseTipBtn;
	public Button btn_BuyCourses;
	public Button ActiveBtn;

	public GameObject panal_UnlockCourse;
	public GameObject panel_InAppPurchase;

	public AudioSource selectAS;
	public AudioSource changeLevelAS;

	public GameObject arrowImg;
	public Sprite clockSprite;
	public bool isLoaclJson;
	public bool isABDownFromLocal;
}
