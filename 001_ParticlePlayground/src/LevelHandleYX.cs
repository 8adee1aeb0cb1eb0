/*
 * Builds and drives a level-selection page. On Start it copies same-named public fields from a
 * sibling component whose type name is LevelPageObjMagYX. It then reads a JSON of asset bundle
 * URLs, downloads or reuses the cached bundle, and places the "levelPageTY" prefab under the
 * canvas. It walks that prefab's children to fill fields, the lock-icon list and the button lists,
 * and attaches a click listener to each lesson or dinosaur button. Update only handles keys until
 * SetValue sets loadCount to 1; after that it scrolls the page vertically to the 1080-unit module
 * holding the selected button. Clicks reach NeedActive, NeedWait or LessonBtnEnter through
 * SendMessage, and lessons end in the GAMETY or Dinosaur scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

using System.IO;  //文件操作命名空间
using LitJson;
using System.Text;
using System.Reflection;
using System.Security.Cryptography;


/// <summary>
/// 动物园页面脚本
/// </summary>
public class LevelhandleYX : MonoBehaviour {
	#region 字段
	//页面对象
	public GameObject loadingImg;
	/// <summary>
	/// Public GameObject fields can be overwritten by name twice: by GetGameObjectFromManager from
	/// the manager component, then by SetValue from prefab children named the same, with or without
	/// "(Clone)"; renaming a field or a child silently breaks that link.
	/// </summary>
	public GameObject CourseTips;
	public GameObject levelPage;
    public GameObject canvas; 

	public Button CourseTipBtn;
	public Button btn_BuyCourses;
	public Button ActiveBtn;

    //激活课程页面
    public GameObject panal_UnlockCourse;
    //购买课程页面
    public GameObject panel_InAppPurchase;

	//音效资源
	public AudioSource selectAS;
	public AudioSource changeLevelAS;
	/// <summary>
	/// Filled in GetMenueAB; "Page2"/"LevelPageTY" gives the bundle URL and the size of the
	/// "TYVideo" array decides how many lock icons UnLockAllCurses hides.
	/// </summary>
	public JsonData aBURLJd;

	//关卡按钮列表
	public List<GameObject> btnList;
    public List<GameObject> dinosaurBtnList;
	public List<GameObject> lockImgList;
	//关卡按钮对象列表
	public List<GameObject> levelObjList;

	//关卡左右选择箭头
	public GameObject arrowImg;
	//关卡解锁图标icon
	public Sprite clockSprite;
	/// <summary>
	/// isLoaclJson picks the JSON bundled in Resources over the string stored in PlayerPrefs;
	/// isABDownFromLocal only matters on Android, where it swaps the bundle URL for a file path
	/// under the data folder.
	/// </summary>
	public bool isLoaclJson;
	public bool isABDownFromLocal;
	#endregion

	#region 变量
	//当前、最近一次被选中对象
	private GameObject currentSelectObj;
	/// <summary>
	/// Compared against the current selection every frame so the scroll and sounds fire once per
	/// selection change rather than every frame.
	/// </summary>
	private GameObject lastSelectObj;
	/// <summary>
	/// 最后一个被选中的课程对象
	/// </summary>
    private GameObject lastLessonSelectObj;
	//分析关卡管理
	private Component gameObjectManagerComp;

	//字符变量
	private string isGameOutedStr = "IsGameOuted";
	private string gameOutedToSelectStr = "GameOutedToSelect";
	private string openedLessonNumStr = "OpenedLessonNum";
	/// <summary>
	/// PlayerPrefs keys; the values written under them are read outside this script.
	/// </summary>
	private string ABJdOfStrStr = "ABJdOfStr";
	//加载计数
	private int loadCount;
	//关卡计数
	private int openedLessonNum;
    /// <summary>
    /// 需要加载的恐龙关卡序号
    /// </summary>
    private int dinosaurNum;
	//当前的module计数
	private int levelNum;
	//下一个module移动目标位置
	private float leveltargetPos;
	// 计时开始时刻
	private float startTime;
	//异步Loading参数
	private AsyncOperation op;
	#endregion
	#region 系统函数
	//---------------------系统函数-------------------
	/// <summary>
	/// 初始化游戏数据，属性
	/// </summary>
	void Start(){
		//初始化物体列表
		btnList = new List<GameObject>();
		lockImgList = new List<GameObject>();
		levelObjList = new List<GameObject>();
        dinosaurBtnList = new List<GameObject>();

		//独立模式配置
		GetGameObjectFromManager ();
	}

	/// <summary>
	/// 主循环
	/// </summary>
	void Update(){
		//检测输入
		inputDectec();
		if (loadCount < 1) {
			return;
		}
		//移动选中按钮到屏幕正中
		updatePageMove();
	}
	#endregion


	#region 逻辑处理
	//---------------------逻辑处理-------------------

	/// <summary>
	/// 根据条件移动页面
	/// </summary>
	void updatePageMove(){
		//当前被选中对象
		currentSelectObj = EventSystem.current.currentSelectedGameObject;
		if (currentSelectObj != null){

			if (currentSelectObj.name.Contains ("lBtn") ||currentSelectObj.name.Contains ("dinosaur")) {
				if(EventSystem.current.currentSelectedGameObject != lastSelectObj){
					//计算level选择关卡号
					int index = 0;
					//判断当前选中是课程还是恐龙
					if(currentSelectObj.name.Contains ("lBtn")){
						// Button names carry their number after a fixed prefix, e.g. "lBtn12"
						// gives 12. Each module has six slots, five lessons then one dinosaur, so
						// lesson 12 maps to slot 12 + 11/5 = 14, module (14-1)/6 = 2, target y
						// 2160; "dinosaur2" maps to slot 12, module 1, y 1080. int.Parse throws if
						// the suffix is not a number.
						openedLessonNum = int.Parse(currentSelectObj.name.Remove(0,4));
						index = openedLessonNum + ((openedLessonNum-1)/5);
					}else{
						dinosaurNum = int.Parse(currentSelectObj.name.Remove(0,8));
						index = dinosaurNum *6;
					}
					//modules移动逻辑
					int modleNum = (index - 1) / 6;

					levelNum = modleNum+1;
					leveltargetPos = modleNum * 1080;
					if(selectAS.isPlaying)
					{
						selectAS.Stop();
					}
					selectAS.Play ();
					// The move coroutine and the page-change sound only start when the page is not
					// already at the target, so moving within a module just plays the select
					// sound.
					if(levelPage.GetComponent<RectTransform>().anchoredPosition.y != leveltargetPos){
						StartCoroutine(ModulesHztlMoveIE(levelPage));
						if (selectAS.isPlaying) {
							selectAS.Stop ();
						}
						if(changeLevelAS.isPlaying)
						{
							changeLevelAS.Stop();
						}
						changeLevelAS.Play ();//play
					}
					// Back returns focus here when it closes an overlay.
					lastLessonSelectObj = currentSelectObj;

				}
			}
		}
		lastSelectObj = currentSelectObj;
	}
	//协程：module移动
	IEnumerator ModulesHztlMoveIE(GameObject go){
		bool endMove = false;
		while(!endMove){
			startTime = startTime + Time.deltaTime;
			yield return null;
			go.GetComponent<RectTransform>().anchoredPosition = new Vector2(go.GetComponent<RectTransform>().anchoredPosition.x,Mathf.Lerp(go.GetComponent<RectTransform>().anchoredPosition.y,leveltargetPos,startTime*0.8f));
			if(go.GetComponent<RectTransform>().anchoredPosition.y <= leveltargetPos && go.GetComponent<RectTransform>().anchoredPosition.y>=(leveltargetPos-0.01f)){
				go.GetComponent<RectTransform>().anchoredPosition = new Vector2(go.GetComponent<RectTransform>().anchoredPosition.x,leveltargetPos);
				startTime = 0f;
				endMove = true;
			}else if(go.GetComponent<RectTransform>().anchoredPosition.y >= leveltargetPos && go.GetComponent<RectTransform>().anchoredPosition.y <= (leveltargetPos+0.01f)){
				go.GetComponent<RectTransform>().anchoredPosition = new Vector2(go.GetComponent<RectTransform>().anchoredPosition.x,leveltargetPos);
				startTime = 0f;
				endMove = true;
			}
		}
	}
	/// <summary>
	/// 获得关卡下对象
	/// </summary>
	/// <returns>The value.</returns>
	IEnumerator SetValue(){
		if (levelPage == null) {
			levelPage = GameObject.Find ("levelPageYX");

		}
		// Passing true includes inactive children, so hidden lock icons and panels are still
		// found; the root itself is part of the array.
		Transform[] tf = levelPage.GetComponentsInChildren<Transform> (true);
		//遍历变量，给物体变量赋值
		for (int i = 0; i < tf.Length; i++) {
			// Every public field is checked, but only GameObject-typed ones can match, since the
			// type is compared with the child's GameObject type.
			foreach(var perpro in this.GetType ().GetFields ()){
				//物体的类型属性赋值
				if (perpro.FieldType == tf[i].gameObject.GetType()){
					//物体必须已经被初始化为预制体
					if (tf[i].name == perpro.Name || tf [i].name == perpro.Name+"(Clone)" ) {

						perpro.SetValue (this,tf[i].gameObject); 
					}	
				}
			}

			//为锁赋值
			if (tf[i].name == "LessonLockIcon" || tf [i].name == "LessonLockIcon(Clone)" ) {
				// List order follows hierarchy traversal order, and UnLockAllCurses relies on that
				// order when hiding icons by index.
				lockImgList.Add (tf [i].gameObject);//加锁
			}
			//为按钮列表赋值，添加侦听器
			if(tf[i].name.Contains("lBtn")){
				btnList.Add(tf[i].gameObject);
				// The listener keeps this object so it can SendMessage back to NeedActive,
				// NeedWait or LessonBtnEnter.
				tf[i].gameObject.AddComponent<lessonBtnListener>().levelhandleObj = gameObject;
			}
          
            //恐龙关
            if (tf[i].name.Contains("dinosaur"))
            {
                dinosaurBtnList.Add(tf[i].gameObject);
                tf[i].gameObject.AddComponent<lessonBtnListener>().levelhandleObj = gameObject;
            }

		}
		// Two frame waits pass before InitPage runs.
		yield return null;
		//最后的初始化
		yield return null;
		InitPage ();
		// loadCount reaching 1 is what lets Update start calling updatePageMove.
		loadCount ++;
		// btnList[0] needs at least one child whose name contains "lBtn".
		EventSystem.current.SetSelectedGameObject (btnList[0].gameObject);
	}
	/// <summary>
	/// 初始化按钮状态等
	/// </summary>
	void InitPage(){

		//业务逻辑相关方法初始化
		SetBtn ();
		LockSet ();
		loadingImg.SetActive (false);
	}
	#endregion

	#region 输入检测
	/// <summary>
	/// 协程：加载场景
	/// </summary>
	IEnumerator Loading (int scene){
		// These flags are written before leaving the scene so the next scene can read how this
		// page was exited.
		PlayerPrefs.SetInt (isGameOutedStr, 2);

		PlayerPrefs.SetString (gameOutedToSelectStr, "ayxBtn");
		EventSystem.current.SetSelectedGameObject (null);
		levelPage.SetActive (false);
		loadingImg.SetActive (true);
		yield return null;
		Resources.UnloadUnusedAssets ();
		yield return null;
		SceneManager.LoadScene (scene);	
	}

	//调用android播放视频（播放模式）
	public void BtnToAndroidVideoViwe_playmodel(string Url)
	{
		// The object name is appended after a "*objname*" marker; the two video methods differ
		// only in which activity method they call.
		string message = Url+ "*objname*" + this.gameObject.name;
		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");       
		AndroidJavaObject obj_Activity = jc.GetStatic<AndroidJavaObject>("currentActivity"); 
		obj_Activity.Call("StartActivity0", message); 
	}
	//调用android播放视频（视频模式）
	public void BtnToAndroidVideoViwe_videomodel(string Url)
	{
		string message = Url+ "*objname*" + this.gameObject.name;
		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");       
		AndroidJavaObject obj_Activity = jc.GetStatic<AndroidJavaObject>("currentActivity"); 
		obj_Activity.Call("StartActivity2", message); 
	}

	/// <summary>
	/// 检测输入事件
	/// </summary>
	void inputDectec(){
		if(Input.GetKeyUp (KeyCode.Escape)){
			if (!loadingImg.activeSelf) {
				Back ();
			}
		}
		// Any of these keys clicks whatever is selected, so keyboard or remote input goes through
		// the same onClick path as pointer clicks.
		if (Input.GetKeyUp((KeyCode)10) || Input.GetKeyUp(KeyCode.A) || Input.GetKeyUp(KeyCode.L)) {
			if (EventSystem.current.currentSelectedGameObject != null) {
				EventSystem.current.currentSelectedGameObject.GetComponent<Button> ().onClick.Invoke ();
			}
		}

	}
	#endregion


	#region 界面逻辑
	//---------------------界面逻辑-------------------
	/// <summary>
	/// 当前关卡跳转
	/// </summary>
	public void LessonBtnEnter(string name)
	{
		//如果选中的物体是课程按钮
		if (name.Contains ("lBtn")) {
			// The number is parsed from the currently selected object, not from the name argument,
			// which only decides lesson versus dinosaur.
			openedLessonNum = int.Parse(currentSelectObj.name.Remove(0,4));
			print ("load lesson : " + openedLessonNum);
			PlayerPrefs.SetString (gameOutedToSelectStr, "ayxBtn");
			creatBtn ();
		}
        //如果选中的是恐龙关
        else
        {
            dinosaurNum = int.Parse(currentSelectObj.name.Remove(0, 8));
            print("load dinosaur lesson : " + dinosaurNum);

			SceneManager.LoadScene("Dinosaur");
        }
	}
	/// <summary>
	/// 当前不能使用，需要激活后才能继续
	/// </summary>
	public void NeedActive(){
		btn_BuyCourses.gameObject.SetActive (false);
		panal_UnlockCourse.SetActive (true);
		EventSystem.current.SetSelectedGameObject (ActiveBtn.gameObject);
	}
	/// <summary>
	/// 显示课程提示
	/// </summary>
	public void NeedWait(){
		CourseTips.SetActive (true);
		EventSystem.current.SetSelectedGameObject (CourseTipBtn.gameObject);
	}

	/// <summary>
	/// 关卡解锁状态设置
	/// </summary>
	void LockSet(){
		// A stored value of 1 unlocks everything; any other value, including a missing key, leaves
		// icons as authored in the prefab.
		if (PlayerPrefs.GetInt ("curDeviceIsActived") == 1) {
			UnLockAllCurses ();
		}
	}

    /// <summary>
    /// 解锁所有课程
    /// </summary>
	public void UnLockAllCurses(){
		// Every icon gets clockSprite first; icons still visible afterwards are handled by the
		// listener according to this sprite's name.
		for (int i = 0; i < lockImgList.Count; i++) {
			lockImgList [i].GetComponent<Image> ().sprite = clockSprite;
		}
		// Only the first N icons are hidden, where N is the TYVideo array size, so the JSON
		// decides how many lessons open.
		for (int i = 0; i < aBURLJd["TYVideo"].Count; i++) {
			lockImgList[i].gameObject.SetActive(false);
		}
	}
	/// <summary>
	/// 设置根据按钮移动侦听器
	/// </summary>
	public void SetBtn(){

		//		返回
		CourseTipBtn.onClick.AddListener(Back);

		//		进入激活
		ActiveBtn.onClick.AddListener(GoToActive);

        //显示购买页
        btn_BuyCourses.onClick.AddListener(ShowPurchasePage);

        //返回
        panel_InAppPurchase.GetComponentsInChildren<Button>()[0].onClick.AddListener(Back);

	}

    /// <summary>
    /// 显示购买页
    /// </summary>
    public void ShowPurchasePage()
    {
        //关闭原有页，打开新页
        panal_UnlockCourse.SetActive(false);
        panel_InAppPurchase.SetActive(true);
         
        //将对象设为选中
        EventSystem.current.SetSelectedGameObject(panel_InAppPurchase.GetComponentsInChildren<Button>()[0].gameObject);

    }

	/// <summary>
	/// 进入激活过程
	/// </summary>
	public void GoToActive(){
		EventSystem.current.SetSelectedGameObject (null);
		// Loads the scene with build index 3 through the shared loading coroutine.
		StartCoroutine (Loading (3));
	}


	/// <summary>
	/// 返回主页面
	/// </summary>
	public void Back(){
		//解锁页面或提示页面打开时，关闭它们并回到最后选中的课程
		if (panal_UnlockCourse.activeSelf || CourseTips.activeSelf) {
			panal_UnlockCourse.SetActive (false);
			CourseTips.SetActive (false);
			EventSystem.current.SetSelectedGameObject (lastLessonSelectObj);
		} else {
			StartCoroutine (Loading (0));
		}
	}

	/// <summary>
	/// 当前课程可学习
	/// </summary>
	public void creatBtn(){
		// The chosen lesson number is stored under OpenedLessonNum before GAMETY loads.
		PlayerPrefs.SetInt (openedLessonNumStr, openedLessonNum);
		loadingImg.SetActive (true);
		levelPage.SetActive (false);
		EventSystem.current.SetSelectedGameObject (null);
		print ("loading!!!!!");
		//释放内存
		Resources.UnloadUnusedAssets();
		Debug.Log ("Open Lesson Game No :" + openedLessonNum);
        //关卡
        SceneManager.LoadScene("GAMETY");
	}



	public void GetVideoViewState(string message)
	{
		print ("message:   " + message);
		// The last character tags the message. TrimEnd removes every trailing copy, so "12gg"
		// becomes "12". Only the 'g' tag opens the lesson, using the previously stored
		// openedLessonNum.
		if (message [message.Length - 1] == 'c') {
			message = message.TrimEnd ('c');
			print ("message1:   " + message);
		}else if(message [message.Length - 1] == 'b'){
			message = message.TrimEnd ('b');
			print ("message2:   " + message);
		}else if(message [message.Length - 1] == 'g'){
			message = message.TrimEnd ('g');
			print ("message3:   " + message);
			creatBtn ();
		}
	}

	/// <summary>
	/// 从游戏物体管理脚本获得赋值给本脚本，日后统一使用本页面本脚本
	/// </summary>
	void GetGameObjectFromManager(){
		//取出组件
		foreach (var item in this.gameObject.GetComponents<Component>()) {
			// Matching by type name finds the manager without a compile-time reference; if several
			// match, the last one wins.
			if (item.GetType().Name == "LevelPageObjMagYX") {
				gameObjectManagerComp = item;
			}
		}

		//遍历分析管理器脚本下的物体字段
		foreach (FieldInfo item1 in gameObjectManagerComp.GetType().GetFields ()) {
			foreach (FieldInfo item2 in this.GetType().GetFields ()) {

				//把系统脚本字段名赋值给游戏物体管理器脚本的同类型字段
				if (item1.Name == item2.Name) {
					//模型赋值
					if (item1.Name == "ResDownLoadPath" || item1.Name == "ddGuideModelPath") {
						// For these two names an empty string is not copied, so this script keeps
						// its own value.
						if (item1.GetValue (gameObjectManagerComp).ToString () != string.Empty) {
							item2.SetValue (this, item1.GetValue (gameObjectManagerComp)); 
						} 
					} else {
						item2.SetValue (this, item1.GetValue (gameObjectManagerComp)); 
					}
				}
			}
		}

		//从本地获取AB资源Url
		StartCoroutine (GetMenueAB ());
	}

	
	IEnumerator GetMenueAB(){
		if (isLoaclJson) {
			// The JSON text comes from the loaded resource's ToString.
			aBURLJd = JsonMapper.ToObject (Resources.Load ("ABURLJson/ABURL").ToString());
		} else {
			aBURLJd = JsonMapper.ToObject (PlayerPrefs.GetString(ABJdOfStrStr));
		}

		string MenueABFileUrl = aBURLJd ["Page2"] ["LevelPageTY"].ToString();
		//android AB包更路径
		if (Application.platform == RuntimePlatform.Android) {
			if (isABDownFromLocal) {
				MenueABFileUrl = "file://" + Application.dataPath + "/ABs/AndroidBundle/levelpageab";
			}
		}

		// Version 1 means a cached copy is reused for as long as the version number stays 1.
		WWW getMenueABWWW = WWW.LoadFromCacheOrDownload(MenueABFileUrl, 1);

		yield return getMenueABWWW;

		// On error the coroutine stops, SetValue never runs and loadCount stays 0, so the page
		// never scrolls and the loading image stays up.
		if (getMenueABWWW.error != null) {
			yield break;
		}

		//这里的isDone主要检测AssetBundle是否已经完全解压到内存中完成，true——已经完全解压了。
		//AssetBundle的压缩方式有三种：LZMA, LZ4, uncompressed(没有压缩)。
		if (getMenueABWWW.isDone) {

			//进行异步预加载AssetBundle
			AssetBundleRequest request = getMenueABWWW.assetBundle.LoadAssetAsync ("levelPageTY", typeof(GameObject));
			//这里也是等待加载完成后继续执行，通过yield break可以中断该过程
			yield return request;
			//取出资源
			var modelPreb = request.asset as GameObject;
			// Instantiate appends "(Clone)" to the root name, which is why SetValue also accepts
			// that suffix.
			levelPage = Instantiate(modelPreb) as GameObject;

			//卸载释放资源
			modelPreb = null;
			yield return modelPreb;
			// First sibling draws the page behind the canvas's other children, such as the popup
			// panels.
			levelPage.transform.parent = canvas.transform;
			levelPage.transform.localScale = new Vector3 (1, 1, 1);
			levelPage.GetComponent<RectTransform> ().anchoredPosition3D = new Vector3 (0, 0, 0);
			levelPage.transform.SetAsFirstSibling ();

			//释放ab内存
			getMenueABWWW.assetBundle.Unload (false);
			yield return null;
			//关卡ab加载完成后获取变量
			yield return StartCoroutine (SetValue ());

		}
	}
/// <summary>
/// 等待一帧结束后输出日志
/// </summary>
/// <returns>The movie.</returns>
	IEnumerator playMovie(){
		// Waits for the end of the current frame, then logs.
		yield return new WaitForEndOfFrame();
		print ("assetBundle Unload!!!!!!!!!");


	}



	#endregion

	#region 内部类
	//---------------------《内部类》-------------------
	/// <summary>
	/// 关卡按钮监听器，给每个按钮添加了该组件
	/// </summary>
	public class lessonBtnListener : MonoBehaviour{
		/// <summary>
		/// Set by SetValue when this component is added.
		/// </summary>
		public GameObject levelhandleObj;
		//按钮组件
		Button btn;
		void Start () {
			btn = GetComponent<UnityEngine.UI.Button> ();
			if (btn != null) {
				// The lambda captures btn so OnClick receives this button's object.
				btn.onClick.AddListener (()=> {
					OnClick(btn.gameObject);
				}
				);
			}
		}
		void Update () {
			
		}
		//按钮单击，根据锁状态分发不同消息
		void OnClick (GameObject sender) {
			//为锁赋值
			GameObject item = this.gameObject.transform.Find ("LessonLockIcon").gameObject;
			// A visible lock icon means the lesson is locked: a sprite whose name contains "suo"
			// asks for activation, any other shows the wait tip. A hidden icon enters the lesson
			// with this button's name.
			if (item.activeSelf) {
				if (item.GetComponent<Image> ().sprite.name.Contains ("suo")) {
					print ("need active!!!!!!!!!!");
					levelhandleObj.SendMessage ("NeedActive");
				} else {
					levelhandleObj.SendMessage ("NeedWait");
				}
			} else {
				levelhandleObj.SendMessage ("LessonBtnEnter",this.gameObject.name);
			}
		}
	}

	#endregion
}
