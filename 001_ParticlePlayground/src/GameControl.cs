/*
 * A Unity game round in which releasing an arrow key walks a main model sideways toward one of two
 * copies of xtModel, while each copy repeatedly slides along its local y until it is caught or
 * finishes. GameControl first copies same-named public fields from a sibling SGGameManager
 * component by reflection, then builds the models, and one frame later adds a ScoreMananger to the
 * UI. ScoreMananger runs a 60-second slider countdown and sends GreatEnding and GameOver back to
 * this object. Each xiaotou copy earns a point through the UI when its Update finds it near the
 * main model during a move, and it schedules its own reset and next move through GetInitTime.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Net.Sockets;
using System;
using System.Reflection;
using OpenCVForUnity;
using OpenCVForUnitySample;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using Rect = OpenCVForUnity.Rect;

public partial class SGGameManager2 : MonoBehaviour
{

	public class GameControl : MonoBehaviour
	{

		private Point center = new Point (0.5f, 0.5f);
		public Mat rgbaMat;
		private CascadeClassifier cascade;
		private MatOfRect faces;
		private Rect[] faceRects;

		private Texture2D texture;
		private Color32[] colors;
		private Color32[] faceColors;
		private bool inited = false;


		public GameObject modelCamera;

		public GameObject model;
		public GameObject xtModel_l;
		public GameObject xtModel_r;
		public GameObject xtModel;
		public GameObject bgModel;
		/// <summary>
		/// Start position set in InitGameModel; foundXiaotou takes its y and z for the target and
		/// restores it if the game ends mid-move.
		/// </summary>
		private Vector3 modelPos;
		public Material faceMaterial;
		public GameObject faceCube;

		public GameObject gameUI;
		public GameObject quitImg;
		public ScoreMananger scoreMananger;
		public Dictionary<string,AudioClip> audioDict;
		public Sprite objSprite;

		public AudioSource gameAS;

		/// <summary>
		/// Guards foundXiaotou so only one move runs at a time; a key press during a move starts a
		/// coroutine that exits at once.
		/// </summary>
		private bool isModelMoving;
		private AnimatorStateInfo gameAniState;
		/// <summary>
		/// Hash of the last seen animator state, so AniamtorCheck acts only when the state changes.
		/// </summary>
		private int tempAniStateInt;
		private bool isGameOver = false;
		/// <summary>
		/// Last delay returned by GetInitTime; the value 4 marks that the previous call returned
		/// the long wait.
		/// </summary>
		private float rgTime = 0f;
		/// <summary>
		/// Direction of the previous move, reused when a target x is exactly zero.
		/// </summary>
		private int tempDirect;
		private Component SGGameManager;

		// Use this for initialization
		void Start ()
		{
			// Must run first: InitGameModel reads model, modelCamera, xtModel, bgModel and
			// audioDict, which this call fills from the manager component.
			GetGameObjectFromManager ();

			// -1 is Unity's SleepTimeout.NeverSleep, which keeps the screen on during play.
			Screen.sleepTimeout = -1;
			rgbaMat = new Mat ();
			rgTime = 0f;
			InitGameModel ();
			StartCoroutine (InitGameUI ());
		}

		// Update is called once per frame
		void Update ()
		{

			// inited is set inside InitGameModel, so input and animator polling begin only once
			// the models exist.
			if (!inited)
				return;

			inputDectect ();
			AniamtorCheck ();
		}

		void inputDectect ()
		{
			if (Input.GetKeyUp (KeyCode.RightArrow) || Input.GetKeyUp (KeyCode.LeftArrow)) {
				// Presses are ignored after GameOver or GreatEnding, and while quitImg is showing.
				if (!isGameOver && !quitImg.activeSelf) {
					// Index 0 is the first AudioSource added in InitGameModel, the one given the
					// "yidong" clip.
					model.GetComponents<AudioSource> ()[0].Play ();
					if (Input.GetKeyUp (KeyCode.LeftArrow)) {
						
						print ("left enter !!!!!   " + xtModel_r.transform.localPosition.x + " ,   " + xtModel_r.transform.localPosition.x * 0.1f);
						// The target stops 0.2 to the right of the left copy; for example, a left
						// copy at x −0.5 gives a target x of −0.3.
						float distX = xtModel_l.transform.localPosition.x + 0.2f;
						StartCoroutine (foundXiaotou (new Vector3 (distX, modelPos.y, modelPos.z)));

					} else {
						print ("right enter !!!!!  " + xtModel_l.transform.localPosition);
						// Mirrors the left case: a right copy at its initial 0.352 gives a target
						// x of 0.152.
						float distX = xtModel_r.transform.localPosition.x - 0.2f;
						StartCoroutine (foundXiaotou (new Vector3 (distX, modelPos.y, modelPos.z)));

					}
				}


			}

		}

		/// <summary>
		/// Each physics step moves the main model 0.04 along direct toward distPos, then snaps it
		/// to the target and fires a direction-named trigger; after 0.1 s it sends BeFound to the
		/// copy on that side if that copy is active.
		/// </summary>
		IEnumerator foundXiaotou (Vector3 distPos)
		{
			if (isModelMoving) {
				yield break;
			}

			isModelMoving = true;
			int direct = 0;
			print ("localPosition.x:  " + model.transform.localPosition + "   distPos: " + distPos);
			// The sign of the target x picks direct and the model's x scale; direct also names the
			// animator trigger and selects which copy gets BeFound.
			if (distPos.x > 0) {
				direct = -1;
				model.transform.localScale = new Vector3 (2.5f, 2.5f, 2.5f);
			} else if (distPos.x < 0) {
				direct = 1;
				model.transform.localScale = new Vector3 (-2.5f, 2.5f, 2.5f);
			} else {
				direct = tempDirect;
			}
			tempDirect = direct;
			// Loops while the model is nearer to x = 0 than the target is; if the game ends
			// mid-move, the model returns to modelPos and the loop exits.
			while (Mathf.Abs (model.transform.localPosition.x) < Mathf.Abs (distPos.x)) {
				yield return new WaitForFixedUpdate ();
				model.transform.Translate (new Vector3 (0.04f, 0, 0) * direct);

				if (isGameOver) {
					model.transform.localPosition = modelPos;
					break;
				}
				print (Vector3.Distance (model.transform.localPosition, distPos)
				+ "        " + model.transform.localPosition.x + "         " + distPos.x + "           " + Mathf.Abs (model.transform.localPosition.x));
			}
			// Snapping to the target plus 0.01 along direct makes the end position independent of
			// any overshoot from the 0.04 steps.
			model.transform.localPosition = distPos + new Vector3 (0.01f, 0, 0) * direct;
			print ("move over!!!");
			// Cleared before the trigger and the 0.1 s wait, so a new move may start during that
			// wait.
			isModelMoving = false;
			print (direct.ToString ());
			// Builds the trigger name from direct, e.g. "fanyin-1" or "fanyin1".
			model.GetComponent<Animator> ().SetTrigger ("fanyin" + direct.ToString ());
			yield return new WaitForSeconds (0.1f);
			// direct −1 pairs with the left copy; any other value pairs with the right one.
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


		/// <summary>
		/// Positions the main model, parents the background under modelCamera, clones xtModel for
		/// the right side, and wires both copies to this controller, the main model and the shared
		/// audio dictionary.
		/// </summary>
		void InitGameModel ()
		{
			model.transform.localPosition = new Vector3 (0, -0.27f, 1.838f);
			modelPos = model.transform.localPosition;


			// Two AudioSources are added in order: inputDectect plays index 0 and xiaotou plays
			// index 1 on a catch, so this order matters.
			AudioSource modelAS = model.AddComponent<AudioSource> ();
			modelAS.clip = audioDict ["yidong"];

			modelAS = model.AddComponent<AudioSource> ();
			modelAS.clip = audioDict ["xiahu"];

			xtModel_l = xtModel;
			bgModel.transform.parent = modelCamera.transform;

			bgModel.transform.localScale = new Vector3 (2.5f, 2.5f, 2.5f);
			bgModel.transform.localPosition = new Vector3 (0, -0.175f, 1.838f);
			bgModel.SetActive (true);
			bgModel.GetComponent<Animator> ().SetTrigger ("bg");

			// The clone is made before any xiaotou is added, so each copy gets its own component
			// below.
			xtModel_r = Instantiate (xtModel_l) as GameObject;
			xtModel_r.transform.parent = modelCamera.transform;
			xtModel_r.transform.position = xtModel_l.transform.position;
			xtModel_r.transform.localScale = new Vector3 (2f, 2f, 2f);
			xtModel_r.transform.localPosition = new Vector3 (0.352f, 0.5f, 1.78f);


			inited = true;
			xtModel_l.SetActive (true);
			xtModel_r.SetActive (true);

			xtModel_l.AddComponent<xiaotou> ().audioDict = audioDict;

			xtModel_r.AddComponent<xiaotou> ().audioDict = audioDict;

			xtModel_l.GetComponent<xiaotou> ().gameControl = this;
			xtModel_r.GetComponent<xiaotou> ().gameControl = this;

			xtModel_l.GetComponent<xiaotou> ().mainModel = model;
			xtModel_r.GetComponent<xiaotou> ().mainModel = model;
		}



		/// <summary>
		/// Sent by ScoreMananger when the countdown ends with more than 25 points; it blocks input
		/// through isGameOver, plays the ending animation and clip, and hides both copies, with
		/// GameOver following 5 s later.
		/// </summary>
		void GreatEnding ()
		{

			print ("GreatEnding!!!!!!!");
			isGameOver = true;
			model.transform.localPosition = new Vector3 (0, -0.19f, 1.645f);
			model.GetComponent<Animator> ().SetTrigger ("shengli");

			gameAS.clip = audioDict ["greatending"];
			gameAS.Play ();
			xtModel_r.SetActive (false);
			xtModel_l.SetActive (false);

		}

		/// <summary>
		/// Sent from ScoreMananger.GameOver; hides quitImg, both copies and the main model.
		/// </summary>
		void GameOver ()
		{
			isGameOver = true;
			print ("GameOver!!!!!!!!");
			quitImg.SetActive (false);

			xtModel_r.SetActive (false);
			xtModel_l.SetActive (false);
			model.SetActive (false);
		}

		/// <summary>
		/// Waits one frame before adding ScoreMananger; its Awake binds the UI fields and its
		/// OnEnable starts the countdown no later than the SetActive call.
		/// </summary>
		IEnumerator InitGameUI ()
		{
			yield return null;
			scoreMananger = gameUI.AddComponent<ScoreMananger> ();
			// ScoreMananger sends GreatEnding and GameOver to this object and reads its
			// GameControl and SGGameManager2 components.
			scoreMananger.gameManager = this.gameObject;
			gameUI.SetActive (true);
		}

		void rModelMove ()
		{

			if (xtModel_l.transform.localPosition.x > -0.38f) {
				return;
			}
			xtModel_l.transform.Translate (new Vector3 (-0.001f, 0, 0));

		}

		void AniamtorCheck ()
		{
			// Reads the base-layer state every frame and stores its hash, so anything after the
			// early return runs once per state entry.
			gameAniState = model.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0);


			if (tempAniStateInt == gameAniState.fullPathHash) {
				return;
			}


			if (gameAniState.IsName ("chenggong")) {
			}

			tempAniStateInt = gameAniState.fullPathHash;
		}

		/// <summary>
		/// Returns a random wait in [0, 1.5) for RestPosition, except that a draw of 1.2 or more is
		/// returned as 4; both copies share rgTime, so one copy's draw shapes the other's next
		/// wait. Trace: a draw of 1.3 returns 4; the next call sees 4 and redraws, and a redraw of
		/// 0.5 triggers a fresh draw that is returned.
		/// </summary>
		public float GetInitTime ()
		{
			if (rgTime == 4f) {
				rgTime = UnityEngine.Random.Range (0f, 1.5f);
			}
			if (rgTime >= 1.2f) {
				rgTime = 4f;
			} else {
				rgTime = UnityEngine.Random.Range (0f, 1.5f);
			}
			print ("rgTime:  " + rgTime);
			return rgTime;
		}

		/// <summary>
		/// Requires a component on this object whose type name contains SGGameManager, otherwise
		/// SGGameManager stays null. It copies each public field whose name matches one here,
		/// except that ResDownLoadPath and ddGuideModelPath are copied only when their text is
		/// non-empty.
		/// </summary>
		void GetGameObjectFromManager ()
		{
			Component[] compA = this.GetComponents<Component> ();
			foreach (Component comp in compA) {
				if (comp.GetType ().Name.Contains("SGGameManager")) {
					SGGameManager = comp;

				}
			}

			FieldInfo[] fiA = SGGameManager.GetType ().GetFields ();
			FieldInfo[] gofiA = this.GetType ().GetFields ();
			foreach (FieldInfo fi in fiA) {

				foreach (FieldInfo gofi in gofiA) {
					if (fi.Name == gofi.Name) {
						
						if (fi.Name == "ResDownLoadPath" || fi.Name == "ddGuideModelPath") {
							if (fi.GetValue (SGGameManager).ToString () != string.Empty) {
								gofi.SetValue (this, fi.GetValue (SGGameManager));
							}

						} else {
							gofi.SetValue (this, fi.GetValue (SGGameManager));
						}

					}

				}
			}
		}


		/// <summary>
		/// Runs the 60-second round on the UI object: fields are bound by name to child objects,
		/// OnEnable resets the score and starts the countdown, addPoint raises the score and arms
		/// greatEnding above 25, and at zero GameOver shows stars for the score.
		/// </summary>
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
			public GameObject objImg;
			public GameObject scoreText;
			public Sprite objSprite;
			public int point = 0;

			/// <summary>
			/// Set by addPoint once point passes 25 and checked when the countdown ends.
			/// </summary>
			private bool greatEnding;

			void Awake ()
			{
				// SetValue must come first, since win_quite and win_again are bound only by it.
				SetValue ();
				win_quite.GetComponent<Button> ().onClick.AddListener (QuitBtnEnter);
				win_again.GetComponent<Button> ().onClick.AddListener (AgainBtnEnter);
			}

			/// <summary>
			/// Runs each time the UI is enabled, so re-enabling restarts the round from zero.
			/// </summary>
			void OnEnable ()
			{
				point = 0;
				pointText.GetComponent<Text> ().text = point.ToString ();
				scoreText.GetComponent<Text> ().text = point.ToString ();
				StartGame ();
			}



			public void StartGame ()
			{

				timeSlider.GetComponent<Slider> ().minValue = 0;
				timeSlider.GetComponent<Slider> ().maxValue = 60;
				timeSlider.GetComponent<Slider> ().value = 60;
				winImg.SetActive (false);
				StartCoroutine (CountDownTime ());
			}



			IEnumerator CountDownTime ()
			{
				// Subtracts 0.1 every 0.1 s, roughly 600 steps from 60.
				while (timeSlider.GetComponent<Slider> ().value > 0) {
					yield return new WaitForSeconds (0.1f);
					timeSlider.GetComponent<Slider> ().value -= 0.1f;
				}
				yield return null;
				if (greatEnding) {
					gameManager.SendMessage ("GreatEnding");
					yield return new WaitForSeconds (5f);
				}
				GameOver ();
			}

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

				// 26 is the first score that arms greatEnding.
				if (point > 25) {
					greatEnding = true;
				}

			}

			public void showStar ()
			{
				print ("point: " + point);
				// Score to stars: 0 gives 0, 1–9 gives 1, 10–19 gives 2, 20–29 gives 3, 30–34
				// gives 4 and 35 or more gives 5; for example, 27 points shows 3 stars.
				if (point == 0) {
					StartCoroutine (SetStar (0));
					return;
				} else if (point > 0 && point < 10) {
					StartCoroutine (SetStar (1));
					return;
				} else if (point >= 10 && point < 20) {
					StartCoroutine (SetStar (2));
					return;
				} else if (point >= 20 && point < 30) {
					StartCoroutine (SetStar (3));
					return;
				} else if (point >= 30 && point < 35) {
					StartCoroutine (SetStar (4));
					return;
				} else {
					StartCoroutine (SetStar (5));
					return;
				}
			}

			void AgainBtnEnter ()
			{
				SceneManager.LoadScene (SceneManager.GetActiveScene ().name);
			}

			void QuitBtnEnter ()
			{
				gameManager.SendMessage ("quitBtnEneter");
			}

			/// <summary>
			/// Hides every child of score, then reveals the first level children one per second;
			/// the top level needs at least five children.
			/// </summary>
			IEnumerator SetStar (int level)
			{
				for (int j = 0; j < score.transform.childCount; j++) {
					score.transform.GetChild (j).gameObject.SetActive (false);
				}
				for (int i = 0; i < level; i++) {
					yield return new WaitForSeconds (1f);
					score.transform.GetChild (i).gameObject.SetActive (true);
				}
			}


			void SetValue ()
			{
				// The true argument includes inactive children in the search.
				Transform[] tfs = this.gameObject.GetComponentsInChildren<Transform> (true);
				for (int i = 0; i < tfs.Length; i++) {
					FieldInfo[] fis = this.GetType ().GetFields ();
					foreach (FieldInfo fi in fis) {

						// A field is bound only when it is a GameObject field whose name equals
						// the child's name, with or without a "(Clone)" suffix.
						if (fi.FieldType == tfs [i].gameObject.GetType ()) {
							if (tfs [i].name == fi.Name || tfs [i].name == fi.Name + "(Clone)") {
								fi.SetValue (this, tfs [i].gameObject);
							}
						}
					}
				}

				objSprite = gameManager.GetComponent<SGGameManager2> ().objSprite;
				objectImg.GetComponent<Image> ().sprite = objSprite;
				objImg.GetComponent<Image> ().sprite = objSprite;

				// Overwrites any quitImg bound by name with the one held by GameControl.
				quitImg = gameManager.GetComponent<GameControl> ().quitImg;
			}


		}

		/// <summary>
		/// Each copy alternates between waiting at its start position and sliding along local y; a
		/// catch ends the move early, and entering either end animation state schedules
		/// RestPosition to start the cycle again.
		/// </summary>
		public class xiaotou : MonoBehaviour
		{
			public  GameControl gameControl;
			public GameObject gameUI;
			public GameObject GameManager;
			public GameObject mainModel;
			public Dictionary<string,AudioClip> audioDict;
			private bool beifaxian;
			private Animator ani;
			private AnimatorStateInfo gameAniState;
			private int tempAniStateInt = 0;
			private Vector3 xtmodelPos;

			// Use this for initialization
			void Start ()
			{
				// Finds a scene object named GameManager, which must carry GameControl.
				GameManager = GameObject.Find ("GameManager");
				gameUI = GameManager.GetComponent<GameControl> ().gameUI;

				ani = GetComponent<Animator> ();
				xtmodelPos = transform.localPosition;
				// A random first delay of up to 6 s staggers the two copies.
				StartCoroutine (RestPosition (UnityEngine.Random.Range (0f, 6f), xtmodelPos));
			}


			void Update ()
			{
				AniamtorCheck ();

				// Vector2.Distance drops z: the copy counts as caught within 0.3 of the main model
				// in x and y, but only while its y is above −0.4.
				if (Vector2.Distance (gameObject.transform.localPosition, mainModel.transform.localPosition) < 0.3f
					&& gameObject.transform.localPosition.y > -0.4f) {
					beifaxian = true;

				} else {
					beifaxian = false;
				}

			}




			public void TouDongxi ()
			{
				beifaxian = false;
				StartCoroutine (xtModelMove ());
			}

			void AniamtorCheck ()
			{
				gameAniState = ani.GetCurrentAnimatorStateInfo (0);


				if (tempAniStateInt == gameAniState.fullPathHash) {
					return;
				}


				// Entering either end state resets the position after 80% of that state's length,
				// which leads back into TouDongxi.
				if (gameAniState.IsName ("chenggong") || gameAniState.IsName ("chufa")) {
					StartCoroutine (RestPosition (gameAniState.length * 0.8f, xtmodelPos));
				}


				tempAniStateInt = gameAniState.fullPathHash;
			}

			/// <summary>
			/// Targets the mirror of the start y, e.g. 0.5 becomes −0.5, and steps by 0.008 of that
			/// offset each physics step, about 125 steps; if the start y is zero or negative the
			/// loop does not run.
			/// </summary>
			IEnumerator xtModelMove ()
			{
				
				Vector3 distPos;
				int direct = 0;
				Vector3 pos = transform.localPosition;
				if (transform.localScale.x > 0) {
					direct = 1;
					distPos = new Vector3 (transform.localPosition.x, -transform.localPosition.y, transform.localPosition.z);
				} else {
					direct = -1;
					distPos = new Vector3 (transform.localPosition.x, -transform.localPosition.y, transform.localPosition.z);
				}

				while (transform.localPosition.y > distPos.y) {						
					yield return new WaitForFixedUpdate();
					transform.Translate ((distPos -pos)*0.008f, Space.Self);


					// A catch ends the move: it adds a point through gameUI, fires triggers on
					// both animators and plays the main model's second AudioSource.
					if (beifaxian) {
						gameUI.SendMessage ("addPoint");
						mainModel.GetComponent<Animator> ().SetTrigger ("fanyin");
						yield return new WaitForFixedUpdate();
						ani.SetTrigger ("taozou");
						mainModel.GetComponents<AudioSource> () [1].Play ();
						print ("beifaxian!!");
						break;
					}
				}
				yield return new WaitForFixedUpdate();
				// Without a catch, chenggong fires only if AniamtorCheck's cached state is yidong.
				if (!beifaxian && gameAniState.IsName ("yidong")) {
					GetComponent<Animator> ().SetTrigger ("chenggong");

				}
			}



			/// <summary>
			/// After sec seconds, returns the copy to resV3, clears the caught flag, waits
			/// GetInitTime's delay, then starts the next move.
			/// </summary>
			IEnumerator RestPosition (float sec, Vector3 resV3)
			{
				yield return new WaitForSeconds (sec);
				print ("RestPosition !!!!!!!");
				transform.localPosition = resV3;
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

			void BeFound ()
			{
				print (this.gameObject.name + "  be found !!!!!");
			}


		}

	}
}
