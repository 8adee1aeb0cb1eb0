/*
 * Connects Unity UI to the current Android activity through UnityPlayer.currentActivity. It reads
 * and stores a device ID, launches player activities by calling named Java methods with URLs,
 * titles and parallel arrays, and shows strings passed to GetVideoViewState. Each method looks the
 * activity up again rather than caching it. Key releases forward a click to the selected UI
 * button.
 */
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;

public class videotest : MonoBehaviour
{
    public Text text;

    void Start()
    {
        // This runs once at startup, so the stored "DeviceId" is refreshed every time the scene
        // loads.
        GetAndroidId();
    }


    void Update()
    {
        // Releasing KeyCode value 10, A or L clicks the selected object; that object must carry a
        // Button, because GetComponent returns null otherwise.
        if (Input.GetKeyUp((KeyCode)10) || Input.GetKeyUp(KeyCode.A) || Input.GetKeyUp(KeyCode.L))
        {
            if (EventSystem.current.currentSelectedGameObject != null)
            {
                EventSystem.current.currentSelectedGameObject.GetComponent<Button>().onClick.Invoke();
            }
        }

    }
    public void GetAndroidId()
    {
        // This logs the value saved by the previous run before the new one overwrites it.
        print("1111111111111  :  " + PlayerPrefs.GetString("DeviceId"));
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
        // The Java method getAndroidId on the current activity must return a string; the result
        // replaces "DeviceId" in PlayerPrefs and is shown in the text.
        string result = jo.Call<string>("getAndroidId");
        PlayerPrefs.SetString("DeviceId", result);
        text.text = result;
        print("DeviceId:  " + PlayerPrefs.GetString("DeviceId"));
    }



    public void BtnToAndroidVideoViwe0(string Url)
    {

        // Example: Url "a.mp4" on a GameObject named "Player" gives "a.mp4*objname*Player".
        string urlString = Url + "*objname*" + gameObject.name;
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
        jo.Call("StartActivity0", urlString);
    }

    /// <summary>
    /// Same as the method above, but it calls StartActivity1.
    /// </summary>
    public void BtnToAndroidVideoViwe1(string Url)
    {

        string urlString = Url + "*objname*" + gameObject.name;
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
        jo.Call("StartActivity1", urlString);
    }

    /// <summary>
    /// Same as the method above, but it calls StartActivity2.
    /// </summary>
    public void BtnToAndroidVideoViwe2(string Url)
    {

        string urlString = Url + "*objname*" + gameObject.name;
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
        jo.Call("StartActivity2", urlString);
    }


    public void GetVideoViewState(string str)
    {
        // Replaces the text with the given string.
        text.text = str;
    }

    public void PlayNextVideoPreview(string str)
    {

    }

    public void StartActivity3()
    {
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
        // The three positions and three picture URLs are parallel arrays of equal length; Call
        // passes them to Java as int[] and String[].
        int[] stepPosArray = new int[3] { 88000, 288008, 567000 };
        string[] stepPicUrl = new string[3] { "http://media.example/ASGVIDEO/VideoPicture/asgvp_001_01.png",
                                            "http://media.example/ASGVIDEO/VideoPicture/asgvp_001_02.png",
                                            "http://media.example/ASGVIDEO/VideoPicture/asgvp_001_03.png"
                                            };

        jo.Call("StartNewPlayer", "http://course.example/ASGVIDEO/SG_dazuiyu.mp4", "大嘴鱼鱼鱼鱼", stepPosArray, stepPicUrl, "aaaa");
    }

    public void StartActivity4()
    {
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
        // Same call as StartActivity3, but with four positions and four picture URLs.
        int[] stepPosArray = new int[4] { 88000, 288008, 567000, 1022020 };
        string[] stepPicUrl = new string[4] { "http://media.example/ASGVIDEO/VideoPicture/asgvp_001_01.png",
                                            "http://media.example/ASGVIDEO/VideoPicture/asgvp_001_02.png",
                                            "http://media.example/ASGVIDEO/VideoPicture/asgvp_001_03.png",
                                            "http://media.example/ASGVIDEO/VideoPicture/asgvp_001_04.png"
                                            };

        jo.Call("StartNewPlayer", "http://course.example/ASGVIDEO/SG_dazuiyu.mp4", "大嘴鱼鱼鱼鱼", stepPosArray, stepPicUrl, "aaaa");
    }
    public void StartNoSaoMiao()
    {
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
        int[] stepPosArray = new int[4] { 88000, 288008, 567000, 1022020 };
        string[] stepPicUrl = new string[4] { "http://media.example/ASGVIDEO/VideoPicture/asgvp_001_01.png",
                                            "http://media.example/ASGVIDEO/VideoPicture/asgvp_001_02.png",
                                            "http://media.example/ASGVIDEO/VideoPicture/asgvp_001_03.png",
                                            "http://media.example/ASGVIDEO/VideoPicture/asgvp_001_04.png"
                                            };

        // Only the video URL and title are passed, so the Java side needs a two-argument
        // StartNewPlayer.
        jo.Call("StartNewPlayer", "http://course.example/ASGVIDEO/SG_dazuiyu.mp4", "大嘴鱼鱼鱼鱼");
    }
    public void StartNoUIPlayer()
    {
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
        int[] stepPosArray = new int[4] { 88000, 288008, 567000, 1022020 };
        string[] stepPicUrl = new string[4] { "http://media.example/ASGVIDEO/VideoPicture/asgvp_001_01.png",
                                            "http://media.example/ASGVIDEO/VideoPicture/asgvp_001_02.png",
                                            "http://media.example/ASGVIDEO/VideoPicture/asgvp_001_03.png",
                                            "http://media.example/ASGVIDEO/VideoPicture/asgvp_001_04.png"
                                            };

        // Only the video URL is passed, to the Java method StartNoUiPlayer.
        jo.Call("StartNoUiPlayer", "http://course.example/ASGVIDEO/SG_dazuiyu.mp4");
    }
    public void PlayVideo(string url, string videoName, int[] stepPosArray, string[] stepPicUrl, string ObjName)
    {
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
        // This calls the same Java method name as BtnToAndroidVideoViwe1, but with five arguments
        // instead of one string, so it needs a matching Java overload.
        jo.Call("StartActivity1", url, videoName, stepPosArray, stepPicUrl, ObjName);
    }
}
