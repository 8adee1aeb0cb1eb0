/*
 * Runs the play phase that follows the colour scan. GameControl is added to the manager's object,
 * copies same-named public fields from the SGGameManager component, sets up a left xiaotou
 * character, a mirrored right one and a background model, and activates the score UI. Arrow keys
 * slide the player model to x = -0.2 or 0.2 and then send BeFound to the character on that side.
 * Each xiaotou loops on its own timing (wait, move toward a fixed point, then get caught or
 * finish), with waits picked by GetInitTime, which both characters share. ScoreMananger runs a
 * 60-second countdown, then calls GameOver on the manager object and shows 0 to 5 stars.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using OpenCVForUnity;
using OpenCVForUnitySample;
using DG.Tweening;


public partial class SGGameManager7 : MonoBehaviour
{


		public class GameControl : MonoBehaviour
		{

				public WebCamTextureToMatSample quadQTMat;
				public GameObject Quad;
				/// <summary>
				/// Not among the copied fields, because the manager's field is named rgbMat; Start
				/// creates it empty.
				/// </summary>
				public Mat rgbaMat;

				Point center = new Point (0.5, 0.5);

				CascadeClassifier cascade;
				MatOfRect faces;
				OpenCVForUnity.Rect[] faceRects;

				Texture2D texture;
				Texture2D faceTexture;
				Color32[] colors;
				Color32[] faceColors;

				public GameObject modelCamera;
				public GameObject model;
				/// <summary>
				/// xtModel_l is the manager's xtModel itself; xtModel_r is a clone built in
				/// InitGameModel.
				/// </summary>
				public GameObject xtModel_l;
				public GameObject xtModel_r;
				public GameObject xtModel;
				public GameObject bgModel;

				public Material faceMaterial;
				public GameObject faceCube;

				public GameObject gameUI;
				public GameObject quitImg;

				public ScoreMananger scoreMananger;

				public Dictionary<string, AudioClip> audioDict;

				/// <summary>
				/// The model's starting local position. Its y and z are kept in every arrow-key
				/// target.
				/// </summary>
				Vector3 modelPos;

				AnimatorStateInfo gameAniState;
				int tempAniStateInt;

				/// <summary>
				/// Shared by both xiaotou through GetInitTime, so one character's draw affects the
				/// other's next wait.
				/// </summary>
				float rgTime; //随机时间

				Component SGGameManager;

				/// <summary>
				/// Update does nothing until InitGameModel has run.
				/// </summary>
				private bool inited;

				private bool isGameOver;

				void Start ()
				{

						// Must come first, because the later steps use Quad, model, audioDict and
						// other fields copied here.
						GetGameObjectFromManager ();


						cascade = new CascadeClassifier ();
						cascade.load (Utils.getFilePath ("lbpcascade_frontalface.xml"));

			
						if (cascade.empty ()) {
								Debug.LogError ("cascade file is not loaded.Please copy from “OpenCVForUnity/StreamingAssets/” to “Assets/StreamingAssets/” folder. ");
						}

						Screen.sleepTimeout = SleepTimeout.NeverSleep;

						rgbaMat = new Mat ();

						quadQTMat = Quad.GetComponent<WebCamTextureToMatSample> ();
			
						// faceTexture exists only on the webcam path, sized to the webcam matrix
						// at this moment.
						if (quadQTMat != null)
								faceTexture = new Texture2D (quadQTMat.rgbaMat.width (), quadQTMat.rgbaMat.height (), TextureFormat.RGBA32, false);

						rgTime = 0;

						InitGameModel ();

						StartCoroutine (InitGameUI ());
		
				}

				// Update is called once per frame
				void Update ()
				{
						if (!inited) {
								return;
						}
			
						inputDectect ();

						AniamtorCheck ();

				}


				private void inputDectect ()
				{
						// Ignored after GameOver or while the quit dialog is shown. Index 0 is the
						// model's first AudioSource, which is the "yidong" source from
						// InitGameModel if the prefab carries none of its own.
						if (Input.GetKeyUp (KeyCode.LeftArrow) || Input.GetKeyUp (KeyCode.RightArrow)) {


								if (!isGameOver && !quitImg.activeSelf) {

										model.GetComponents<AudioSource> () [0].Play ();

										if (Input.GetKeyUp (KeyCode.LeftArrow)) {
												print ("left enter !!!!!");
												StartCoroutine (foundXiaotou (new Vector3 (-0.2f, modelPos.y, modelPos.z)));
										} else {
												print ("right enter !!!!!");
												StartCoroutine (foundXiaotou (new Vector3 (0.2f, modelPos.y, modelPos.z)));
										}

								}
						}

				}

				private bool isModelMoving;
				/// <summary>
				/// Only one move runs at a time: a key press during a move plays the sound but is
				/// otherwise dropped. The model steps 0.02 per fixed update along its own x axis
				/// (0.2 to -0.2 takes 20 steps) and then snaps to distPos. If it is already there,
				/// the last direction is reused, 0 before any move, so the trigger is "fanyin-1",
				/// "fanyin1" or "fanyin0". After 0.1 s, direction -1 sends BeFound to the left
				/// character and any other value to the right, if active.
				/// </summary>
				IEnumerator foundXiaotou (Vector3 distPos)
				{
						if (isModelMoving) {
								yield break;
						}

						isModelMoving = true;

						int direct = 0;

						print ("localPosition.x:  " + model.transform.localPosition.x + "   distPos: " + distPos);
						if (model.transform.localPosition.x > distPos.x) {
								direct = -1;
						} else if (model.transform.localPosition.x < distPos.x) {
								direct = 1;
						} else {
								direct = tempDirect;
						}

						tempDirect = direct;

						while (Vector3.Distance (model.transform.localPosition, distPos) > 0.01f) {

								yield return new WaitForFixedUpdate ();
								model.transform.Translate (new Vector3 (-0.02f, 0f, 0f) * direct);
						}

						model.transform.localPosition = distPos;
						print ("move over!!!");
						isModelMoving = false;

						model.GetComponents<AudioSource> () [1].Play ();

						print (direct);
						model.GetComponent<Animator> ().SetTrigger ("fanyin" + direct);

						yield return new WaitForSeconds (0.1f);
						if (direct == -1) {
								if (xtModel_l.activeSelf) {
										xtModel_l.SendMessage ("BeFound");
								}
						} else {
								if (xtModel_r.activeSelf) {
										xtModel_r.SendMessage ("BeFound");
								}
						}


				}

				private int tempDirect;

				/// <summary>
				/// Maps a normalised point (0 to 1 on each axis) to an offset from Quad's centre in
				/// units of its scaled mesh size, with x negated to match the mirrored image.
				/// Example: for a quad 2 wide, x = 0.75 gives (0.75 - 0.5) * -2 = -0.5.
				/// </summary>
				private Vector2 transformCord (float x, float y)
				{
						float wfQuad = Quad.GetComponent<MeshFilter> ().mesh.bounds.size.x * Quad.transform.localScale.x;
						float hfQuad = Quad.GetComponent<MeshFilter> ().mesh.bounds.size.y * Quad.transform.localScale.y;
						float xf = (x - 0.5f) * -wfQuad;
						float yf = (y - 0.5f) * hfQuad;
						return new Vector2 (xf, yf);
				}

				private void InitGameModel ()
				{
						modelPos = model.transform.localPosition;

						// Adds two AudioSources in this order, "yidong" then "xiahu"; inputDectect
						// and foundXiaotou pick them by index.
						model.AddComponent<AudioSource> ().clip = audioDict ["yidong"];
						model.AddComponent<AudioSource> ().clip = audioDict ["xiahu"];

						xtModel_l = xtModel;

						// The background copy gets scale 3, a fixed place under modelCamera and
						// the "bg" trigger.
						bgModel.transform.parent = modelCamera.transform; 

						bgModel.transform.localScale = new Vector3 (3, 3, 3);
						bgModel.transform.localPosition = new Vector3 (-0.031f, -0.24f, 2.258f);
						bgModel.SetActive (true);

						bgModel.GetComponent<Animator> ().SetTrigger ("bg");

						// The right character is a clone of the left with x scale -2, a mirror
						// image. It is placed at x = 0.75 and keeps the left character's y and z.
						xtModel_r = Instantiate (xtModel_l);
						xtModel_r.transform.parent = modelCamera.transform; 
			
						xtModel_r.transform.position = xtModel_l.transform.position;
						xtModel_r.transform.localScale = new Vector3 (-2, 2, 2);
						xtModel_r.transform.localPosition = new Vector3 (0.75f, xtModel_r.transform.localPosition.y, xtModel_r.transform.localPosition.z);

						inited = true;

						xtModel_l.SetActive (true);

						xtModel_r.SetActive (true);

						// audioDict and gameControl are set right after AddComponent, before each
						// xiaotou's Start runs and reads them.
						xtModel_l.AddComponent<xiaotou> ().audioDict = audioDict;
						xtModel_r.AddComponent<xiaotou> ().audioDict = audioDict;

						xtModel_l.GetComponent<xiaotou> ().gameControl = this;
						xtModel_r.GetComponent<xiaotou> ().gameControl = this;

				}

				/// <summary>
				/// Reached by SendMessage from ScoreMananger when time runs out. It hides the
				/// characters and the model, and isGameOver blocks further arrow-key moves.
				/// </summary>
				private void GameOver ()
				{
						isGameOver = true;
						print ("GameOver!!!!!!!!");
						quitImg.SetActive (false);
						xtModel_r.SetActive (false);
						xtModel_l.SetActive (false);
						model.SetActive (false);
				}

				/// <summary>
				/// gameUI is still inactive here. ScoreMananger's Awake, which reads gameManager,
				/// and its OnEnable, which starts the countdown, therefore run only at
				/// SetActive(true), after gameManager is set.
				/// </summary>
				IEnumerator InitGameUI ()
				{
						yield return null;

						scoreMananger = gameUI.AddComponent <ScoreMananger> ();
						scoreMananger.gameManager = this.gameObject;

						gameUI.SetActive (true);

						yield break;
				}


				/// <summary>
				/// Does nothing while the left character is right of x = -0.38; once it is at or
				/// left of that point, each call nudges it 0.001 further left.
				/// </summary>
				private void rModelMove ()
				{
			
						if (xtModel_l.transform.localPosition.x > -0.38f) {
								return;
						}
		
						xtModel_l.transform.Translate (new Vector3 (-0.001f, 0f, 0f));
				}

				/// <summary>
				/// Only records changes in the model's animator state; nothing else here reacts to
				/// them.
				/// </summary>
				private void AniamtorCheck ()
				{ 
						gameAniState = model.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0);
						if (tempAniStateInt == gameAniState.fullPathHash) {
								return;
						}

						tempAniStateInt = gameAniState.fullPathHash;
				}

				/// <summary>
				/// Per-character loop: RestPosition waits, resets the position and beifaxian, waits
				/// GetInitTime seconds, then TouDongxi starts a move. Entering "beizhuang" or
				/// "taozou" afterwards schedules RestPosition again.
				/// </summary>
				public class xiaotou : MonoBehaviour
				{

						public GameControl gameControl;

						/// <summary>
						/// Caught flag. BeFound sets it while the character is within |x| &lt;
						/// 0.77, and xtModelMove reads it on every step.
						/// </summary>
						private bool beifaxian = false;

						Animator ani;
						AnimatorStateInfo gameAniState;
						int tempAniStateInt;
						Vector3 xtmodelPos;

						public GameObject gameUI;

						AudioSource modelAS1;

						AudioSource modelAS2;

						public Dictionary<string, AudioClip> audioDict;

						void Start ()
						{
								// Requires a GameObject named "GameManager" that carries
								// GameControl.
								gameUI = GameObject.Find ("GameManager").GetComponent<GameControl> ().gameUI;

								ani = GetComponent<Animator> ();

								xtmodelPos = this.transform.localPosition;

								modelAS1 = gameObject.AddComponent<AudioSource> ();
								modelAS1.clip = audioDict ["xtchenggong"];

								modelAS1.playOnAwake = false;
				
								modelAS2 = gameObject.AddComponent<AudioSource> ();
								modelAS2.clip = audioDict ["xttaopao"];

								modelAS2.playOnAwake = false;

								// First appearance after a random 0 to 6 s delay, so the two
								// characters start out of step.
								StartCoroutine (RestPosition (UnityEngine.Random.Range (0, 6.0f), xtmodelPos));
						}

						void Update ()
						{
								AniamtorCheck ();
						}

				

						/// <summary>
						/// Clears the caught flag and any playing clip before a new approach toward
						/// (0.014, 0.68, 1.97).
						/// </summary>
						public void TouDongxi ()
						{
								beifaxian = false;
								if (modelAS1.isPlaying) {
										modelAS1.Stop ();
								}

								if (modelAS2.isPlaying) {
										modelAS2.Stop ();
								}

								StartCoroutine (xtModelMove (new Vector3 (0.014f, 0.68f, 1.97f)));
						}

						/// <summary>
						/// On entering "beizhuang" or "taozou", schedules a reset after 40% of that
						/// state's length; for example, a 2.5 s state resets after 1 s. The hash
						/// check limits this to once per entry.
						/// </summary>
						private void AniamtorCheck ()
						{
								gameAniState = ani.GetCurrentAnimatorStateInfo (0);
								if (tempAniStateInt == gameAniState.fullPathHash) {
										return;
								}

								if (gameAniState.IsName ("beizhuang") || gameAniState.IsName ("taozou")) {

										StartCoroutine (RestPosition (gameAniState.length * 0.4f, xtmodelPos));
								}

								tempAniStateInt = gameAniState.fullPathHash;
						}

						/// <summary>
						/// Each fixed update moves 0.3% of the starting offset in world space,
						/// until within 0.4 of distPos; an offset of length 1 takes about 200
						/// steps. If beifaxian turns true partway, it scores through gameUI's
						/// addPoint, triggers "taozou" and stops. Otherwise the run ends with
						/// "chenggong".
						/// </summary>
						IEnumerator xtModelMove (Vector3 distPos)
						{
								int direct = 0;
				
								Vector3 pos = this.transform.localPosition;

								if (this.transform.localPosition.x > distPos.x) {
										direct = -1;
								} else {
										direct = 1;
								}

								while (Vector3.Distance (this.transform.localPosition, distPos) > 0.4f) {

										yield return new WaitForFixedUpdate ();
										this.transform.Translate ((distPos - pos) * 0.003f, Space.World);

										if (beifaxian) {
												gameUI.SendMessage ("addPoint");
												ani.SetTrigger ("taozou");
												print ("beifaxian!!");
												modelAS2.Play ();
												break;
										}
								}

								if (!beifaxian) {
										this.GetComponent<Animator> ().SetTrigger ("chenggong");
										modelAS1.Play ();
								}
						
						}

						IEnumerator RestPosition (float sec, Vector3 resV3)
						{
								yield return new WaitForSeconds (sec);
								print ("RestPosition !!!!!!!");
								this.transform.localPosition = resV3;
								beifaxian = false;

								float time = gameControl.GetInitTime ();

								print (this.gameObject + "  ,  wait: " + time);

								yield return new WaitForSeconds (time);

								print (this.gameObject + "  ,  out: " + time);
								TouDongxi ();
						}

						void OnTriggerEnter (Collider collider)
						{
						}

						/// <summary>
						/// Counts only while the character is within |x| &lt; 0.77 of its parent's
						/// origin; the start positions of -0.75 and 0.75 already fall inside that
						/// range.
						/// </summary>
						void BeFound ()
						{
								print (gameObject.name + "  be found !!!!!");

								if (Mathf.Abs (gameObject.transform.localPosition.x) < 0.77f) {
										beifaxian = true;
								}

						}
				}

				public class ScoreMananger : MonoBehaviour
				{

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
						public GameObject scoreText;

						public int point;

						/// <summary>
						/// SetValue binds the UI fields first, since the button hookups below need
						/// win_quite and win_again.
						/// </summary>
						void Awake ()
						{

								SetValue ();

								win_quite.GetComponent<Button> ().onClick.AddListener (QuitBtnEnter);
								win_again.GetComponent<Button> ().onClick.AddListener (AgainBtnEnter);
						}

						/// <summary>
						/// Each activation resets the score and restarts the countdown.
						/// </summary>
						void OnEnable ()
						{
								point = 0;
								pointText.GetComponent<Text> ().text = point.ToString ();
								scoreText.GetComponent<Text> ().text = point.ToString ();
								StartGame ();
						}

						/// <summary>
						/// startGame
						/// </summary>
						public void StartGame ()
						{
								timeSlider.GetComponent<Slider> ().minValue = 0;
								timeSlider.GetComponent<Slider> ().maxValue = 60;


								timeSlider.GetComponent<Slider> ().value = 60;
								winImg.SetActive (false);

								StartCoroutine (CountDownTime ());
						}

						/// <summary>
						/// Takes 0.1 off every 0.1 s, about 600 steps, so a full run lasts roughly
						/// 60 s plus frame delays. The Slider clamps at its minimum of 0, which
						/// ends the loop.
						/// </summary>
						IEnumerator CountDownTime ()
						{
								while (timeSlider.GetComponent<Slider> ().value > 0) {
										yield return new WaitForSeconds (.1f);
										timeSlider.GetComponent<Slider> ().value -= .1f;
								}

								yield return null;

								GameOver ();
						}

						/// <summary>
						/// GameOver
						/// </summary>
						public void GameOver ()
						{
								gameManager.SendMessage ("GameOver");
								winImg.SetActive (true);
								showStar ();

								EventSystem.current.SetSelectedGameObject (win_again);
						}

						public void addPoint ()
						{
								point++;
								pointText.GetComponent<Text> ().text = point.ToString ();
								scoreText.GetComponent<Text> ().text = point.ToString ();
						}

						/// <summary>
						/// Stars by score: 0 gives 0, 1 to 9 gives 1, 10 to 19 gives 2, 20 to 24
						/// gives 3, 25 to 29 gives 4, and 30 or more gives 5.
						/// </summary>
						public void showStar ()
						{
								print ("point: " + point);

								if (point == 0) {
										StartCoroutine (SetStar (0));
								} else if (point > 0 && point < 10) {
										StartCoroutine (SetStar (1));
								} else if (point >= 10 && point < 20) {
										StartCoroutine (SetStar (2));
								} else if (point >= 20 && point < 25) {
										StartCoroutine (SetStar (3));
								} else if (point >= 25 && point < 30) {
										StartCoroutine (SetStar (4));
								} else {
										StartCoroutine (SetStar (5));
								}
						}

						void AgainBtnEnter ()
						{
								UnityEngine.SceneManagement.SceneManager.LoadScene (UnityEngine.SceneManagement.SceneManager.GetActiveScene ().name);
						}


						void QuitBtnEnter ()
						{
								gameManager.SendMessage ("quitBtnEneter");
						}

						/// <summary>
						/// Hides every child of score, then reveals the first level children one
						/// per second; level 5 needs at least five children.
						/// </summary>
						IEnumerator SetStar (int level)
						{
								for (int i = 0; i < score.transform.childCount; i++) {
					
										score.transform.GetChild (i).gameObject.SetActive (false);
								}
			
								for (int i = 0; i < level; i++) {
										yield return new WaitForSeconds (1);
										score.transform.GetChild (i).gameObject.SetActive (true);
								}
							
						}

						/// <summary>
						/// Binds each public GameObject field to the child, inactive ones included,
						/// whose name is exactly the field name or the field name plus "(Clone)".
						/// Later matches overwrite earlier ones, and fields of other types, such as
						/// point, are skipped. quitImg is then taken from GameControl instead.
						/// </summary>
						private void SetValue ()
						{
								Transform[] childTransforms = gameObject.GetComponentsInChildren<Transform> (true);
				
								for (int i = 0; i < childTransforms.Length; i++) {
					
										foreach (FieldInfo fi in this.GetType().GetFields()) {
												if (fi.FieldType == childTransforms [i].gameObject.GetType ()) {
														if (childTransforms [i].name == fi.Name || childTransforms [i].name == fi.Name + "(Clone)") {
						
																fi.SetValue (this, childTransforms [i].gameObject);
						
														}
												}
										}
								}
						
								quitImg = gameManager.GetComponent<GameControl> ().quitImg;
						}
				}

				/// <summary>
				/// Usually returns a random wait in [0, 1.5). A value of 1.2 or more makes the next
				/// call return 4. After a 4, the next call returns 4 again if a fresh draw is 1.2
				/// or more, and otherwise returns another fresh draw. Example: 1.3, then 4, then a
				/// new draw.
				/// </summary>
				public float GetInitTime ()
				{
						if (rgTime == 4) {
								rgTime = UnityEngine.Random.Range (0, 1.5f);
						}

						if (rgTime >= 1.2f) {
								rgTime = 4;
						} else {
								rgTime = UnityEngine.Random.Range (0, 1.5f);
						}

						print ("rgTime:  " + rgTime);
						return rgTime;
				}

				/// <summary>
				/// Takes the last sibling component whose type name contains "SGGameManager" and
				/// copies same-named public fields, with the same empty-string rule for the two
				/// path fields as the manager uses. Matches include Quad, model, xtModel, bgModel,
				/// gameUI, quitImg and audioDict, which are then shared as references.
				/// </summary>
				void GetGameObjectFromManager ()
				{
					
						foreach (var temp in GetComponents<Component>()) {
								if (temp.GetType ().Name.Contains ("SGGameManager")) {
										SGGameManager = temp;
								}
						}
			
						FieldInfo[] fiMP = SGGameManager.GetType ().GetFields ();
						
						foreach (var temp in fiMP) {
								FieldInfo[] fiRST = this.GetType ().GetFields ();
								foreach (FieldInfo tempRST in fiRST) {
										if (temp.Name == tempRST.Name) {
												if (temp.Name == "ResDownLoadPath" || temp.Name == "ddGuideModelPath") {
														if (temp.GetValue (SGGameManager).ToString () != string.Empty) {
							
																tempRST.SetValue (this, temp.GetValue (SGGameManager));
														}
												} else {
														tempRST.SetValue (this, temp.GetValue (SGGameManager));
												}
										}
								}
				
						}	

				}

		}

}
