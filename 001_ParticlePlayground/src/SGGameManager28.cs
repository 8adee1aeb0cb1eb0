using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using OpenCVForUnity;

using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using LitJson;


public class SGGameManager28: MonoBehaviour {

	public static SGGameManager28 Instance;

	public OpenCVForUnitySample.WebCamTextureToMatSample quadQTMat;

	public Mat rgbMat;

	public AudioSource effectAS1;
	public AudioSource effectAS2;
	public AudioSource effectAS3;
	public AudioSource effectAS4;
	public AudioSource bgmAS;

	public GameObject quitImg;
	public GameObject quitBtn;
	public GameObject cancelBtn;
	public GameObject modelCamera;
	public GameObject mcamPlane;
	public GameObject bgPlane;
	public GameObject previewPlane;
	public GameObject mainCamera;
	public GameObject targetPlane;
	public GameObject Quad;

	public List<GameObject> Num_List = new List<GameObject>();

	public GameObject jdtModel;
	public GameObject smkModel;

	public GameObject model;
	public GameObject wind;
	public GameObject ground;

	public Material[] materialArray;

	public Material randomMat;


	public GameObject Background;

	public GameObject loadingImg;
	public GameObject cameraLostImg;
	public GameObject gameUI;

	public GameObject effect1;
	public GameObject effect2;
	public GameObject effect3;
	public GameObject effect4;

	public Dictionary<string,AudioClip> audioDict;

	public Material faceMaterial;

	WWW resBundle;

	public Texture2D[] targetImgTexture;
	public Texture2D[] huaTexture;

	UnityEngine.Object resources;

	public JsonData aBURLJd;
	public bool abLocalDownload;
	public bool resourceDownload;

	public AudioSource gameAS;

	public Sprite objSprite;

	public Material hua1Material;
	public Material hua2Material;

	#region 游戏对象
	Component gameObjectManagerComp;
	#endregion


	Texture2D texture;
	Texture2D previewTexture;
	Color32[] colors;
	Mat targetMat;

	bool foundedTagetColor;

	bool loadingOver;
	bool setGameControl;
	bool isModelShowOver;

	int openedLessonNum;
	int openedLevelNum;

	string ABJdOfStrStr = "ABJdOfStr";
	string openedLessonNumStr = "OpenedLessonNum";
	string LeTVCameraCheckStr = "IsLetvCameraFound";
	string isGameBackToLevelStr = "IsGameBackToLevel";

	CascadeClassifier cascade;
	MatOfRect faces;
	OpenCVForUnity.Rect[] faceRects;
	float faceFoundTime;


	AnimatorStateInfo modelAniState;
	int modelAniStateIndex = 1;

	AnimatorStateInfo jdtAniState;
	int jdtAniStateIndex = 1;

	float foundedTime;


	UnityEngine.Object modelPreb;

	public ServerForCamera camServer;
	public GameObject serverForCameraObj;
	public GameObject broadCastObj;
	public bool openCamServer;

	void Awake(){
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		Instance = this;
	}

	void Start () {
		materialArray = new Material[4];
		targetImgTexture = new Texture2D[10];
		huaTexture = new Texture2D[4];
		audioDict = new Dictionary<string,AudioClip>();

		openedLessonNum = 28;

		GetGameObjectFromManager();
		gameAS = modelCamera.GetComponent<AudioSource>();


		rgbMat = new Mat();

		if(WebCamTexture.devices.Length == 0 || PlayerPrefs.GetString(LeTVCameraCheckStr) != "true"){
			initServerCamera();
			print("camera not found !!!");
		}else{
			quadQTMat = Quad.AddComponent<OpenCVForUnitySample.WebCamTextureToMatSample>();
			print("camera found !!!");
		}

	}

	void Update () {

		InputDetect();

		if(!loadingOver)
			return;

		if(!setGameControl && isModelShowOver){
			setGameControl = true;
			gameAS.clip = audioDict["try"];
			gameAS.Play();
			bgmAS.loop = true;
			bgmAS.Play();
			AddComponentToModel();
		}

		if((quadQTMat != null && quadQTMat.rgbaMat != null) || (camServer != null && camServer.texture != null)){

			if(camServer != null && camServer.clientConnected){
				Mat rgbaMat = new Mat (camServer.texture.height, camServer.texture.width, CvType.CV_8UC4);
				Utils.texture2DToMat (camServer.texture, rgbaMat);
				rgbaMat.copyTo (rgbMat);
				rgbaMat.release ();

				if(cameraLostImg.activeSelf){
					cameraLostImg.SetActive(false);
					mainCamera.GetComponent<Camera>().orthographicSize = 180;
					if(Quad.GetComponent<MeshRenderer>().material.mainTexture == null){
						Quad.GetComponent<MeshRenderer>().material.mainTexture = camServer.texture;
						targetPlane.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(-1,1);
						Quad.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(-1,1);
					}
				}
			}else if(WebCamTexture.devices.Length != 0 && PlayerPrefs.GetString(LeTVCameraCheckStr) == "true"){
				quadQTMat.rgbaMat.copyTo (rgbMat);
			}else{
				if(!cameraLostImg.activeSelf){
					cameraLostImg.SetActive(true);
				}
				return;
			}

			Core.flip (rgbMat, rgbMat, 1);

			if (colors == null) {
				colors = new Color32[rgbMat.width () * rgbMat.height ()];
				texture = new Texture2D (rgbMat.width (), rgbMat.height (), TextureFormat.RGBA32, false);
				previewTexture = new Texture2D (rgbMat.width (), rgbMat.height (), TextureFormat.RGBA32, false);

				mcamPlane.GetComponent<Renderer> ().material.mainTexture = texture;
				previewPlane.GetComponent<Renderer> ().material.mainTexture = previewTexture;

				print(Quad.transform.lossyScale);
				targetPlane.transform.localScale = new Vector3(Quad.transform.localScale.x/10 , 1 , Quad.transform.localScale.y/10);

				SetTargetRect();
			}

			if(!foundedTagetColor){

				float camRatio = (float)rgbMat.width()/(float)rgbMat.height();


				Mat newDetectMat;

				if(camRatio <= 1.4 && camRatio >= 1.3){
					int lessHeight = (int)(rgbMat.height() - 0.5625f*rgbMat.width())/2;
					OpenCVForUnity.Rect roiMat = new OpenCVForUnity.Rect(0,lessHeight,rgbMat.width(),(int)(0.5625f*rgbMat.width()));
					newDetectMat = new Mat(rgbMat,roiMat);
					Imgproc.resize(newDetectMat,newDetectMat,new Size(160 , 90));
				}else{
					newDetectMat = new Mat();
					Imgproc.resize(rgbMat,newDetectMat,new Size(160 , 90));
				}


				if (DetectColor (newDetectMat, "yellow")) {
					if(foundedTime <= 0.2f){
						foundedTime += Time.deltaTime;
					}
					print ("found!!!!!!" + foundedTime);
					if(foundedTime > 0.2f){
						jdtModel.GetComponent<Animator>().SetBool("found",true);
						if (!jdtModel.GetComponent<AudioSource>().isPlaying) {
							jdtModel.GetComponent<AudioSource>().Play();
						}
					}

				}else{
					foundedTime -= Time.deltaTime*2;
					if(foundedTime <= 0f){
						foundedTime = 0f;
						jdtModel.GetComponent<Animator>().SetBool("found",false);
						if (jdtModel.GetComponent<AudioSource>().isPlaying) {
							jdtModel.GetComponent<AudioSource>().Stop();
						}
					}
				}

				jdtModelAnimationContorl();
			}

		}


		modelAnimationContorl();

		rgbMat.release ();
	}

