/*
 * Runs one lesson of a camera-driven game. It loads models, textures and audio, takes each frame
 * from either a local webcam or a networked phone camera, and looks for blue regions inside a
 * template mask before the play phase starts. Start copies settings from a sibling GameObjMagSG
 * component by matching public field names and then launches the loading coroutines. Update does
 * nothing beyond key handling until loadingOver is set. When the jdt animator reaches "over",
 * ColorFoundedFunc ends detection and stages effects; when the model's animator reaches "youdong",
 * Update adds GameControl once. Quitting unloads assets and returns to the LevelSG scene.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using LitJson;
using OpenCVForUnity;
using OpenCVForUnitySample;
using DG.Tweening;

public partial class SGGameManager7 : MonoBehaviour
{
		/// <summary>
		/// Set only when a local webcam is used, because Start adds it to Quad in that case;
		/// otherwise it stays null and frames come from camServer.
		/// </summary>
		public WebCamTextureToMatSample quadQTMat;

		/// <summary>
		/// Working frame for the current Update. It is filled from whichever camera source is
		/// active and then mirrored in place. Its size on the first usable frame fixes the size of
		/// texture and previewTexture.
		/// </summary>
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
		public GameObject jdtModel;
		public GameObject smkModel;
		public GameObject model;
		public GameObject xtModel;
		public GameObject bgModel;
		public GameObject loadingImg;
		public GameObject cameraLostImg;

		public GameObject gameUI;
		public GameObject effect1;
		public GameObject effect2;
		public GameObject effect3;
		public GameObject effect4;

		public ServerForCamera camServer;
		public GameObject serverForCameraObj;
		public GameObject broadCastObj;
		public bool openCamServer;

		/// <summary>
		/// Clips are keyed by their own asset names. The dictionary is filled by whichever loading
		/// coroutine runs and is shared by reference with GameControl and its xiaotou components,
		/// which look up "try", "yidong", "xiahu", "xtchenggong" and "xttaopao".
		/// </summary>
		public Dictionary<string, AudioClip> audioDict;
		public Material faceMaterial;

		/// <summary>
		/// Only slots 0 and 2 are filled. Slot 0 is shown on targetPlane and sent to the phone
		/// client; the alpha channel of slot 2 becomes the detection mask in SetTargetRect.
		/// </summary>
		public Texture2D[] targetImgTexture;

		public JsonData aBURLJd;
		public bool abLocalDownload;
		public bool resourceDownload;

		public AudioSource gameAS;

		/// <summary>
		/// PlayerPrefs keys: the stored bundle-URL JSON, the opened lesson, the camera-check flag
		/// that must read exactly "true" for the local webcam to be used, and the flag set just
		/// before returning to the level scene.
		/// </summary>
		private string ABJdOfStrStr = "ABJdOfStr";
		private string openedLessonNumStr = "OpenedLessonNum"; 
		private string LeTVCameraCheckStr = "IsLetvCameraFound";
		private string isGameBackToLevelStr = "IsGameBackToLevel"; 

		private int openedLessonNum;
		//当前开启的关


		private WWW resBundle;
		private UnityEngine.Object resources;
		private UnityEngine.Object modelPreb;

		private int openedLevelNum;
		private Component gameObjectManagerComp;

		private Texture2D texture;
		private Texture2D previewTexture;
		private Color32[] colors;
		private Mat targetMat;

		/// <summary>
		/// Set once by ColorFoundedFunc; from then on Update skips colour detection for the rest of
		/// the scene.
		/// </summary>
		private bool foundedTagetColor = false;
		/// <summary>
		/// Gate for Update. It is set only at the end of a successful load, so model, audioDict and
		/// targetImgTexture are in place whenever Update gets past its check.
		/// </summary>
		private bool loadingOver = false;
		private bool setGameControl = false;
		/// <summary>
		/// Set by modelAnimationContorl when the model enters "youdong". Together with
		/// setGameControl it makes Update add GameControl exactly once.
		/// </summary>
		private bool faceDetect = false;

		private CascadeClassifier cascade;
		private MatOfRect faces;
		private OpenCVForUnity.Rect[] faceRects;
		private float faceFoundTime = 0;

		private AnimatorStateInfo modelAniState;
		/// <summary>
		/// Hash of the last animator state seen. Starting at 1 lets the first check run through.
		/// </summary>
		private int modelAniStateIndex = 1;

		private AnimatorStateInfo jdtAniState;
		private int jdtAniStateIndex = 1;

		/// <summary>
		/// Debounce timer for colour detection, in seconds. It rises while blue is seen and falls
		/// twice as fast while it is not.
		/// </summary>
		private float foundedTime;

		private void Awake ()
		{
		}


		// Use this for initialization
		void Start ()
		{
				targetImgTexture = new Texture2D[10];
				audioDict = new Dictionary<string, AudioClip> ();

				// Fixed lesson number. It selects the Resources folder SGGame/7/, the bundle key
				// "AB7" and the local bundle name sggame7ab.
				openedLessonNum = 7;

				// Must run first, because later steps use the copied settings. It also starts the
				// loading coroutines, and each of them runs up to its first yield inside this
				// call.
				GetGameObjectFromManager ();

				// Assigned after the loaders have started; they only touch gameAS after several
				// yields, so it is set by then.
				gameAS = modelCamera.GetComponent<AudioSource> ();

				cascade = new CascadeClassifier ();
				cascade.load (Utils.getFilePath ("lbpcascade_frontalface.xml"));

				rgbMat = new Mat ();

				if (cascade.empty ()) {
						Debug.LogError ("cascade file is not loaded.Please copy from “OpenCVForUnity/StreamingAssets/” to “Assets/StreamingAssets/” folder. ");
				}

				// The local webcam is used only when a device exists and the stored flag is
				// exactly "true"; every other case falls back to the phone-camera server. The
				// branch in Update that reads quadQTMat uses the same test, so quadQTMat is
				// non-null whenever that branch runs.
				if (WebCamTexture.devices.Length == 0 || PlayerPrefs.GetString (LeTVCameraCheckStr) != "true") {
						initServerCamera ();
						print ("camera not found !!!");
				} else {
						quadQTMat = Quad.AddComponent<WebCamTextureToMatSample> ();
						print ("camera found !!!");
				}

				// Unmirrored by default. The server path switches it to -1 when the first phone
				// frame arrives.
				targetPlane.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2 (1, 1);

		}

		// Update is called once per frame
		void Update ()
		{
				InputDetect ();

				if (!loadingOver) {
						return;
				}

				// setGameControl latches, so GameControl is added, the "try" clip played and the
				// looping music started a single time even though faceDetect stays true.
				if (!setGameControl && faceDetect) {
						setGameControl = true;
						gameAS.clip = this.audioDict ["try"];
						gameAS.Play ();
						gameObject.AddComponent<GameControl> ();

						bgmAS.loop = true;
						bgmAS.Play ();
				}
				// Reads as (webcam matrix ready) or (server texture exists). With neither source
				// ready the frame is skipped, but modelAnimationContorl still runs.
				if (quadQTMat != null && quadQTMat.rgbaMat != null || camServer != null && camServer.texture != null) {

						// A connected phone takes priority over the webcam. The texture is
						// converted into a fresh Mat each frame because LoadImage on the server
						// can resize it. The temporary Mat is released right after the copy.
						if (camServer != null && camServer.clientConnected) {
				
								Mat tempMat = new Mat (camServer.texture.height, camServer.texture.width, CvType.CV_8UC4);

								Utils.texture2DToMat (camServer.texture, tempMat);

								tempMat.copyTo (rgbMat);
								tempMat.release ();
								// An active cameraLostImg means no frame was available. The first
								// phone frame hides it, sets the orthographic size to 180 and, if
								// Quad has no texture yet, shows the phone texture on Quad
								// mirrored by a -1 x scale, with targetPlane mirrored to match.
								if (cameraLostImg.activeSelf) {
										cameraLostImg.SetActive (false);

										mainCamera.GetComponent<Camera> ().orthographicSize = 180;

										if (Quad.GetComponent<MeshRenderer> ().material.mainTexture == null) {
												Quad.GetComponent<MeshRenderer> ().material.mainTexture = camServer.texture;
												targetPlane.GetComponent<MeshRenderer> ().material.mainTextureScale = new Vector2 (-1, 1);
												Quad.GetComponent<MeshRenderer> ().material.mainTextureScale = new Vector2 (-1, 1);
										}
								}
						} else if (WebCamTexture.devices.Length != 0 && PlayerPrefs.GetString (LeTVCameraCheckStr) == "true") {
				
								quadQTMat.rgbaMat.copyTo (rgbMat);

						} else {

								// No source at all: show the camera-lost screen and return, which
								// also skips modelAnimationContorl for this frame.
								if (!cameraLostImg.activeSelf) {
										cameraLostImg.SetActive (true);
								}

								return;
						}

						// Flip code 1 flips around the vertical axis, a left-right mirror of the
						// frame.
						Core.flip (rgbMat, rgbMat, 1);

						// A null colors means the one-time setup has not run yet. Frames narrower
						// than 160 pixels are ignored, such as the 1x1 placeholder texture the
						// server holds before its first image; 160 is also the width detection
						// scales down to.
						if (colors == null) {
								if (rgbMat.width () < 160) {
										return;
								}

								colors = new Color32[rgbMat.width () * rgbMat.height ()];

				
								texture = new Texture2D (rgbMat.width (), rgbMat.height (), TextureFormat.RGBA32, false);
								previewTexture = new Texture2D (rgbMat.width (), rgbMat.height (), TextureFormat.RGBA32, false);
								mcamPlane.GetComponent<Renderer> ().material.mainTexture = texture;
								previewPlane.GetComponent<Renderer> ().material.mainTexture = previewTexture;

								print (Quad.transform.lossyScale);
								// targetPlane takes Quad's x and y scale divided by 10 as its own
								// x and z scale.
								targetPlane.transform.localScale = new Vector3 (Quad.transform.localScale.x / 10, 1, Quad.transform.localScale.y / 10);

								// Builds targetMat from the template now that a frame exists.
								// targetImgTexture[2] is already loaded, because this point is
								// only reached after loadingOver.
								SetTargetRect ();
						}

						if (!foundedTagetColor) {

								// Frames with an aspect ratio from 1.3 to 1.4 are first cropped to
								// a centred 16:9 band. Example: 640x480 gives rate 1.333, band
								// height 0.5625*640 = 360, tempSize = (480-360)/2 = 60, crop
								// (0,60,640,360), then resize to 160x90. Other ratios are resized
								// directly and stretched. SetTargetRect crops the template the
								// same way, so mask and frame line up pixel for pixel.
								float rate = (float)rgbMat.width () / (float)rgbMat.height ();
								Mat srcMat;
								if (rate <= 1.4 && rate >= 1.3) {
										int tempSize = (int)(rgbMat.height () - (0.5625f * (float)rgbMat.width ())) / 2;
										OpenCVForUnity.Rect rectCrop = new OpenCVForUnity.Rect (0, tempSize, rgbMat.width (), (int)((float)0.5625f * (float)rgbMat.width ()));
										srcMat = new Mat (rgbMat, rectCrop);
										Imgproc.resize (srcMat, srcMat, new Size (160, 90));
								} else {
										srcMat = new Mat ();
										Imgproc.resize (rgbMat, srcMat, new Size (160, 90));
								}

								// Hysteresis example at 60 fps (about 0.0167 s per frame): 13 hits
								// in a row push foundedTime past 0.2 and start the jdt "found"
								// animation and sound. Accumulation then stops, so from about
								// 0.217 it takes 7 missed frames at double rate to reach 0, clear
								// "found" and stop the sound.
								if (DetectColor (srcMat, "blue")) {
										if (foundedTime <= 0.2f)
												foundedTime += Time.deltaTime;
					
										print ("found!!!!!!" + foundedTime);

										if (foundedTime > 0.2f) {
												jdtModel.GetComponent<Animator> ().SetBool ("found", true);

												if (!jdtModel.GetComponent<AudioSource> ().isPlaying) {
														jdtModel.GetComponent<AudioSource> ().Play ();
												}
										}

								} else {
										foundedTime -= Time.deltaTime * 2;

										if (foundedTime <= 0) {
												foundedTime = 0;

												jdtModel.GetComponent<Animator> ().SetBool ("found", false);

												if (jdtModel.GetComponent<AudioSource> ().isPlaying) {
														jdtModel.GetComponent<AudioSource> ().Stop ();
												}
										}
								}

								// Watches for the jdt animator reaching "over", which ends
								// detection through ColorFoundedFunc.
								jdtModelAnimationContorl ();
						}
				}
				// Runs on every frame that gets here, even after detection has ended, so the
				// "youdong" state can still raise faceDetect.
				modelAnimationContorl ();
		}


		/// <summary>
		/// Shows the connection notice on the camera-lost screen. It reuses the child
		/// "noticeText_tongping" if it exists, or else builds a Text child using the font of the
		/// first Text under cameraLostImg, inactive ones included. It then creates the
		/// ServerForCamera object, whose Awake starts the UDP broadcast.
		/// </summary>
		private void initServerCamera ()
		{
				if (cameraLostImg.transform.Find ("noticeText_tongping") != null) {
						cameraLostImg.transform.Find ("noticeText_tongping").gameObject.SetActive (true);
				} else {
						GameObject noticeText = new GameObject ("noticeText");
						Text text = noticeText.AddComponent<Text> ();
						text.font = cameraLostImg.GetComponentsInChildren<Text> (true) [0].font;
						text.fontSize=15;
						text.text = "当前游戏支持手机摄像头连接，您可以将电视停留在此界面，然后使用手机版《爱手工》开启同步功能连接到电视。";
		
						text.transform.parent = cameraLostImg.transform;
		
						noticeText.GetComponent<RectTransform> ().anchoredPosition3D = new Vector3 (-60, -140, 0);
						noticeText.GetComponent<RectTransform> ().sizeDelta = new Vector2 (317, 75);
						noticeText.transform.localScale = new Vector3 (1, 1, 1);

				}

				serverForCameraObj = new GameObject ("ServerForCamera");

				camServer = serverForCameraObj.AddComponent<ServerForCamera> ();

		}

		/// <summary>
		/// Escape is ignored while loading or while the win image is up, and on the camera-lost
		/// screen it quits at once. Otherwise it toggles the quit dialog, selecting cancelBtn on
		/// opening so that a confirm key lands on cancel first.
		/// </summary>
		void InputDetect ()
		{

				if (Input.GetKeyUp (KeyCode.Escape)) {

						if (loadingImg.activeSelf) {
								return;
						}

						if (gameUI.transform.Find ("winImg").gameObject.activeSelf) {
								return;
						}

						if (cameraLostImg.activeSelf) {

								quitBtnEneter ();
								return;
						}

						if (quitImg.activeSelf) {

								quitImg.SetActive (false);
								return;
						} else {

								quitImg.SetActive (true);
								EventSystem.current.SetSelectedGameObject (cancelBtn);
						}
				}

				// Keycode value 10, A and L all act as confirm. Each clicks the Button on the
				// currently selected UI object, which must carry a Button component.
				KeyCode confirmBtn = (KeyCode)10;
				KeyCode confirmBtn2 = KeyCode.A;
				KeyCode confirmBtn3 = KeyCode.L;

				if (Input.GetKeyUp (confirmBtn)
						|| Input.GetKeyUp (confirmBtn2)
						|| Input.GetKeyUp (confirmBtn3)) {

						if (EventSystem.current.currentSelectedGameObject != null) {
				
								EventSystem.current.currentSelectedGameObject.GetComponent<Button> ().onClick.Invoke ();
						}
				}

		}

		/// <summary>
		/// Turns the template's alpha channel into a 160x90 binary mask. With the inverse
		/// threshold, alpha 0 to 8 becomes 255 and anything higher becomes 0, so the transparent
		/// part of the template is the area searched. Before the resize it gets the same
		/// 4:3-to-16:9 crop as camera frames.
		/// </summary>
		public void SetTargetRect ()
		{
				Mat colorBGRAMat = new Mat (targetImgTexture [2].height, targetImgTexture [2].width, CvType.CV_8UC4);

				Utils.texture2DToMat (targetImgTexture [2], colorBGRAMat);

				List<Mat> BGRAMatList = new List<Mat> ();

				Core.split (colorBGRAMat, BGRAMatList);

				// Channel 3 of the four-channel matrix is alpha.
				targetMat = BGRAMatList [3];

				Imgproc.threshold (targetMat, targetMat, 8, 255, Imgproc.THRESH_BINARY_INV);


				//裁剪图七侧
				float rate = (float)targetMat.width () / (float)targetMat.height ();
				Mat srcMat;
				if (rate <= 1.4 && rate >= 1.3) {
						int tempSize = (int)(targetMat.height () - (0.5625f * (float)targetMat.width ())) / 2;
						OpenCVForUnity.Rect rectCrop = new OpenCVForUnity.Rect (0, tempSize, targetMat.width (), (int)((float)0.5625f * (float)targetMat.width ()));
						print (tempSize + "  , " + 16f / 9f + "  ,  " + targetMat.width () + " , " + targetMat.height () + "  ,  " + rectCrop);
						srcMat = new Mat (targetMat, rectCrop);
				} else {
						srcMat = targetMat;
				}

				targetMat = srcMat;
				Imgproc.resize (targetMat, targetMat, new Size (160, 90));


		}

		/// <summary>
		/// Returns true only when the masked result holds exactly one outer contour and, counting
		/// holes, more than one contour in total: a single region with at least one hole or inner
		/// contour. No region, or several separate outer regions, gives false.
		/// </summary>
		public bool DetectColor (Mat srcMat, string trackColor)
		{
				bool detectOver = false;


				// ColorTrack returns 255 where the colour is absent, and black pixels it was given
				// outside the mask also come back as 255. Copying under targetMat zeroes
				// everything outside the template area again.
				Mat dstMat = ColorTrack (srcMat, trackColor);

				Mat dstTempMat = new Mat ();

				dstMat.copyTo (dstTempMat, targetMat);

				Mat dstGaußianMat = new Mat ();

				// A second copy, so each contour pass starts from the same pixels.
				dstTempMat.copyTo (dstGaußianMat);

				List<MatOfPoint> contours = new List<MatOfPoint> ();
				Mat hierarchy = new Mat ();
				Imgproc.findContours (dstTempMat, contours, hierarchy, Imgproc.RETR_CCOMP, Imgproc.CHAIN_APPROX_SIMPLE);

				List<MatOfPoint> contoursSmooth = new List<MatOfPoint> ();
				Mat hierarchySmooth = new Mat ();
				Imgproc.findContours (dstGaußianMat, contoursSmooth, hierarchySmooth, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);

				if (contours.Count > 1 && contoursSmooth.Count == 1) {

						detectOver = true;
				} 

				return detectOver;
		}

		/// <summary>
		/// Resizes to setResize, converts BGR to HSV and keeps pixels inside the bounds. It then
		/// cleans the mask with close 7x7, erode 6x6, dilate 14x14 and close 7x7, so specks smaller
		/// than about 6 pixels vanish and what remains grows. Unlike the string overload, in-range
		/// pixels stay 255 here.
		/// </summary>
		public Mat ColorTrack (Mat srcMat, Size setResize, Scalar minScalar, Scalar maxScalar)
		{
				Mat rzMat = new Mat ();
				Mat dst = new Mat ();
				Mat gsHSVMat = new Mat ();

				Imgproc.resize (srcMat, rzMat, setResize);
				Imgproc.cvtColor (rzMat, gsHSVMat, Imgproc.COLOR_BGR2HSV);
				Core.inRange (gsHSVMat, minScalar, maxScalar, dst);
				Mat element3 = new Mat ();
				Mat element4 = new Mat ();
				Mat element5 = new Mat ();
				element3 = Imgproc.getStructuringElement (Imgproc.MORPH_RECT, new Size (7, 7));
				element4 = Imgproc.getStructuringElement (Imgproc.MORPH_RECT, new Size (14, 14));
				element5 = Imgproc.getStructuringElement (Imgproc.MORPH_RECT, new Size (6, 6));
				Imgproc.morphologyEx (dst, dst, Imgproc.MORPH_CLOSE, element3);
				Imgproc.erode (dst, dst, element5);
				Imgproc.dilate (dst, dst, element4);
				Imgproc.morphologyEx (dst, dst, Imgproc.MORPH_CLOSE, element3);
				return dst;
		}

		/// <summary>
		/// Zeroes srcMat outside targetMat, converts it to HSV and keeps the named colour's range.
		/// OpenCV's 8-bit hue runs 0 to 179, so blue here means hue 100 to 122, saturation at least
		/// 72 and value at least 165; any unknown name falls back to the blue range. After clean-up
		/// with a 7x7 erode, the mask is inverted to 0 on the colour and 255 elsewhere. srcMat must
		/// match targetMat's 160x90 size for the masked copy.
		/// </summary>
		public Mat ColorTrack (Mat srcMat, string trackColor)
		{
				Mat dstMat = new Mat ();
				srcMat.copyTo (dstMat, targetMat);
				Mat rzMat = dstMat;
				Mat dst = new Mat ();
				Mat gsHSVMat = new Mat ();
				Mat gsInRangeMat = new Mat ();


				if (trackColor == "blue") {

						Imgproc.cvtColor (rzMat, gsHSVMat, Imgproc.COLOR_RGB2HSV);
						Core.inRange (gsHSVMat, new Scalar (100, 72, 165), new Scalar (122, 255, 255), gsInRangeMat);

				} else if (trackColor == "orange") {

						// Orange converts from BGR while the other colours convert from RGB, so
						// its bounds apply to hues computed with red and blue swapped.
						Imgproc.cvtColor (rzMat, gsHSVMat, Imgproc.COLOR_BGR2HSV);
						Core.inRange (gsHSVMat, new Scalar (49, 115, 164), new Scalar (117, 255, 255), gsInRangeMat);


				} else if (trackColor == "yellow") {

						Imgproc.cvtColor (rzMat, gsHSVMat, Imgproc.COLOR_RGB2HSV);
						Core.inRange (gsHSVMat, new Scalar (20, 55.78, 239), new Scalar (60, 171.89, 255), gsInRangeMat);

				} else {
			
						Imgproc.cvtColor (rzMat, gsHSVMat, Imgproc.COLOR_RGB2HSV);
						Core.inRange (gsHSVMat, new Scalar (100, 72, 165), new Scalar (122, 255, 255), gsInRangeMat);
				}



				Mat element3 = new Mat ();
				Mat element4 = new Mat ();
				Mat element5 = new Mat ();
				element3 = Imgproc.getStructuringElement (Imgproc.MORPH_RECT, new Size (7, 7));
				element4 = Imgproc.getStructuringElement (Imgproc.MORPH_RECT, new Size (14, 14));
				element5 = Imgproc.getStructuringElement (Imgproc.MORPH_RECT, new Size (7, 7));
				Imgproc.morphologyEx (gsInRangeMat, gsInRangeMat, Imgproc.MORPH_CLOSE, element3);
				Imgproc.erode (gsInRangeMat, gsInRangeMat, element5);
				Imgproc.dilate (gsInRangeMat, gsInRangeMat, element4);
				Imgproc.morphologyEx (gsInRangeMat, gsInRangeMat, Imgproc.MORPH_CLOSE, element3);
				Imgproc.threshold (gsInRangeMat, gsInRangeMat, 0, 255, Imgproc.THRESH_BINARY_INV);
				return gsInRangeMat;
		}

		/// <summary>
		/// Finds the outer contours of a copy of src, fills the caller's list, and reports the
		/// index and area of the largest. Only a strictly larger area replaces the current best, so
		/// ties keep the first index. With no contours, or only zero-area ones, both outputs are 0,
		/// so maxIndex 0 is meaningful only when contours is non-empty.
		/// </summary>
		public void FindMaxContours (Mat src, List<MatOfPoint> contours, out int maxIndex, out double maxArea)
		{
				double areaTemp = 0;

				double maxAreaTemp = 0;
				Mat hierarchy = new Mat ();
				Mat cannyTemp = new Mat ();
				src.copyTo (cannyTemp);
				int MaxIndex = 0;

				Imgproc.findContours (cannyTemp, contours, hierarchy, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);

				if (contours.Count > 0) {

						float[] radius = new float[1];
						Point center = new Point ();
						List<MatOfPoint2f> newCntArr = new List<MatOfPoint2f> ();

						for (int i = 0; i < contours.Count; i++) {


								MatOfPoint2f tempCnt = new MatOfPoint2f (contours [i].toArray ());
								newCntArr.Add (tempCnt);
								areaTemp = Imgproc.contourArea (contours [i]);
								if (areaTemp > maxAreaTemp) {
										maxAreaTemp = areaTemp;
										MaxIndex = i;
								}

						}

				} 
		
				maxArea = maxAreaTemp;

				maxIndex = MaxIndex;
		}





		public void PlayModelAnimation ()
		{
		}

		/// <summary>
		/// Ends detection for good and stages the reveal. It tells the phone client that scanning
		/// is over, hides targetPlane, and schedules: effect1 and modelCamera on at once, model
		/// after 1 s, effect2 on at 3.8 s and off at 33 s, effect4 on at 25 s. Each change runs in
		/// its own coroutine, so even the zero-delay ones take effect after this call returns.
		/// </summary>
		public void ColorFoundedFunc ()
		{
				if (camServer != null) {
						camServer.ScanOver ();
				}

				foundedTagetColor = true;
				targetPlane.SetActive (false);

				StartCoroutine (WaitForSetActive (this.effect1, true, 0));
				StartCoroutine (WaitForSetActive (this.effect2, true, 3.8f));
				StartCoroutine (WaitForSetActive (this.effect4, true, 25));
				StartCoroutine (WaitForSetActive (this.effect2, false, 33));
	
				StartCoroutine (WaitForSetActive (modelCamera, true, 0));
				StartCoroutine (WaitForSetActive (model, true, 1));

				print ("ColorFoundedFunc !!!!!!!!!");
		}

		IEnumerator WaitForPlayAS (AudioSource audioSource, float second)
		{
				yield return new WaitForSeconds (second);
				audioSource.Play ();
		}

		IEnumerator WaitForSetActive (GameObject go, bool act, float second)
		{
				yield return new WaitForSeconds (second);
				go.SetActive (act);
		}

		/// <summary>
		/// Acts only when the state hash on layer 0 differs from the last one seen. Entering
		/// "youdong" sets faceDetect, which Update turns into starting GameControl.
		/// </summary>
		public void modelAnimationContorl ()
		{
				modelAniState = model.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0);

				if (modelAniStateIndex == modelAniState.fullPathHash) {
						return;
				}

				if (modelAniState.IsName ("youdong")) {
			
						faceDetect = true;
				}

				modelAniStateIndex = modelAniState.fullPathHash;
		}

		/// <summary>
		/// Same change-only check on the jdt animator. Reaching "over" calls ColorFoundedFunc, and
		/// recording the hash afterwards keeps that call from repeating while the state lasts.
		/// </summary>
		public void jdtModelAnimationContorl ()
		{
				jdtAniState = jdtModel.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0);
				if (jdtAniStateIndex == jdtAniState.fullPathHash) {
						return;
				}

		
				if (jdtAniState.IsName ("over")) {
						ColorFoundedFunc ();
				}

				jdtAniStateIndex = jdtAniState.fullPathHash;
		}

		/// <summary>
		/// Called once per run, by whichever loader finishes or fails, so each button gets one
		/// listener.
		/// </summary>
		public void SetBtnFunc ()
		{
		
		
				quitBtn.GetComponent<Button> ().onClick.AddListener (quitBtnEneter);
		
				cancelBtn.GetComponent<Button> ().onClick.AddListener (cancelBtnEneter);
		}

		/// <summary>
		/// Also reached from ScoreMananger through SendMessage, and by Escape on the camera-lost
		/// screen.
		/// </summary>
		public void quitBtnEneter ()
		{
				StartCoroutine (UnloadResources ());


		}
	
		public void againBtnEneter ()
		{
				print ("play again !!!!!");
		}

		public void backBtnEneter ()
		{
				quitImg.SetActive (true);
		}

		public void cancelBtnEneter ()
		{
				quitImg.SetActive (false);
		}

		/// <summary>
		/// Unloads the model bundle with false, so instantiated objects stay valid until the scene
		/// changes. It frees unused assets, waits a frame, then sets the return flag and loads
		/// LevelSG.
		/// </summary>
		IEnumerator UnloadResources ()
		{
				if (resBundle != null && resBundle.assetBundle != null) {
						resBundle.assetBundle.Unload (false);
			
						yield return null;
				}
					
				resources = null;

				Resources.UnloadUnusedAssets ();

				yield return null;

				PlayerPrefs.SetString (isGameBackToLevelStr, "true");
				UnityEngine.SceneManagement.SceneManager.LoadScene ("LevelSG");
		}

		/// <summary>
		/// Finds the sibling component whose type name is exactly "GameObjMagSG" (the last one if
		/// there are several) and copies every public field value whose name also exists here. A
		/// same-named field of an incompatible type makes SetValue throw. "ResDownLoadPath" and
		/// "ddGuideModelPath" are copied only when their string form is non-empty. resourceDownload
		/// then picks the loader: false means asset bundles, true means Resources.
		/// </summary>
		void GetGameObjectFromManager ()
		{
				foreach (Component comp in GetComponents<Component> ()) {
						if (comp.GetType ().Name == "GameObjMagSG") {
								gameObjectManagerComp = comp;
						}
				}

				FieldInfo[] fiMP = gameObjectManagerComp.GetType ().GetFields ();

				foreach (var temp in fiMP) {
						FieldInfo[] fiRST = this.GetType ().GetFields ();
						foreach (FieldInfo tempRST in fiRST) {
								if (temp.Name == tempRST.Name) {
										if (temp.Name == "ResDownLoadPath" || temp.Name == "ddGuideModelPath") {
												if (temp.GetValue (gameObjectManagerComp).ToString () != string.Empty) {
					
														tempRST.SetValue (this, temp.GetValue (gameObjectManagerComp));
												}
										} else {
												tempRST.SetValue (this, temp.GetValue (gameObjectManagerComp));
										}
								}
						}
							
				}	

				if (!resourceDownload) {

						StartCoroutine (LoadingModelFromAssetBundle ());
				} else {
						StartCoroutine (LoadingModelFromResource ());
				}

				StartCoroutine (LoadingGameUIPrefab ());

		}






		/// <summary>
		/// The first yield lets LoadingModelFromAssetBundle, started just before, fill aBURLJd from
		/// PlayerPrefs when it was null; that step happens before that coroutine's own first yield.
		/// The URL is aBURLJd["GAMESG"]["GAMEUI"] unless abLocalDownload points at the local file,
		/// and version 1 lets a cached copy be reused. On a download error it waits for the model
		/// bundle and then quits.
		/// </summary>
		IEnumerator LoadingGameUIPrefab ()
		{
				yield return null;

				if (!resourceDownload) {
						string ResDownLoadPath = aBURLJd ["GAMESG"] ["GAMEUI"].ToString ();

						if (abLocalDownload) {

								ResDownLoadPath = "file://" + Application.dataPath + "/ABs/AndroidBundle/sggameui";
						}

						WWW gameuiBundle = WWW.LoadFromCacheOrDownload (ResDownLoadPath, 1);
						yield return gameuiBundle;

						if (gameuiBundle.error != null) {
								Debug.Log ("gameuiBundle 加载 出错  !!!!!");
								while (!resBundle.isDone) yield return null;
								quitBtnEneter ();
								yield break;
						}

						AssetBundleRequest modelPrebReq = gameuiBundle.assetBundle.LoadAssetAsync ("gameUI", typeof(GameObject));
						yield return modelPrebReq;
			
						UnityEngine.Object modelPreb = (UnityEngine.Object)modelPrebReq.asset;
						gameUI = Instantiate (modelPreb) as GameObject;

						// Kept inactive; GameControl.InitGameUI activates it after adding
						// ScoreMananger.
						gameUI.SetActive (false);

						yield return null;
			
						modelPreb = null;
			
			
						gameUI.transform.parent = quitImg.transform.parent;
						gameUI.transform.localPosition = new Vector3 (0, 0, 0);
						gameUI.transform.localScale = new Vector3 (1, 1, 1);

						// Unload(false) drops the bundle but keeps the instantiated gameUI.
						gameuiBundle.assetBundle.Unload (false);
				} else {
						modelPreb = Resources.Load ("SGGame/GameUI/gameUI", typeof(GameObject));
						gameUI = Instantiate (modelPreb) as GameObject;
						gameUI.SetActive (false);
						yield return null;
						modelPreb = null;
						gameUI.transform.parent = quitImg.transform.parent;
						gameUI.transform.localPosition = new Vector3 (0, 0, 0);
						gameUI.transform.localScale = new Vector3 (1, 1, 1);
				}
		}

		/// <summary>
		/// Loads from SGGame/7/ in Resources: model1 as model, model2 as xtModel, a clone of
		/// xtModel as bgModel, t1 into slot 0 and t3 into slot 2, then seven clips keyed by name.
		/// Every object starts inactive under modelCamera. A missing model or clip, or a repeated
		/// clip name in Dictionary.Add, throws before loadingOver is set.
		/// </summary>
		IEnumerator LoadingModelFromResource ()
		{
				modelPreb = Resources.Load ("SGGame/" + openedLessonNum + "/model/model1", typeof(GameObject));
				model = Instantiate (modelPreb) as GameObject;
				model.SetActive (false);
				yield return null;
				modelPreb = null;
				model.transform.parent = modelCamera.transform;
				model.transform.localPosition = new Vector3 (0, -0.14f, 1.5f);
				modelAniState = model.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0);

				modelPreb = Resources.Load ("SGGame/" + openedLessonNum + "/model/model2", typeof(GameObject));
				xtModel = Instantiate (modelPreb) as GameObject;
				xtModel.SetActive (false);
				yield return null;
				modelPreb = null;
				xtModel.transform.parent = modelCamera.transform; 
				xtModel.transform.localPosition = new Vector3 (-0.75f, -0.76f, 1.97f);

				// bgModel is a copy of xtModel; GameControl later rescales, repositions and
				// activates it.
				bgModel = Instantiate (xtModel);
				bgModel.SetActive (false);
				yield return null;
				modelPreb = null;
				bgModel.transform.parent = modelCamera.transform; 

				resources = Resources.Load ("SGGame/" + openedLessonNum + "/Image/t1", typeof(Texture2D));
				yield return null;
				this.targetImgTexture [0] = resources as Texture2D;
				resources = null;
				yield return null;
				resources = Resources.Load ("SGGame/" + openedLessonNum + "/Image/t3", typeof(Texture2D));
				yield return null;
				this.targetImgTexture [2] = resources as Texture2D;
				resources = null;
				yield return null;

				resources = Resources.Load ("SGGame/" + openedLessonNum + "/Audio/zhichulai", typeof(AudioClip));
				yield return null;
				AudioClip audio1 = resources as AudioClip;
				resources = null;
				yield return null;
				this.audioDict.Add (audio1.name, audio1);
				resources = Resources.Load ("SGGame/" + openedLessonNum + "/Audio/xtchenggong", typeof(AudioClip));
				yield return null;
				AudioClip audio2 = resources as AudioClip;
				resources = null;
				yield return null;
				this.audioDict.Add (audio2.name, audio2);
				resources = Resources.Load ("SGGame/" + openedLessonNum + "/Audio/xttaopao", typeof(AudioClip));
				yield return null;
				AudioClip audio3 = resources as AudioClip;
				resources = null;
				yield return null;
				this.audioDict.Add (audio3.name, audio3);

				resources = Resources.Load ("SGGame/" + openedLessonNum + "/Audio/xiahu", typeof(AudioClip));
				yield return null;
				AudioClip audio4 = resources as AudioClip;
				resources = null;
				yield return null;
				this.audioDict.Add (audio4.name, audio4);
		
				resources = Resources.Load ("SGGame/" + openedLessonNum + "/Audio/yidong", typeof(AudioClip));
				yield return null;
				AudioClip audio5 = resources as AudioClip;
				resources = null;
				yield return null;
				this.audioDict.Add (audio5.name, audio5);

		
				resources = Resources.Load ("SGGame/" + openedLessonNum + "/Audio/bgm", typeof(AudioClip));
				yield return null;
				AudioClip audio6 = resources as AudioClip;
				resources = null;
				yield return null;
				this.audioDict.Add (audio6.name, audio6);

				resources = Resources.Load ("SGGame/" + openedLessonNum + "/Audio/try", typeof(AudioClip));
				yield return null;
				AudioClip audio7 = resources as AudioClip;
				resources = null;
				yield return null;
				this.audioDict.Add (audio7.name, audio7);

				// After these assignments the state Update relies on is complete, so loadingOver
				// can be set.
				bgmAS.clip = audioDict [audio6.name];
				gameAS.clip = audioDict [audio1.name];

				SetBtnFunc ();
				loadingOver = true;

				targetPlane.GetComponent<MeshRenderer> ().material.mainTexture = targetImgTexture [0];

				loadingImg.SetActive (false);
		}


		/// <summary>
		/// aBURLJd is parsed from PlayerPrefs only when the copied settings did not supply it. The
		/// URL is aBURLJd["GAMESG"]["AB7"], or the local file sggame7ab when abLocalDownload is
		/// set. On a download error the buttons are wired and the loading image hidden, but
		/// loadingOver stays false, so only quitting remains possible. On success it loads the same
		/// assets as the Resources path under their bundle names, then unloads the bundle without
		/// destroying the instances.
		/// </summary>
		IEnumerator LoadingModelFromAssetBundle ()
		{
		
				if (aBURLJd == null) {
						aBURLJd = JsonMapper.ToObject (PlayerPrefs.GetString (ABJdOfStrStr));
				}

				
				print ("openedLessonNum:  " + openedLessonNum);

				
				string ResDownLoadPath = aBURLJd ["GAMESG"] ["AB" + openedLessonNum].ToString ();

				if (abLocalDownload) {

						ResDownLoadPath = "file://" + Application.dataPath + "/ABs/AndroidBundle/sggame" + openedLessonNum + "ab";
				}

				resBundle = WWW.LoadFromCacheOrDownload (ResDownLoadPath, 1);

				yield return resBundle;

				if (resBundle.error != null) {
						Debug.Log ("ab 加载 出错  !!!!!");
						SetBtnFunc ();
						loadingImg.SetActive (false);
						yield break;
				}

				if (resBundle.isDone) {

						AssetBundleRequest modelPrebReq = resBundle.assetBundle.LoadAssetAsync ("model1", typeof(GameObject));
						yield return modelPrebReq;

						modelPreb = (UnityEngine.Object)modelPrebReq.asset;
						model = Instantiate (modelPreb) as GameObject;
						model.SetActive (false);
						yield return null;
						modelPreb = null;
						model.transform.parent = modelCamera.transform;
						model.transform.localPosition = new Vector3 (0, -0.14f, 1.5f);

						modelAniState = model.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0);

						modelPrebReq = resBundle.assetBundle.LoadAssetAsync ("model2", typeof(GameObject));
						yield return modelPrebReq;

						modelPreb = (UnityEngine.Object)modelPrebReq.asset;
						// Unlike the Resources path, xtModel is left active here; bgModel is
						// cloned from it and then deactivated.
						xtModel = Instantiate (modelPreb) as GameObject;
						xtModel.transform.parent = modelCamera.transform; 
						xtModel.transform.localPosition = new Vector3 (-0.75f, -0.76f, 1.97f);

						bgModel = Instantiate (xtModel);
						bgModel.SetActive (false);
						yield return null;
						modelPreb = null;
						bgModel.transform.parent = modelCamera.transform; 

						resources = resBundle.assetBundle.LoadAsset ("t1", typeof(Texture2D));

						yield return null;
						this.targetImgTexture [0] = resources as Texture2D;
						resources = null;
						yield return null;


						resources = resBundle.assetBundle.LoadAsset ("t3", typeof(Texture2D));

						yield return null;
						this.targetImgTexture [2] = resources as Texture2D;

						resources = null;
						yield return null;

						resources = resBundle.assetBundle.LoadAsset ("zhichulai", typeof(AudioClip));
						yield return null;
						AudioClip audio1 = resources as AudioClip;
						print ("audio1: " + audio1);
						resources = null;
						yield return null;
						this.audioDict.Add (audio1.name, audio1);
						resources = resBundle.assetBundle.LoadAsset ("xtchenggong", typeof(AudioClip));
						yield return null;
						AudioClip audio2 = resources as AudioClip;
						resources = null;
						yield return null;
						this.audioDict.Add (audio2.name, audio2);
						resources = resBundle.assetBundle.LoadAsset ("xttaopao", typeof(AudioClip));
						yield return null;
						AudioClip audio3 = resources as AudioClip;
						resources = null;
						yield return null;
						this.audioDict.Add (audio3.name, audio3);
	
						resources = resBundle.assetBundle.LoadAsset ("xiahu", typeof(AudioClip));
						yield return null;
						AudioClip audio4 = resources as AudioClip;
						resources = null;
						yield return null;
						this.audioDict.Add (audio4.name, audio4);
			
						resources = resBundle.assetBundle.LoadAsset ("yidong", typeof(AudioClip));
						yield return null;
						AudioClip audio5 = resources as AudioClip;
						resources = null;
						yield return null;
						this.audioDict.Add (audio5.name, audio5);
			
			
						resources = resBundle.assetBundle.LoadAsset ("bgm", typeof(AudioClip));
						yield return null;
						AudioClip audio6 = resources as AudioClip;
						resources = null;
						yield return null;
						this.audioDict.Add (audio6.name, audio6);
	
						resources = resBundle.assetBundle.LoadAsset ("try", typeof(AudioClip));
						yield return null;
						AudioClip audio7 = resources as AudioClip;
						resources = null;
						yield return null;
						this.audioDict.Add (audio7.name, audio7);

						bgmAS.clip = audioDict [audio6.name];
						gameAS.clip = audioDict [audio1.name];
			
						SetBtnFunc ();
			
						loadingOver = true;


						targetPlane.GetComponent<MeshRenderer> ().material.mainTexture = targetImgTexture [0];

						yield return null;

						loadingImg.SetActive (false);

						resBundle.assetBundle.Unload (false);

				}
		}
}