	void initServerCamera(){

		GameObject noticeText = new GameObject("noticeText");
		Text noticeTextText = noticeText.AddComponent<Text>();
		noticeTextText.font = cameraLostImg.GetComponentsInChildren<Text>(true)[0].font;
		noticeTextText.fontSize = 15;
		noticeTextText.text = "当前游戏支持手机摄像头连接，您可以将电视停留在此界面，然后使用手机版《爱手工》开启同步功能连接到电视。";  
		noticeText.transform.SetParent(cameraLostImg.transform);
		noticeText.GetComponent<RectTransform> ().anchoredPosition3D = new Vector3 (-60, -140, 0);
		noticeText.GetComponent<RectTransform> ().sizeDelta = new Vector2 (317 , 75);
		noticeText.transform.localScale = new Vector3 (1, 1, 1);

		serverForCameraObj = new GameObject ("ServerForCamera");
		camServer = serverForCameraObj.AddComponent<ServerForCamera> ();
	}

	void InputDetect(){
		#if UNITY_ANDROID || UNITY_WP8 || UNITY_IPHONE
		if (Input.GetKeyUp (KeyCode.Escape)) {
		#else
		if (Input.GetKeyUp (KeyCode.Escape)) {
		#endif
			if(loadingImg.activeSelf)
				return;
			if(gameUI.transform.Find("winImg").gameObject.activeSelf)
				return;
			if(cameraLostImg.activeSelf){
				quitBtnEneter();
				return;
			}
			if(quitImg.activeSelf){
				quitImg.SetActive(false);
			}else{
				quitImg.SetActive(true);
				EventSystem.current.SetSelectedGameObject(cancelBtn);
			}
		} 

		KeyCode bkeyCode ;
		KeyCode akeyCode ;
		bkeyCode = (KeyCode)10;
		akeyCode = KeyCode.A;
		if (Input.GetKeyUp (bkeyCode) || Input.GetKeyUp (akeyCode) || Input.GetKeyUp (KeyCode.L)) {
			if(EventSystem.current.currentSelectedGameObject != null)
				EventSystem.current.currentSelectedGameObject.GetComponent<Button>().onClick.Invoke();
		}
	}

	public void SetTargetRect(){
		Mat targetRgbaMat = new Mat (targetImgTexture[2].height, targetImgTexture[2].width, CvType.CV_8UC4);
		Utils.texture2DToMat (targetImgTexture[2], targetRgbaMat);

		List<Mat> channelsList = new List<Mat> ();  
		Core.split(targetRgbaMat, channelsList); 

		targetMat = channelsList [3];
		Imgproc.threshold (targetMat, targetMat, 8, 255, Imgproc.THRESH_BINARY_INV);

		float objRatio = (float)targetMat.width()/(float)targetMat.height();

		Mat newObjFindMat;

		if(objRatio <= 1.4 && objRatio >= 1.3){
			int lessHeight = (int)(targetMat.height() - 0.5625f*targetMat.width())/2;
			OpenCVForUnity.Rect roiMat = new OpenCVForUnity.Rect(0,lessHeight,targetMat.width(),(int)(0.5625f*targetMat.width()));
			print(lessHeight + "  , " + (1920f/1080f) + "  ,  " + targetMat.width() + " , " + targetMat.height() + "  ,  " + roiMat);
			newObjFindMat = new Mat(targetMat,roiMat);
		}else{
			newObjFindMat = targetMat;
		}

		targetMat = newObjFindMat;

		Imgproc.resize (targetMat, targetMat, new Size (160, 90));

		targetRgbaMat.release ();

	}

	public bool DetectColor(Mat srcMat , string trackColor){
		bool founded = false;
		Mat trackedMat;
		trackedMat = ColorTrack (srcMat, trackColor);

		Mat ContourMat = new Mat ();
		trackedMat.copyTo (ContourMat, targetMat);

		Mat newColorMat = new Mat();
		ContourMat.copyTo (newColorMat);

		List<MatOfPoint> contours = new List<MatOfPoint>();
		Mat hierarchy = new Mat();
		Imgproc.findContours (ContourMat, contours, hierarchy, Imgproc.RETR_CCOMP  , Imgproc.CHAIN_APPROX_SIMPLE);

		List<MatOfPoint> newColorContours = new List<MatOfPoint>();
		Mat newColorhierarchy = new Mat();
		Imgproc.findContours (newColorMat, newColorContours, newColorhierarchy, Imgproc.RETR_EXTERNAL   , Imgproc.CHAIN_APPROX_SIMPLE);



		if ((contours.Count > 1)  && (newColorContours.Count == 1 )) {
			founded = true;
		}

		ContourMat.release ();
		newColorMat.release ();
		hierarchy.release ();
		newColorhierarchy.release ();
		trackedMat.release ();

		return founded;
	}

	public Mat ColorTrack(Mat srcMat ,Size setResize, Scalar minScalar,Scalar maxScalar){

		Mat resize = new Mat();
		Mat hsvMat = new Mat();
		Mat resultMat = new Mat();
		Mat maskMat = new Mat();

		Imgproc.resize (srcMat, resize, setResize);

		Imgproc.cvtColor (resize, resultMat, Imgproc.COLOR_BGR2HSV);

		Core.inRange (resultMat,minScalar,maxScalar , maskMat);

		Mat elementA ;
		Mat elementB ;
		Mat elementC ;

		elementA = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7));
		elementB = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(14, 14));
		elementC = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(6, 6));

		Imgproc.morphologyEx(maskMat, maskMat, Imgproc.MORPH_CLOSE,elementA);
		Imgproc.erode (maskMat, maskMat, elementC);
		Imgproc.dilate (maskMat, maskMat, elementB );
		Imgproc.morphologyEx(maskMat, maskMat, Imgproc.MORPH_CLOSE,elementA);

		resize.release ();
		hsvMat.release ();
		resultMat.release ();
		elementA.release();
		elementB.release();
		elementC.release();

		return maskMat;
	}

	public Mat ColorTrack(Mat srcMat , string trackColor){

		Mat cropedMat = new Mat();
		srcMat.copyTo (cropedMat, targetMat);

		Mat input = cropedMat;

		Mat hsvMat = new Mat();
		Mat resultMat = new Mat();
		Mat maskMat = new Mat();

		if (trackColor == "blue") {
			Imgproc.cvtColor (input, hsvMat, Imgproc.COLOR_RGB2HSV);
			Core.inRange (hsvMat, 
				new Scalar (100, 72, 165), new Scalar (122, 255, 255), maskMat); //blue1!!
		}else if(trackColor == "orange"){
			Imgproc.cvtColor (input, hsvMat, Imgproc.COLOR_BGR2HSV);
			Core.inRange (hsvMat, 
				new Scalar (49, 115, 164), new Scalar (117, 255, 255), maskMat); //orange1!!
		}else if(trackColor == "yellow"){
			Imgproc.cvtColor (input, hsvMat, Imgproc.COLOR_RGB2HSV);
			Core.inRange (hsvMat, 
				new Scalar (20, 55.78f, 239), new Scalar (60, 171.89f, 255), maskMat); //yellow1!!
		}else if(trackColor == "red"){
			Imgproc.cvtColor (input, hsvMat, Imgproc.COLOR_BGR2HSV);
			Core.inRange (hsvMat, 
				new Scalar (115,98,0), new Scalar (141 , 255 , 255), maskMat); //red1!!
		}else if(trackColor == "green"){
			Imgproc.cvtColor (input, hsvMat, Imgproc.COLOR_BGR2HSV);
			Core.inRange (hsvMat, 
				new Scalar (35.35f,95.62f,103.59f), new Scalar (56.62f , 255 , 255), maskMat); //green1!!
		}else{
			Imgproc.cvtColor (input, hsvMat, Imgproc.COLOR_RGB2HSV);
			Core.inRange (hsvMat, 
				new Scalar (100, 72, 165), new Scalar (122, 255, 255), maskMat); //blue1!!
		}

		Mat elementA ;
		Mat elementB ;
		Mat elementC ;

		elementA = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7));
		elementB = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(14, 14));
		elementC = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7));

		Imgproc.morphologyEx(maskMat, maskMat, Imgproc.MORPH_CLOSE,elementA);
		Imgproc.erode (maskMat, maskMat, elementC);
		Imgproc.dilate (maskMat, maskMat, elementB );
		Imgproc.morphologyEx(maskMat, maskMat, Imgproc.MORPH_CLOSE,elementA);

		Imgproc.threshold (maskMat, maskMat, 0, 255, Imgproc.THRESH_BINARY_INV);

		cropedMat.release ();
		hsvMat.release ();
		resultMat.release ();
		elementA.release();
		elementB.release();
		elementC.release();

		return maskMat;
	}

	public void FindMaxContours(Mat src, List<MatOfPoint> contours, out int maxIndex, out double maxArea){
		double tempArea = 0;
		double _maxArea = 0;
		Mat _hierarchy = new Mat();
		Mat _maskMat = new Mat ();
		src.copyTo (_maskMat);

		int _maxIndex = 0;
		Imgproc.findContours(_maskMat, contours, _hierarchy, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);

			if(contours.Count > 0){

				float[] radius = new float[1];
				Point center = new Point();

				List<MatOfPoint2f> contours_poly2f = new List<MatOfPoint2f> ();
				for (int i = 0; i < contours.Count; i++) {
					MatOfPoint2f contour_poly2f = new MatOfPoint2f (contours[i].toArray());
					contours_poly2f.Add(contour_poly2f);
					tempArea = Imgproc.contourArea (contours [i]);
					if (tempArea > _maxArea) {
						_maxArea = tempArea;
						_maxIndex = i;
					}
				}
			}

		maxArea = _maxArea;
		maxIndex = _maxIndex;
		_hierarchy.release ();
	}

	public void PlayModelAnimation(){
		
	}

	public void ColorFoundedFunc(){
		foundedTagetColor = true;
		targetPlane.SetActive (false);
		StartCoroutine (WaitForSetActive (effect1, true , 0));
		StartCoroutine (WaitForSetActive (effect2, true , 2));
		StartCoroutine (WaitForSetActive (effect4, true , 3));
		StartCoroutine (WaitForSetActive (effect2, false , 9.5f));
		StartCoroutine (WaitForSetActive (effect4, false , 9f));
		StartCoroutine (WaitForSetActive (modelCamera, true , 0.0f));
		StartCoroutine (WaitForSetActive (model, true , 1.0f));
		print ("ColorFoundedFunc !!!!!!!!!");
	}

		
	IEnumerator WaitForPlayAS(AudioSource audioSource , float second){
		yield return new WaitForSeconds(second);
		audioSource.Play ();
	}

	IEnumerator WaitForSetActive(GameObject go , bool act , float second){
		yield return new WaitForSeconds(second);
		go.SetActive (act);
	}

	public void modelAnimationContorl(){

		modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
		if(modelAniStateIndex == modelAniState.fullPathHash)
			return;
		if(modelAniState.IsName("yidong")){
			isModelShowOver = true;
		}
		modelAniStateIndex = modelAniState.fullPathHash;
	}

	public void jdtModelAnimationContorl(){

		jdtAniState = jdtModel.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
		if(jdtAniStateIndex == jdtAniState.fullPathHash)
			return;
		if(jdtAniState.IsName("over")){
			ColorFoundedFunc();
		}
		jdtAniStateIndex = jdtAniState.fullPathHash;
	}

	public void GameAudioPlay(string AudioName , bool justPlay){
		if(gameAS.isPlaying){
			if(justPlay){
				gameAS.Stop();
				gameAS.clip = audioDict[AudioName];
				gameAS.Play();
			}
		}else{
			gameAS.clip = audioDict[AudioName];
			gameAS.Play();
		}
	}


	//设置按钮等需要的功能
	public void SetBtnFunc(){
		quitBtn.GetComponent<Button>().onClick.AddListener(quitBtnEneter);
		cancelBtn.GetComponent<Button>().onClick.AddListener(cancelBtnEneter);
	}

	public void quitBtnEneter(){
		StartCoroutine(UnloadResources());
	}

	public void againBtnEneter(){
		print ("play again !!!!!");
	}

	public void backBtnEneter(){
		quitImg.SetActive (true);
	}

	public void cancelBtnEneter(){
		quitImg.SetActive (false);
	}

	IEnumerator UnloadResources(){
		if(resBundle != null && resBundle.assetBundle != null){
			resBundle.assetBundle.Unload(false);
			yield return null;
		}
		resources =	null;
		#pragma warning disable 618
		Resources.UnloadUnusedAssets ();
		#pragma warning restore 618
		yield return null;
		PlayerPrefs.SetString(isGameBackToLevelStr , "true");
		SceneManager.LoadScene ("LevelSG");
	}


	//从manager游戏对象拿到的初始化参数
	void GetGameObjectFromManager(){

		foreach(Component comp in GetComponents<Component>()){
			if(comp.GetType().Name == "GameObjMagSG"){
				gameObjectManagerComp = comp;
			}
		}

		foreach(FieldInfo field in gameObjectManagerComp.GetType().GetFields()){
			foreach(FieldInfo field1 in this.GetType().GetFields()){
				if(field.Name == field1.Name){
					if(field.Name == "ResDownLoadPath" || field.Name == "ddGuideModelPath"){
						if(field.GetValue(gameObjectManagerComp).ToString() != string.Empty)
							field1.SetValue(this , field.GetValue(gameObjectManagerComp));
					}else{
						field1.SetValue(this , field.GetValue(gameObjectManagerComp));
					}
				}
			}
		}

		#region 加载资源
		if(!resourceDownload){
			StartCoroutine (LoadingModelFromAssetBundle ());
		}else{
			StartCoroutine (LoadingModelFromResource ());
		}

		StartCoroutine (LoadingGameUIPrefab ());
		#endregion
	}


	#region 加载资源
	IEnumerator LoadingGameUIPrefab(){
		yield return null;
		if(!resourceDownload){
			string ResDownLoadPath = aBURLJd["GAMESG"]["GAMEUI"].ToString();
			if(abLocalDownload){
				ResDownLoadPath = "file://" + Application.dataPath + "/ABs/AndroidBundle/sggameui";
			}
			WWW gameuiBundle = WWW.LoadFromCacheOrDownload (ResDownLoadPath , 1);
			yield return gameuiBundle;
			if(gameuiBundle.error != null){
				Debug.Log("gameuiBundle 加载 出错  !!!!!");
				while (!resBundle.isDone) yield return null;
				quitBtnEneter();
				yield break;
			}
			AssetBundleRequest modelPrebReq = gameuiBundle.assetBundle.LoadAssetAsync("gameUI",typeof(GameObject));
			yield return modelPrebReq;
			UnityEngine.Object modelPreb = modelPrebReq.asset;

			gameUI = (GameObject)GameObject.Instantiate(modelPreb);
			gameUI.SetActive(false);
			yield return null;
			modelPreb = null;

			gameUI.transform.parent = quitImg.transform.parent;
			gameUI.transform.localPosition = new Vector3(0,0,0);
			gameUI.transform.localScale = new Vector3(1 ,1 ,1);
			gameuiBundle.assetBundle.Unload(false);
		}else{
			modelPreb = Resources.Load("SGGame/GameUI/gameUI" , typeof(GameObject));
			gameUI = (GameObject)GameObject.Instantiate(modelPreb);
			gameUI.SetActive(false);
			yield return null;
			modelPreb = null;

			gameUI.transform.parent = quitImg.transform.parent;
			gameUI.transform.localPosition = new Vector3(0,0,0);
			gameUI.transform.localScale = new Vector3(1 ,1 ,1);
		}
	}

	IEnumerator LoadingModelFromResource(){

		modelPreb = Resources.Load("SGGame/"+openedLessonNum+"/Model/fengc_1108" , typeof(GameObject));
		model = (GameObject)GameObject.Instantiate(modelPreb);
		yield return null;
		modelPreb = null;
		model.transform.parent = modelCamera.transform;
		model.transform.localPosition = new Vector3(0 ,-0.09f ,0.8f);
		model.transform.localEulerAngles = new Vector3(0,-180 , 0);
		model.transform.localScale = new Vector3(1.1f , 1.1f , 1.1f);

		modelPreb = Resources.Load("SGGame/"+openedLessonNum+"/Model/BackGround" , typeof(GameObject));
		Background = (GameObject)GameObject.Instantiate(modelPreb);
		Background.SetActive(false);
		yield return null;
		modelPreb = null;
		Background.transform.parent = modelCamera.transform;
		Background.transform.localPosition = new Vector3(0 ,0 ,20);
		Background.transform.localEulerAngles = new Vector3(90 , 180 , 0);
		Background.transform.localScale = new Vector3(1.6f , 1f , 0.9f);

		modelPreb = Resources.Load("SGGame/"+openedLessonNum+"/Model/fengc_x1" , typeof(GameObject));
		wind = (GameObject)GameObject.Instantiate(modelPreb);
		wind.SetActive(false);
		yield return null;
		modelPreb = null;
		wind.transform.parent = modelCamera.transform;

		modelPreb = Resources.Load("SGGame/"+openedLessonNum+"/Model/fengc_x2" , typeof(GameObject));
		ground = (GameObject)GameObject.Instantiate(modelPreb);
		ground.SetActive(false);
		yield return null;
		modelPreb = null;
		ground.transform.parent = modelCamera.transform;
		ground.transform.localPosition = new Vector3(0 ,-0.125f ,0.8f);
		ground.transform.localEulerAngles = new Vector3(0,180 , 0);
		ground.transform.localScale = new Vector3(1 , 1 , 1);

		modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

		//targetImgTexture
		resources = Resources.Load("SGGame/"+openedLessonNum+"/Image/t1" , typeof(Texture2D));
		yield return null;
		targetImgTexture[0] = resources as Texture2D;
		resources = null;
		yield return null;
		resources = Resources.Load("SGGame/"+openedLessonNum+"/Image/objImg" , typeof(Sprite));
		yield return null;
		objSprite = resources as Sprite;
		resources = null;
		yield return null;

		resources = Resources.Load("SGGame/"+openedLessonNum+"/Image/t3" , typeof(Texture2D));
		yield return null;
		targetImgTexture[2] = resources as Texture2D;
		resources = null;
		yield return null;


		resources = Resources.Load("SGGame/"+openedLessonNum+"/Audio/zhichulai" , typeof(AudioClip));
		yield return null;
		AudioClip audio1 = resources as AudioClip;
		resources = null;
		yield return null;
		audioDict.Add(audio1.name , audio1);

		resources = Resources.Load("SGGame/"+openedLessonNum+"/Audio/daojuchufa" , typeof(AudioClip));
		yield return null;
		AudioClip audiodaoju1 = resources as AudioClip;
		resources = null;
		yield return null;
		audioDict.Add(audiodaoju1.name , audiodaoju1);

		resources = Resources.Load("SGGame/"+openedLessonNum+"/Audio/greatending" , typeof(AudioClip));
		yield return null;
		AudioClip audio3 = resources as AudioClip;
		resources = null;
		yield return null;
		audioDict.Add(audio3.name , audio3);



		resources = Resources.Load("SGGame/"+openedLessonNum+"/Audio/yidong" , typeof(AudioClip));
		yield return null;
		AudioClip audio5 = resources as AudioClip;
		resources = null;
		yield return null;
		audioDict.Add(audio5.name , audio5);

		resources = Resources.Load("SGGame/"+openedLessonNum+"/Audio/bgm" , typeof(AudioClip));
		yield return null;
		AudioClip audio6 = resources as AudioClip;
		resources = null;
		yield return null;
		audioDict.Add(audio6.name , audio6);

		resources = Resources.Load("SGGame/"+openedLessonNum+"/Audio/try" , typeof(AudioClip));
		yield return null;
		AudioClip audio7 = resources as AudioClip;
		resources = null;
		yield return null;
		audioDict.Add(audio7.name , audio7);

		resources = Resources.Load("SGGame/"+openedLessonNum+"/Audio/shibai" , typeof(AudioClip));
		yield return null;
		AudioClip audio8 = resources as AudioClip;
		resources = null;
		yield return null;
		audioDict.Add(audio8.name , audio8);


		bgmAS.clip = audioDict[audio6.name];
		gameAS.clip = audioDict[audio1.name];


		SetBtnFunc();

		loadingOver = true;
		targetPlane.GetComponent<MeshRenderer> ().material.mainTexture = targetImgTexture [0];
		loadingImg.SetActive(false);
	}

	IEnumerator LoadingModelFromAssetBundle(){
		if(aBURLJd == null){
			aBURLJd = JsonMapper.ToObject(PlayerPrefs.GetString(ABJdOfStrStr));
		}
		print("openedLessonNum:  " + openedLessonNum);
		string ResDownLoadPath = aBURLJd["GAMESG"]["AB"+openedLessonNum].ToString();
		if(abLocalDownload){
			ResDownLoadPath = "file://" + Application.dataPath + "/ABs/AndroidBundle/sggame" + openedLessonNum + "ab";
		}
		resBundle = WWW.LoadFromCacheOrDownload (ResDownLoadPath , 1);
		yield return resBundle;

		if(resBundle.error != null){
			Debug.Log("ab 加载 出错  !!!!!   " + resBundle.error);
			SetBtnFunc();
			loadingImg.SetActive(false);
			yield break;
		}
		if(resBundle.isDone){

			AssetBundleRequest modelPrebReq = resBundle.assetBundle.LoadAssetAsync("fengc_1108",typeof(GameObject));
			yield return modelPrebReq;
			modelPreb = modelPrebReq.asset;


			model = (GameObject)GameObject.Instantiate(modelPreb);
			yield return null;
			modelPreb = null;
			model.transform.parent = modelCamera.transform;
			model.transform.localPosition = new Vector3(0 ,-0.09f ,0.8f);
			model.transform.localEulerAngles = new Vector3(0,-180 , 0);
			model.transform.localScale = new Vector3(1.1f , 1.1f , 1.1f);

			modelPrebReq = resBundle.assetBundle.LoadAssetAsync("BackGround",typeof(GameObject));
			yield return modelPrebReq;
			modelPreb = modelPrebReq.asset;
			Background = (GameObject)GameObject.Instantiate(modelPreb);
			Background.SetActive(false);
			yield return null;
			modelPreb = null;
			Background.transform.parent = modelCamera.transform;
			Background.transform.localPosition = new Vector3(0 ,0 ,20);
			Background.transform.localEulerAngles = new Vector3(90 , 180 , 0);
			Background.transform.localScale = new Vector3(1.6f , 1f , 0.9f);

			modelPrebReq = resBundle.assetBundle.LoadAssetAsync("fengc_x1",typeof(GameObject));
			yield return modelPrebReq;
			modelPreb = modelPrebReq.asset;
			wind = (GameObject)GameObject.Instantiate(modelPreb);
			wind.SetActive(false);
			yield return null;
			modelPreb = null;

			modelPrebReq = resBundle.assetBundle.LoadAssetAsync("fengc_x2",typeof(GameObject));
			yield return modelPrebReq;
			modelPreb = modelPrebReq.asset;
			ground = (GameObject)GameObject.Instantiate(modelPreb);
			ground.SetActive(false);
			yield return null;
			modelPreb = null;
			ground.transform.parent = modelCamera.transform;
			ground.transform.localPosition = new Vector3(0 ,-0.125f ,0.8f);
			ground.transform.localEulerAngles = new Vector3(0,180 , 0);
			ground.transform.localScale = new Vector3(1 , 1 , 1);

			modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

			//targetImgTexture
			resources = resBundle.assetBundle.LoadAsset("t1" , typeof(Texture2D));
			yield return null;
			targetImgTexture[0] = resources as Texture2D;
			resources = null;
			yield return null;
			resources = resBundle.assetBundle.LoadAsset("objImg" , typeof(Sprite));
			yield return null;
			objSprite = resources as Sprite;
			resources = null;
			yield return null;

			resources = resBundle.assetBundle.LoadAsset("t3" , typeof(Texture2D));
			yield return null;
			targetImgTexture[2] = resources as Texture2D;
			resources = null;
			yield return null;


			resources = resBundle.assetBundle.LoadAsset("daojuchufa" , typeof(AudioClip));
			yield return null;
			AudioClip audiodaoju1 = resources as AudioClip;
			resources = null;
			yield return null;
			audioDict.Add(audiodaoju1.name , audiodaoju1);

			resources = resBundle.assetBundle.LoadAsset("zhichulai" , typeof(AudioClip));
			yield return null;
			AudioClip audio1 = resources as AudioClip;
			print("audio1: " + audio1);
			resources = null;
			yield return null;
			audioDict.Add(audio1.name , audio1);

			resources = resBundle.assetBundle.LoadAsset("greatending" , typeof(AudioClip));
			yield return null;
			AudioClip audio3 = resources as AudioClip;
			resources = null;
			yield return null;
			audioDict.Add(audio3.name , audio3);



			resources = resBundle.assetBundle.LoadAsset("yidong" , typeof(AudioClip));
			yield return null;
			AudioClip audio5 = resources as AudioClip;
			resources = null;
			yield return null;
			audioDict.Add(audio5.name , audio5);

			resources = resBundle.assetBundle.LoadAsset("bgm" , typeof(AudioClip));
			yield return null;
			AudioClip audio6 = resources as AudioClip;
			resources = null;
			yield return null;
			audioDict.Add(audio6.name , audio6);

			resources = resBundle.assetBundle.LoadAsset("try" , typeof(AudioClip));
			yield return null;
			AudioClip audio7 = resources as AudioClip;
			resources = null;
			yield return null;
			audioDict.Add(audio7.name , audio7);

			resources = resBundle.assetBundle.LoadAsset("shibai" , typeof(AudioClip));
			yield return null;
			AudioClip audio8 = resources as AudioClip;
			resources = null;
			yield return null;
			audioDict.Add(audio8.name , audio8);


			bgmAS.clip = audioDict[audio6.name];
			gameAS.clip = audioDict[audio1.name];


			SetBtnFunc();
 
			loadingOver = true;
			targetPlane.GetComponent<MeshRenderer> ().material.mainTexture = targetImgTexture [0];
			yield return null;
			loadingImg.SetActive(false);
			resBundle.assetBundle.Unload(false);
			print("AB loadingOver");
		}

	}
	#endregion


	public void AddComponentToModel(){
		model.AddComponent<WindmillModel> ();
		model.GetComponent<Rigidbody> ().useGravity = true;

		gameObject.AddComponent<GameControl> ();

		ground.AddComponent<GroundCtrl>();

		Background.SetActive (true);
		ground.SetActive (true);
	}

	public class WindmillModel : MonoBehaviour {

		bool isTimer;
		bool isDie;
		bool isjump = true;

		void Update () {
			if (SGGameManager28.GameControl.gameControl.isGameOver)
				return;
			if (transform.localPosition.y <= -0.122f && transform.localPosition.y >= -0.124f && !isDie) {
				isjump = false;
			} else {
				isjump = true;
			}

			KeyCode bkeyCode ;
			KeyCode akeyCode ;
			bkeyCode = (KeyCode)10;
			akeyCode = KeyCode.A;

			if (Input.GetKeyUp (KeyCode.JoystickButton0) || Input.GetKeyUp (bkeyCode) || Input.GetKeyUp (akeyCode) || Input.GetKeyUp (KeyCode.L)) {
				if(!isjump){
					gameObject.GetComponent<Rigidbody>().useGravity = false;
					isTimer = true;
				}
			}if (Input.GetKeyUp (KeyCode.Space)) {
				if(!isjump){
					gameObject.GetComponent<Rigidbody>().useGravity = false;
					isTimer = true;
				}
			}

			if (isTimer) {
				transform.Translate (0, Time.deltaTime * (0.05f - transform.localPosition.y)*5 , 0);
				if(0.05f - transform.localPosition.y < 0.04f){
					gameObject.GetComponent<Rigidbody>().useGravity = true;
					isTimer = false;
				}
			}

			if (transform.localPosition.y < -0.127f && !isDie) {
				gameObject.GetComponent<SphereCollider>().enabled = false;
				isDie = true;
				isjump = true;
				StartCoroutine(Die());
			}

		}

		IEnumerator Die(){
			SGGameManager28.ScoreMananger.Instance.subPoint();
			SGGameManager28.Instance.GameAudioPlay("shibai" , true);
			SetChildrenActive(false);
			yield return new WaitForSeconds(1);
			transform.localPosition = new Vector3(0 ,-0.125f ,0.8f);
			bool visible = true;
			for(int blink = 0 ; blink < 7 ; blink++){
				yield return new WaitForSeconds(0.05f);
				SetChildrenActive(visible);
				visible = !visible;
			}
			gameObject.GetComponent<SphereCollider>().enabled = true;
			isDie = false;
			isjump = false;
		}

		void SetChildrenActive(bool active){
			for(int i=0 ; i < transform.childCount ; i++){
				transform.GetChild(i).gameObject.SetActive(active);
			}
		}

		public void OnTriggerEnter(Collider other){
			if(other.name == "fengc_x1(Clone)(Clone)"){
				SGGameManager28.ScoreMananger.Instance.addPoint();
				SGGameManager28.Instance.GameAudioPlay("daojuchufa" , false);
				other.gameObject.GetComponent<BoxCollider>().enabled = false;
				other.gameObject.GetComponent<Animator>().SetTrigger("eat");
			}
		}
	}

	public class GroundCtrl : MonoBehaviour {


		float timer;
		void FixedUpdate(){
			if (SGGameManager28.GameControl.gameControl.isGameOver)
				return;
			SGGameManager28.Instance.Background.GetComponent<Renderer> ().material.mainTextureOffset = new Vector2(Time.deltaTime /20 + SGGameManager28.Instance.Background.GetComponent<Renderer>().material.mainTextureOffset.x , 0);
			if(SGGameManager28.Instance.Background.GetComponent<Renderer> ().material.mainTextureOffset.x > 1){
				SGGameManager28.Instance.Background.GetComponent<Renderer> ().material.mainTextureOffset = new Vector2(0,0);
			}
			transform.Translate (Time.deltaTime / 6f, 0, 0);
			if (SGGameManager28.ScoreMananger.Instance != null) {
				SGGameManager28.ScoreMananger.Instance.timeSlider.GetComponent<Slider> ().value -= Time.deltaTime / 6f * 4.1f;
			}
			timer += Time.deltaTime;
			if(timer>2){
				GameObject wind = GameObject.Instantiate (SGGameManager28.Instance.wind);
				wind.SetActive (true);
				wind.transform.parent = transform.parent;
				int windRate = UnityEngine.Random.Range (0, 2);
				if (windRate == 0) {
					wind.transform.localPosition = new Vector3 (0.35f, 0.01f, 0.8f);
				}
				if (windRate == 1) {
					wind.transform.localPosition = new Vector3 (0.35f, 0.09f, 0.8f);
				}
				wind.transform.localEulerAngles = new Vector3 (0, 180, 0);
				wind.transform.localScale = new Vector3 (1.5f, 1.5f, 1.5f);
				wind.AddComponent<WindMove> ();
				timer = 0;
			}

		}
	}

	public class WindMove : MonoBehaviour{
		void FixedUpdate () {
			if (SGGameManager28.GameControl.gameControl.isGameOver)
				Destroy (gameObject);
			transform.Translate (Time.deltaTime / 6f, 0, 0);
			if (transform.localPosition.x < -0.4f) {
				Destroy (gameObject);
			}
		}
	}

	public class ScoreMananger : MonoBehaviour {
		public static SGGameManager28.ScoreMananger Instance;
		public GameObject gameManager;
		public GameObject quitImg;
		public GameObject timeSlider;
		public GameObject rightTopImg;
		public GameObject winImg;
		public GameObject pointText;
		public GameObject win_quite;
		public GameObject win_again;
		public GameObject score;
		public GameObject objectImg;
		public GameObject objImg;
		public GameObject scoreText;
		public Sprite objSprite;
		public bool isGameStart ;
		public int point;
		bool greatEnding;

		void Awake () {
			Instance = this;
			SetValue ();

			win_quite.GetComponent<Button> ().onClick.AddListener (QuitBtnEnter);
			win_again.GetComponent<Button> ().onClick.AddListener (AgainBtnEnter);
			isGameStart = true;
		}

		void OnEnable () {
			point = 0;
			pointText.GetComponent<Text> ().text = point.ToString ();
			scoreText.GetComponent<Text> ().text = point.ToString ();
			StartGame ();
		}
			
		public void StartGame () {
			timeSlider.GetComponent<Slider> ().minValue = 0;
			timeSlider.GetComponent<Slider> ().maxValue = 60;
			timeSlider.GetComponent<Slider> ().value = 60;
			winImg.SetActive (false);
			StartCoroutine (CountDownTime());
		}

		IEnumerator CountDownTime () {
			while (timeSlider.GetComponent<Slider> ().value > 0) {
				yield return new WaitForSeconds (0.1f);
				if (isGameStart) {
				}
			}
			yield return null;

			if(point > 10){
				greatEnding = true;
			}

			if (greatEnding) {
				gameManager.SendMessage ("GreatEnding");
				yield return new WaitForSeconds(5);
			}
			
			GameOver ();
		}

		public void GameOver () {
			gameManager.SendMessage ("GameOver");
			winImg.SetActive (true);
			showStar ();
			EventSystem.current.SetSelectedGameObject (win_again);
		}

		public void addPoint(){
			point ++;
			pointText.GetComponent<Text> ().text = point.ToString();
			scoreText.GetComponent<Text> ().text = point.ToString();
		}

		public void subPoint(){
			if(point > 0){
				point --;
				pointText.GetComponent<Text> ().text = point.ToString();
				scoreText.GetComponent<Text> ().text = point.ToString();
			}
		}

		public void showStar(){
			print ("point: " + point);
			if (point == 0) {
				StartCoroutine (SetStar (0));
			} else if (point > 0 && point < 6) {
				StartCoroutine (SetStar (1));
			} else if (point >= 6 && point < 10) {
				StartCoroutine (SetStar (2));
			} else if (point >= 10 && point < 14) {
				StartCoroutine (SetStar (3));
			} else if (point >= 14 && point < 18) {
				StartCoroutine (SetStar (4));
			} else {
				StartCoroutine (SetStar (5));
			}
		}

		void AgainBtnEnter () {
			SceneManager.LoadScene(SceneManager.GetActiveScene().name);
		}

		void QuitBtnEnter (){
			gameManager.SendMessage ("quitBtnEneter");
		}

		IEnumerator SetStar (int level) {
			for (int i = 0; i < score.transform.childCount; i++) {
				score.transform.GetChild (i).gameObject.SetActive (false);
			}
			for (int i = 0; i < level; i++) {
				yield return new WaitForSeconds (1);
				score.transform.GetChild (i).gameObject.SetActive (true);
			}
		}

		void SetValue () {
			Transform[] children = gameObject.GetComponentsInChildren<Transform> (true);
			for (int j = 0; j < children.Length; j++) {
				Type type = this.GetType ();
				foreach (FieldInfo field in type.GetFields ()) {
					if (field.FieldType == children [j].gameObject.GetType ()) {
						if (children [j].name == field.Name || children [j].name == field.Name + "(Clone)") {
							field.SetValue (this, children [j].gameObject);
						}
					}
				}
			}
			objSprite = gameManager.GetComponent<SGGameManager28>().objSprite;
			objectImg.GetComponent<Image>().sprite = objSprite;
			objImg.GetComponent<Image>().sprite = objSprite;
			quitImg = gameManager.GetComponent<SGGameManager28.GameControl>().quitImg;
		}

	}

	public class GameControl : MonoBehaviour {

		public static SGGameManager28.GameControl gameControl;

		public Mat rgbaMat ;
		CascadeClassifier cascade;
		MatOfRect faces;
		OpenCVForUnity.Rect[] faceRects;
		Texture2D texture;
		Color32[] colors;
		Color32[] faceColors;

		public GameObject modelCamera;
		public GameObject model;
		public Material faceMaterial;
		public GameObject faceCube;

		public GameObject gameUI;
		public GameObject quitImg;
		public SGGameManager28.ScoreMananger scoreMananger;
		public Dictionary<string,AudioClip> audioDict;
		public Sprite objSprite;
		public AudioSource gameAS;

		Vector3 modelPos;
		AnimatorStateInfo gameAniState;
		int tempAniStateInt;

		float rgTime;

		Component SGGameManager;

		bool inited;
		bool isModelMoving;

		public bool isGameOver;

		void Start () {
			gameControl = this;
			GetGameObjectFromManager ();
			Screen.sleepTimeout = SleepTimeout.NeverSleep;


			rgbaMat = new Mat();
			rgTime = 0;

			StartCoroutine(InitGameUI());
		}

		Point center = new Point (0.5f, 0.5f);

		void Update () {
			if (!inited)
				return;
		}

		int tempDirect;
		void GreatEnding(){
			print ("GreatEnding!!!!!!!");
			isGameOver = true;
			model.transform.localPosition = new Vector3(0 ,-0.09f ,0.8f);
			model.GetComponent<Animator>().SetTrigger("shengli");
			gameAS.clip = audioDict["greatending"];
			gameAS.Play ();
		}

		void GameOver(){
			isGameOver = true;
			print ("GameOver!!!!!!!!");
			quitImg.SetActive (false);
			model.SetActive (false);
		}


		IEnumerator InitGameUI(){
			yield return null;
			scoreMananger = gameUI.AddComponent<ScoreMananger>();
			scoreMananger.gameManager = gameObject;
			gameUI.SetActive(true);
		}

		void AniamtorCheck(){
			gameAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
			if(tempAniStateInt == gameAniState.fullPathHash)
				return;

			if(gameAniState.IsName("chenggong")){

			}

			tempAniStateInt = gameAniState.fullPathHash;
		}

		public float GetInitTime(){
			//初始化的时间
			if (rgTime == 4) {
				rgTime = UnityEngine.Random.Range (0, 1.5f);
			}
			if(rgTime>=1.2){
				rgTime = 4;
			}else{
				rgTime = UnityEngine.Random.Range (0, 1.5f);
			}
			print("rgTime:  " + rgTime);

			return rgTime;
		}



		void GetGameObjectFromManager () {
			foreach (Component comp in GetComponents<Component> ()) {
				if (comp.GetType ().Name.Contains ("SGGameManager")) {
					SGGameManager = comp;
				}
			}
			foreach (FieldInfo field in SGGameManager.GetType ().GetFields ()) {
				foreach (FieldInfo field1 in this.GetType ().GetFields ()) {
					if (field.Name == field1.Name) {
						if (field.Name == "ResDownLoadPath" || field.Name == "ddGuideModelPath") {
							if (field.GetValue (SGGameManager).ToString () != string.Empty)
								field1.SetValue (this, field.GetValue (SGGameManager));
						} else {
							field1.SetValue (this, field.GetValue (SGGameManager));
						}
					}
				}
			}
		}
	}

	#region 相机连接

	public class ServerForCamera:MonoBehaviour
	{
		//服务器socket
		private Socket serverSocket;

		private byte[] result; //接收数据缓冲

		private Socket serverRevSocket;


		int nclientId = 0;

		private bool needSend = false;

		public GameObject serverBroadcast;
		public GameObject targetPlane;
		public GameObject GameManager;

		public float ctime = 0;
		public float sendingInterval;
		public RawImage rimg;
		public bool needShowShutterBtn;
		public bool realTimeSending;
		public InputField inputSendingInterval;
		Texture2D newTexture;
		public Texture2D texture;
		Dictionary<int, Socket> clients = new Dictionary<int, Socket>();

		//缓冲区大小
		public int maxSize = 1024;

		//端口，不和别的应用冲突即可
		public int myProt = 8885;

		//ip地址
		public string host = "0.0.0.0";

		//数据队列
		public List<byte> que = new List<byte>();
		bool _init = false;

		public bool clientConnected = false;
		bool firstClientConnected = false;
		bool clientLost = false;
		bool getTexture = false;

		int checkingTime;

		int time1 = -200;

		void Awake(){
			serverBroadcast = new GameObject ("broadcast");
			serverBroadcast.transform.parent = gameObject.transform;
			serverBroadcast.AddComponent<SvrBroadcast> ();
			targetPlane = GameObject.Find ("targetPlane");
		}

		void Start()
		{
			initServer ();
		}

		public void initServer(){
			serverBroadcast.SetActive (true);
			texture = new Texture2D(1,1);
			result = new byte[maxSize];
			IPAddress ip = IPAddress.Parse(host);
			serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			serverSocket.Bind(new IPEndPoint(ip, myProt));
			serverSocket.Listen(10);
			serverSocket.BeginAccept(Accept, serverSocket);
			Debug.Log(string.Format("启动监听{0}成功",serverSocket.LocalEndPoint.ToString()));
		}


		void Update()
		{
			if(firstClientConnected){
				firstClientConnected = false;
				sendAllClient (Encoding.Default.GetBytes ("ServerAccept"),1);
				clientConnected = true;
			}

			if (clientConnected) {
				checkingTime++;
				tryRecv ();
				while (true) {
					Msg msg = tryGetMsg ();
					if (msg == null) {
						if(getTexture && !clientLost){
							time1++;
							print("time1:   " + time1);
							if(time1 > 100){
								print("disconnect!!!!   " + time1);
								clientLost = true;
								time1 = -200;
								CloseSocket();
							}
						}
						break;
					}
					if(msg.types == 0){
						time1 = -200;
						texture.LoadImage (msg.data);

					}else if(msg.types == 1){
						string str =  Encoding.Default.GetString(msg.data);
						print(Encoding.Default.GetString(msg.data));
						switch(str){
						case "ClientReady":
							if(serverBroadcast.activeSelf){
								serverBroadcast.SendMessage ("StopBroadcast");
								serverBroadcast.SetActive (false);
								sendAllClient (Encoding.Default.GetBytes ("ServerReady"),1);
								clientLost = false;
								GetTextureFromClient();
								ShowShutterBtn(needShowShutterBtn);
							}
							break;
						case "take photo":
							break;
						case "GetTempletImg":
							print("SendTargetImg!!!!");
							SendTargetImg ();
							break;
						case "clientClosed":
							print("clientClosed!!!!");
							serverRevSocket.Close();
							clients.Remove(0);
							clientConnected = false;
							serverBroadcast.SetActive (true);
							ServerReAccept();
							break;
						case "ClientPause":
							print("ClientPause!!!! ");
							CloseSocket();
							clientLost = true;
							time1 = -200;
							break;
						default:
							break;
						}
					}else{
						print ("error!!!!!");
					}
				}
			}

			if(_init){
			}
		}

		public void SendTargetImg(){
			Texture2D targetTexture = targetPlane.GetComponent<MeshRenderer>().material.mainTexture as Texture2D;
			print(targetTexture.format);
			sendAllClient (targetTexture.EncodeToPNG(),0);
		}

		public void GetTextureFromClient(){
			getTexture = true;
			sendAllClient (Encoding.Default.GetBytes ("get texture"),1);
		}

		public void ShowShutterBtn(bool needShowShutterBtn){
			if(needShowShutterBtn){
				sendAllClient (Encoding.Default.GetBytes ("show shutter button"),1);
			}else{
				sendAllClient (Encoding.Default.GetBytes ("hide shutter button"),1);
			}
		}

		public void StopGetTextureFromClient(){
			getTexture = false;
			sendAllClient (Encoding.Default.GetBytes ("stop get texture"),1);
		}

		#region 游戏扫描
		public void ScanOver(){
			getTexture = false;
			sendAllClient (Encoding.Default.GetBytes ("scan over"),1);
		}



		#endregion

		void OnGUI(){

		}



		void Accept(IAsyncResult iar)
		{
			Socket serverSocket = (Socket)iar.AsyncState;
			Socket client;
			try { client = serverSocket.EndAccept(iar); } catch(ObjectDisposedException) { return; }
			if(client!=null)
			{

				lock(clients)
				{
					clients.Add(0, client);
				}
				Debug.Log("a new client is come.");
				firstClientConnected = true;
				serverRevSocket = clients[0];
			}
		}

		public void ServerReAccept(){
			serverSocket.BeginAccept(Accept, serverSocket);
		}

		public void CheckClienStillOn(string str){
			sendAllClient (Encoding.Default.GetBytes (str),1);
		}

		private void tryRecv()
		{
			while (serverRevSocket.Available > 0)
			{
				try
				{
					int readlen = serverRevSocket.Receive(result);
					for (int i = 0; i < readlen; ++i)
					{
						que.Add(result[i]);
					}
				}catch(Exception e){
					Debug.LogException(e);
					clientLost = true;
					time1 = -200;
					CloseSocket();
					break;
				}
			}
		}

		public Msg tryGetMsg()
		{
			//数据包规则：包头是一个int值，表示长度；包头+内容=多长；
			if (que.Count > 8)
			{
				byte[] lenbytes = que.GetRange(0, 4).ToArray();
				int len = BitConverter.ToInt32(lenbytes, 0);
				byte[] typesBytes = que.GetRange(4, 4).ToArray();
				int types = BitConverter.ToInt32(typesBytes, 0);
				if(len < 0 || len > 16 * 1024 * 1024){
					CloseSocket();
					return null;
				}
				if(que.Count - 8 >= len){
					Msg msg = new Msg();
					msg.len = len;
					msg.types = types;
					msg.data = que.GetRange(8, len).ToArray();
					que.RemoveRange(0, 8 + len);
					return msg;
				}

			}
			return null;
		}

		public void sendAllClient(string msg , int bytesType)
		{
			//发送数据包规则：数据包用字节内容。 包头是int值表示长度；
			foreach (KeyValuePair<int, Socket> kv in new Dictionary<int, Socket>(clients))
			{
				sendMsg(kv.Key, Encoding.ASCII.GetBytes(msg),bytesType);
			}
		}

		public void sendAllClient(byte[] msg , int bytesType)
		{
			//发送数据包规则：数据包用字节内容。 包头是int值表示长度；
			foreach (KeyValuePair<int, Socket> kv in new Dictionary<int, Socket>(clients))
			{
				sendMsg(kv.Key, msg,bytesType);
			}
		}

		private void sendMsg(int cid, byte[] bs , int bytesType)
		{
			Socket myClientSocket = clients[cid];
			print ("myClientSocket.Connected:  " + myClientSocket.Connected + " ,  Available: "+ myClientSocket.Available);
			try
			{
				myClientSocket.Send(BitConverter.GetBytes(bs.Length));
				myClientSocket.Send(BitConverter.GetBytes(bytesType));
				myClientSocket.Send(bs);
			}catch(Exception e){
				Debug.LogException(e);
				if (!myClientSocket.Connected){
					clientLost = true;
					CloseSocket();
					time1 = -200;
				}
			}
		}

		public void removeClient(int cid)
		{
			lock (clients)
			{
				clients.Remove(cid);
			}
		}

		public void CloseSocket(){
			print("CloseSocket!!!");
			if (serverRevSocket == null)
				return;
			try
			{
				serverRevSocket.Shutdown(SocketShutdown.Both);
			}catch(Exception e){
				Debug.LogException(e);
			}
			serverRevSocket.Close();
			clients.Remove(0);
			clientConnected = false;

			serverBroadcast.SetActive (true);
			ServerReAccept();

			if(que.Count != 0){
				que.Clear ();
			}
		}

		void OnApplicationPause(bool pauseStatus){
			if (pauseStatus) {
				CloseSocket ();
			} else {
				if (firstClientConnected) {
					firstClientConnected = false;
					serverRevSocket.Close();
					clients.Remove(0);
					clientConnected = false;
					serverBroadcast.SetActive (true);
					ServerReAccept();
				}
			}
		}

		void OnDestroy()
		{
			print("OnDestroy!!!!!!!!!!");
			serverSocket.Close();
			if (serverRevSocket != null)
			{
				try
				{
					serverRevSocket.Shutdown(SocketShutdown.Both);
				}
				catch
				{
				}
				serverRevSocket.Close();
			}
		}
	}

	public class Msg{
		public int len; 
		public int types;
		public byte[] data;
		public Msg(){
			len = 0;
			types = 0;
			data = null;
		}
	}

	public class SvrBroadcast:MonoBehaviour{
		private static Socket sock;//广播的socket
		private static IPEndPoint iep1;//广播地址和端口
		private Thread thread1;
		private Socket serverSocket;
		private static byte[] data;
		private bool startBroadcast;
		public string host = "0.0.0.0";

		void OnEnable(){
			sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);//创建Socket
			iep1 = new IPEndPoint(IPAddress.Parse(PlayerPrefs.GetString("BroadcastAddress", IPAddress.Broadcast.ToString())), 9050);//广播地址：设置 BroadcastAddress，默认 255.255.255.255

			string hostName = Dns.GetHostName();//本机名
			IPAddress[] ipadrlist = Dns.GetHostAddresses(hostName);//会返回所有地址，包括IPv4和IPv6
			string ipaddress = string.Empty;
			for (int i = 0; i < ipadrlist.Length; ++i)
			{
				if (ipadrlist[i].AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(ipadrlist[i]))
				{
					print(ipadrlist[i].ToString());
					ipaddress = ipadrlist[i].ToString();
					break;
				}
			}
			if (ipaddress == string.Empty)
				return;
			string macAddress = SystemInfo.deviceModel;
			data = Encoding.Default.GetBytes(  ipaddress + "*DeviceName:*" + macAddress);

			sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);//开启允许广播
			sock.SendTo(data, iep1);//广播发送
			startBroadcast = true;
			thread1 = new Thread(BroadcastMessage);
			thread1.Start();
		}

		void BroadcastMessage(){
			while (startBroadcast) {
				sock.SendTo(data, iep1);//广播发送
				Thread.Sleep (2000);
				print("send!!!!!!");
			}
		}

		void StopBroadcast(){
			startBroadcast = false;
			sock.Close();
			print("StopBroadcast!!!!!!");
		}


		void Update(){
		}

		void OnApplicationPause(bool pauseStatus){
		}


		void OnDisable(){

			if (thread1 != null && thread1.IsAlive) {
				thread1.Abort ();
				sock.Close();
				print("OnDisable!!!!!!");
			}
		}
	}

	#endregion
}
