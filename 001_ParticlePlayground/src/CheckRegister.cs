/*
 * Runs a device activation screen. A key comes from typed input or from a camera QR scan, is cut
 * down to an 8- or 9-character code, and is looked up in a Bmob cloud table. If the key's use
 * count is below its limit, the user is asked to confirm. The device details are then uploaded,
 * the key's count is raised, and an HTTP request records the activation. Bmob and scanner
 * callbacks only set shared flags (QRCodeFound, decoded, cdKeyAvaliable), which FixedUpdate polls
 * to drive the next step. Nested classes map the two cloud tables, run a TCP server that reads
 * length-prefixed frames from a remote camera client, and broadcast that server's address over
 * UDP.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using cn.bmob.api;
using cn.bmob.response;
using cn.bmob.io;
using cn.bmob.json;
using cn.bmob.http;
using cn.bmob.drawable;
using cn.bmob.exception;
using cn.bmob.config;
using cn.bmob.tools;
using cn.bmob.scope;

using LitJson;

using UnityEngine.SceneManagement;
using BarcodeScanner;
using BarcodeScanner.Scanner;

using UnityEngine.EventSystems;

/// <summary>
/// Scene component that owns the activation UI state, the optional barcode scanner and the Bmob
/// calls. Leaving the screen always ends in SceneManager.LoadScene(0).
/// </summary>
public class CheckRegister : MonoBehaviour
{
    /// <summary>
    /// Created only in Start when the camera preference is "true", and cleared by StopCamera.
    /// ClickStart, ClickStop, ClickBack and Update check it for null before use.
    /// </summary>
    private IScanner BarcodeScanner;
    public Text TextHeader;
    public RawImage Image;
    /// <summary>
    /// Set by the scan callback in ClickStart; FixedUpdate consumes it and clears it.
    /// </summary>
    private bool QRCodeFound;

    private string deviceModel;
    private string serverContent;

    public AudioSource cautionSound;

    
    private bool m_RegisteredFormat;
    /// <summary>
    /// While true, FixedUpdate ignores further scanned codes. Every failure path and the "No"
    /// button set it back to false so the next scan is handled.
    /// </summary>
    private bool decoded = false;
    /// <summary>
    /// Length of the first whitespace-separated token of the input. CheckLength accepts only 8, 9
    /// or 31.
    /// </summary>
    private int linkLength;
    private string currentLanguage;

    public GameObject LabelMesg;
    private string activationCode = "";
    /// <summary>
    /// The key used in every query and update and saved on success. A rejected input leaves the
    /// previous value in place.
    /// </summary>
    private string codeFinal = "";
    private bool needRegisterTrigger;

    public GameObject scan;
    public GameObject registering;
    public GameObject success;
    public GameObject fail;
    public GameObject codeWrong;
    public GameObject scanRight;

    public EventSystem es;
    public InputField inputFiled;
    public Text inputText;

    public GameObject submitBtn;


    public GameObject ScanQR_OutPut;

    public GameObject ScanQRCodePanel;
    public GameObject ManualInputPanel;
    public GameObject ManualInputBtn;
    public GameObject ScanQRBtn;

    /// <summary>
    /// Update uses this to decide which arrow key switches mode. EnableChineseLabel uses it to
    /// choose between a label's own image and its first child.
    /// </summary>
    private int activeMode;

    //0 手动输入
    //1 扫描二维码

    private bool actived;

    string cdKeyInput = "unknown";


    string cdkeyTableName = "CDKeyData";
    string deviceInforTableName = "DeviceInforTable";

    /// <summary>
    /// Row of the key table. Both counts are stored as strings and parsed with int.Parse in
    /// CheckCDKeyData, so a non-numeric value there throws inside the callback.
    /// </summary>
    public class CDKeyData : BmobTable
    {
        //激活码
        public string cdKey { get; set;}

        public string currentNum { get; set; } 

        //可用次数
        public string totalNum { get; set; }  

        /// <summary>
        /// Calls the base reader first, then reads the three columns under the same names that
        /// write uses.
        /// </summary>
        public override void readFields(BmobInput input)
        {
            base.readFields(input);

            this.cdKey = input.getString("cdKey");
            this.currentNum = input.getString("currentNum");
            this.totalNum = input.getString("totalNum");
        }

        
        /// <summary>
        /// Column names here must match readFields, or a round trip loses the value.
        /// </summary>
        public override void write(BmobOutput output, bool all)
        {
            base.write(output, all);

            output.Put("cdKey", this.cdKey);
            output.Put("currentNum", this.currentNum);
            output.Put("totalNum", this.totalNum);
        }
    }

    /// <summary>
    /// Row describing one activated device: the key used, the unique identifier saved in
    /// preferences, hardware details from SystemInfo, and a list of strings.
    /// </summary>
    public class DeviceInforData : BmobTable
    {
        //激活码
        public string cdKey { get; set; }

        public string uniqueIdentifierID { get; set; }
        public string deviceName { get; set; }

        public string deviceModel { get; set; }
        public string processType { get; set; }
        public BmobInt processCount { get; set; }
        public BmobInt systemMemorySize { get; set; }
        public string graphicsDeviceName { get; set; }
        public List<string> unlockList_les { get; set; }

        public override void readFields(BmobInput input)
        {
            base.readFields(input);
            this.cdKey = input.getString("cdKey");
            this.uniqueIdentifierID = input.getString("uniqueIdentifierID");
            this.deviceName = input.getString("deviceName");

            this.deviceModel = input.getString("deviceModel");
            this.processType = input.getString("processType");
            this.processCount = input.getInt("processCount");
            this.systemMemorySize = input.getInt("systemMemorySize");

            this.graphicsDeviceName = input.getString("graphicsDeviceName");

            this.unlockList_les = input.getList<string>("unlockList_les");
        }

      
        public override void write(BmobOutput output, bool all)
        {
            base.write(output, all);
            output.Put("cdKey", this.cdKey);
            output.Put("uniqueIdentifierID", this.uniqueIdentifierID);
            output.Put("deviceName", this.deviceName);

            output.Put("deviceModel", this.deviceModel);
            output.Put("processType", this.processType);
            output.Put("processCount", this.processCount);
            output.Put("systemMemorySize", this.systemMemorySize);

            output.Put("graphicsDeviceName", this.graphicsDeviceName);
            output.Put("unlockList_les", this.unlockList_les);
        }
    }

    /// <summary>
    /// Filled from the matched key row in CheckCDKeyData. FixedUpdate reads them to style the
    /// confirm page, and UpdateCDkeyData reads them to compute the new count.
    /// </summary>
    private int currentNum = 0;
    private int totalNum;

    string deviceUID;

    BmobUnity Bmob;
    string deviceObj_id;

    /// <summary>
    /// Set in the Bmob query callback and consumed once by FixedUpdate, which opens the confirm
    /// dialog.
    /// </summary>
    bool cdKeyAvaliable = false;

    WebCamTexture webCameraTexture=null;
    WebCamTexture webCameraTextureInShadow=null;

    Material PlaneMat;
    GameObject planeGameObject;

    /// <summary>
    /// Cloud row id of the matched key; UpdateCDkeyData uses it to target its update.
    /// </summary>
    string objectID;

    private bool isQuit;

    public GameObject cameraCheckImage;
    public GameObject LoadingPage;
    public GameObject panel_Confirm;
    public GameObject WantToActivePage;
    public GameObject ContinuePage;

    private bool m_LogInfo = true;

    //激活页面
    string submitActiveData = "http://api.activation-service.example/ClientUser/Activate";


    /// <summary>
    /// If the camera preference is not "true", the screen stays in manual mode with the input field
    /// focused and no scanner is ever built, so Update returns before any scanner work. Otherwise
    /// it asks for webcam permission on web players, builds and starts the scanner, and waits one
    /// second. It then starts scanning and calls ChangeActiveFunc, which flips the default mode 0
    /// to scan mode.
    /// </summary>
    IEnumerator Start()
    {

        BmobDebug.Register(print);
        Bmob = gameObject.GetComponent<BmobUnity>();

        planeGameObject = GameObject.Find("planeGameObject");
        
        PlaneMat = planeGameObject.GetComponent<MeshRenderer>().material;
        // The message label stays hidden; status is shown through the separate label objects that
        // EnableChineseLabel toggles.
        LabelMesg.SetActive(false);

        //默认先启用中文
        EnableChineseLabel(0);
        currentLanguage = "chinese";
        needRegisterTrigger = true;

        if (PlayerPrefs.GetString("IsLetvCameraFound") != "true")
        {
            activeMode = 0;
            ShowMessageOnLabel(1);
            es.SetSelectedGameObject(inputFiled.gameObject);
            yield break;
        }

        if (Application.platform == RuntimePlatform.OSXWebPlayer ||
                   Application.platform == RuntimePlatform.WindowsWebPlayer)
        {
            yield return Application.RequestUserAuthorization(UserAuthorization.WebCam);
        }

        ShowMessageOnLabel(1);

        // scanner definition
        BarcodeScanner = new Scanner();

        

        BarcodeScanner.Camera.Play();




        // Display the camera texture through a RawImage
        BarcodeScanner.OnReady += (sender, arg) =>
        {
            // Runs once the camera is ready. It copies the camera's rotation and scale so the
            // preview matches the sensor orientation.
            Image.transform.localEulerAngles = BarcodeScanner.Camera.GetEulerAngles();
            Image.transform.localScale = BarcodeScanner.Camera.GetScale();
            Image.texture = BarcodeScanner.Camera.Texture;

            //调整显示界面，解决黑边缩放问题
            RectTransform rect = Image.GetComponent<RectTransform>();
            // Keeps the preview's width and sets its height from the camera aspect. Example: width
            // 800 with a 1280x720 camera gives 800*720/1280 = 450. The float width is multiplied
            // first, so the result is not truncated to an integer.
            float height = rect.sizeDelta.x * BarcodeScanner.Camera.Height/ BarcodeScanner.Camera.Width;
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, height);
        };

        // Track status of the scanner
        BarcodeScanner.StatusChanged += (sender, arg) =>
        {
            TextHeader.text = "Status: " + BarcodeScanner.Status;
        };

        // Gives the scanner a second before the first Scan call.
        yield return new WaitForSeconds(1f);

        ClickStart();
        ChangeActiveFunc();
    }

    void StartCheck()
    {
        // Started by name, so it can also be stopped with StopCoroutine by name.
        StartCoroutine("CheckState");
    }

    public void StartScanQRCode()
    {
        ScanQR_OutPut.SetActive(true);
        // Shows the output label and starts StartDecode by name.
        StartCoroutine("StartDecode");
    }



    /// <summary>
    /// After one second it reads the device model and the saved "actived" integer, then clears the
    /// label text. The local actived hides the bool field of the same name, which is left
    /// untouched.
    /// </summary>
    IEnumerator CheckState()
    {
        yield return new WaitForSeconds(1.0f);
        deviceModel = SystemInfo.deviceModel;
        int actived = PlayerPrefs.GetInt("actived");
        Debug.Log("the active from unity is :" + actived);
        LabelMesg.GetComponent<Text>().text = string.Empty;
    }

     void GetUID(string content)
    {
        // Writes the same preference key that GetDeviceUID fills and AddDeviceInfor reads.
        PlayerPrefs.SetString("DeviceUID",content);
    }
    
    /// <summary>
    /// Toggles between manual input (0) and scanning (1). When switching to scanning with the
    /// camera preference "false" or no webcam present, activeMode is already 1 when it returns
    /// early. The panels are left unchanged, and the next call flips back to manual.
    /// </summary>
    public void ChangeActiveFunc()
    {
        if (activeMode == 0)
        {
            Debug.Log("Change Active Func to Scan");
            activeMode = 1;

            if (PlayerPrefs.GetString("IsLetvCameraFound") == "false" || WebCamTexture.devices.Length == 0)
            {
                if (!cameraCheckImage.activeSelf)
                {
                    cameraCheckImage.SetActive(true);
                }
                return;
            }

            ScanQRCodePanel.SetActive(true);
            ManualInputPanel.SetActive(false);

            // Child 0 of each mode button is shown on the button for the inactive mode and hidden
            // on the active one.
            ManualInputBtn.transform.localScale = Vector3.one;
            ManualInputBtn.transform.GetChild(0).gameObject.SetActive(true);

            ScanQRBtn.transform.localScale = Vector3.one;
            ScanQRBtn.transform.GetChild(0).gameObject.SetActive(false);

            scan.GetComponent<Image>().enabled = true;
            scan.transform.GetChild(0).GetComponent<Image>().enabled = false;

            
            // With nothing selected, the confirm keys handled in Update invoke no button until
            // something is selected again.
            es.SetSelectedGameObject(null);
            ClickStart();
            // Redraws the prompt after activeMode has changed, so case 1 picks the variant for the
            // new mode.
            EnableChineseLabel(1);
        }
        else
        {
            Debug.Log("Change Active Func to Manual Input");
            activeMode = 0;

            if (PlayerPrefs.GetString("IsLetvCameraFound") == "true" && cameraCheckImage.activeSelf)
            {
                cameraCheckImage.SetActive(false);
            }

            ManualInputPanel.SetActive(true);
            ScanQRCodePanel.SetActive(false);

            ScanQRBtn.transform.localScale = Vector3.one;
            ScanQRBtn.transform.GetChild(0).gameObject.SetActive(true);

            ManualInputBtn.transform.localScale = Vector3.one;
            ManualInputBtn.transform.GetChild(0).gameObject.SetActive(false);

            scan.GetComponent<Image>().enabled = false;
            scan.transform.GetChild(0).GetComponent<Image>().enabled = true;
            

            // Focuses the input field so typing goes straight into it.
            es.SetSelectedGameObject(inputFiled.gameObject);
            EnableChineseLabel(1);
            // Stops scanning while typing; this does nothing when there is no scanner.
            ClickStop();
        }

    }

    /// <summary>
    /// Reads the typed text, keeps the first whitespace-separated token and picks the key by its
    /// length. Tokens of 8 or 9 characters are used as they are. A 31-character token gives its
    /// last 8 characters. Any other length leaves codeFinal unchanged, and CheckLength then reports
    /// an error.
    /// </summary>
    public void SubmitManualInputKey()
    {
        string tmpCode = inputText.text;
        linkLength = tmpCode.Length;

        // An empty separator array splits on whitespace. Text with leading whitespace yields an
        // empty first token of length 0, which is rejected.
        string[] txt = tmpCode.Split(new char[0]);//按照空格分割字符串
        tmpCode = txt[0];
        linkLength = tmpCode.Length;

        Debug.Log("length is:" + linkLength);

        if (linkLength == 8)
        {
            codeFinal = tmpCode;
        }
        else if (linkLength == 31)
        {
            // Starts at index 23 of 31 characters, so the substring is exactly the last 8
            // characters. For example, "…AB12CD34" gives "AB12CD34".
            codeFinal = tmpCode.Substring(23, 8);
        }
        else if (linkLength == 9)
        {
            codeFinal = tmpCode;
        }
       
       cdKeyInput = codeFinal;
       Debug.Log( codeFinal);
        CheckLength();
    }

    public void BackToMain()
    {
        StartCoroutine("LoadBackToMain");
    }

    /// <summary>
    /// Confirms activation and starts the chain AddDeviceInfor, then UpdateCDkeyData, then
    /// UpdateActiveState.
    /// </summary>
    public void WantActive_YesFunc()
    {
        panel_Confirm.SetActive(false);
        WantToActivePage.SetActive(false);

        AddDeviceInfor();
    }

    /// <summary>
    /// Declines activation, re-arms decoded and restarts scanning after the 5-second delay.
    /// </summary>
    public void WantActive_NoFunc()
    {
        panel_Confirm.SetActive(false);
        WantToActivePage.SetActive(false);
        decoded = false ;
        StartCoroutine("StartQRFuncDelay");
    }

    /// <summary>
    /// Leaves the screen after the success page.
    /// </summary>
    public void ContinueBtnFunc()
    {
        panel_Confirm.SetActive(false);
        StartCoroutine("LoadBackToMain");
    }

    /// <summary>
    /// Hides the label, shows the loading page and writes two preferences. After 0.1 s it calls
    /// ClickBack, which stops the camera if there is one and loads scene 0.
    /// </summary>
    IEnumerator LoadBackToMain()
    {  
        LabelMesg.SetActive(false);
        LoadingPage.SetActive(true);
        PlayerPrefs.SetInt("backFromActive", 1);
        PlayerPrefs.SetInt("IsGameOuted", 4);
        yield return new WaitForSeconds(0.1f);

        ClickBack();
    }

    /// <summary>
    /// Posts the activation record as JSON. ActivateInfo joins three parts with "_": the saved
    /// activateStr (when activeDeviceNum is 1) or the current DateTime.ToBinary value, then the
    /// key, then the saved DeviceId. Day is 92 when activeTimeLeft is 0 or missing (GetInt defaults
    /// to 0); otherwise it is the saved value plus one, so a saved 10 sends 11.
    /// </summary>
    IEnumerator UpdateActiveState()
    {
        //请求以 JSON 格式进行，并添加一项{'Content-Type'：'application/json'}标题。

        int userId = PlayerPrefs.GetInt("UserID");
        WWWForm form = new WWWForm();

        // Only the header dictionary is taken from this form. The body is the raw UTF-8 JSON bytes
        // built below, not the form.
        Dictionary<string, string> head = form.headers;
        head["Content-Type"] = "application/json";

        Debug.Log(head.ContainsValue("application/json"));

        string activateStr = "";

        if(PlayerPrefs.GetInt("activeDeviceNum") == 1)
        {
            activateStr = PlayerPrefs.GetString("activateStr") + "_" + codeFinal + "_" + PlayerPrefs.GetString("DeviceId");
        }
        else
        {
            activateStr = System.DateTime.Now.ToBinary() + "_" + codeFinal + "_" + PlayerPrefs.GetString("DeviceId");
        }

        int updateActiveTimeLeft = 0;

        if(PlayerPrefs.GetInt("activeTimeLeft") == 0)
        {
            updateActiveTimeLeft = 92;
        }
        else
        {
            updateActiveTimeLeft = PlayerPrefs.GetInt("activeTimeLeft") + 1;
        }

        string mystring = "{\"Uid\":"+ userId + ",\"Day\":"+ updateActiveTimeLeft + ",\"ActivateInfo\":\"" + activateStr + "\"}";

        byte[] rawData = System.Text.Encoding.UTF8.GetBytes(mystring);

        Debug.Log(mystring);

        WWW www = new WWW(submitActiveData, rawData, head);

        yield return www;

        // A request error is only logged. No dialog appears, and decoded stays true.
        if (www.error != null)
        {
            Debug.Log(www.error);
        }
        else
        {
            // The cast below expects a boolean "success" field in the reply; a missing or
            // non-boolean field throws here.
            JsonData loginStatus = JsonMapper.ToObject(www.text);

            Debug.Log(www.text);
           
            if ((bool)loginStatus["success"] == true)
            {
                Debug.Log("更新剩余激活时间成功！");

                // 92 is stored only on the first activation. A non-zero saved value is left as it
                // was, even though Day was sent as that value plus one.
                if(PlayerPrefs.GetInt("activeTimeLeft") == 0)
                {
                    PlayerPrefs.SetInt("activeTimeLeft", 92);
                }

                PlayerPrefs.SetString("activeDate", System.DateTime.Now.ToBinary().ToString());

                panel_Confirm.SetActive(true);
                ContinuePage.SetActive(true);
                // Selects the Continue page's first child so the confirm keys in Update press it.
                es.SetSelectedGameObject(ContinuePage.transform.GetChild(0).gameObject);
            }
        }
    }

    private void Update()
    {

        // Left arrow goes from scan to manual, and right arrow from manual to scan. Neither works
        // while a dialog is open.
        if (Input.GetKeyDown(KeyCode.LeftArrow) && !panel_Confirm.activeSelf && activeMode == 1)
        {
            ChangeActiveFunc();
        }

        if (Input.GetKeyDown(KeyCode.RightArrow) && !panel_Confirm.activeSelf && activeMode == 0)
        {
            ChangeActiveFunc();
        }

        // Escape first closes an open dialog; only when none is open does it leave the screen.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (panel_Confirm.activeSelf)
            {
                panel_Confirm.SetActive(false);
                return;
            }
            BackToMain();
        }

        // Key code 10, A or L acts as a confirm key by invoking the onClick of the selected
        // Button.
        if (Input.GetKeyUp((KeyCode)10)
            || Input.GetKeyUp(KeyCode.A)
            || Input.GetKeyUp(KeyCode.L))
        {
            GameObject selected = es.currentSelectedGameObject;
            if (selected != null && selected.GetComponent<Button>() != null)
            {
                selected.GetComponent<Button>().onClick.Invoke();
            }
        }

        // The scanner is polled only when the camera preference is "true" and a scanner exists.
        if (PlayerPrefs.GetString("IsLetvCameraFound") != "true")
        {
            return;
        }

        // Check if the BarcodeScanner is on scanning state
        // if the QR Code is found, will stop automatically
        if (BarcodeScanner == null)
        {
            return;
        }

        BarcodeScanner.Update();
    }

    // Click on button to start
    public void ClickStart()
    {
        // Start Scanning
        if (BarcodeScanner == null)
        {
            Debug.Log("No valid camera - Click Start");
            return;
        }

        // Each call registers a new scan. The callback stops the scanner, so one code is taken per
        // scan. It stores the raw value, sets QRCodeFound for FixedUpdate and vibrates.
        BarcodeScanner.Scan((barCodeType, barCodeValue) => {
            BarcodeScanner.Stop();
            TextHeader.text = "Found: " + barCodeType + " / " + barCodeValue;
            codeFinal = barCodeValue;
            QRCodeFound = true;
            Handheld.Vibrate();
        });
    }

    // Click on button to stop
    public void ClickStop()
    {
        // Stop Scanning
        if (BarcodeScanner == null)
        {
            Debug.Log("No valid camera - Click Stop");
            return;
        }

        BarcodeScanner.Stop();
    }

    public void ClickBack()
    {
        // Try to stop the camera before loading another scene
        if (BarcodeScanner == null)
        {
            // Without a scanner the scene is loaded at once.
            SceneManager.LoadScene(0);//延时操作这里必须先跳场景
            return;
        }
        // StopCamera destroys the scanner before this callback loads scene 0.
        StartCoroutine(StopCamera(() =>
        {
            SceneManager.LoadScene(0);//延时操作这里必须先跳场景
        }));
    }
  
    /// <summary>
    /// Used after a rejection or a "No" answer to resume scanning after 5 seconds.
    /// </summary>
    IEnumerator StartQRFuncDelay()
    {
        yield return new WaitForSeconds(5f);
        ClickStart();
    }

    // Stop the camera
    public IEnumerator StopCamera(Action callback)
    {
        // Stop Scanning

        Image = null;
        // After this, BarcodeScanner is null, so Update and ClickStart skip scanner work from then
        // on.
        BarcodeScanner.Destroy();
        BarcodeScanner = null;
        // Wait a bit
        yield return new WaitForSeconds(0.1f);

        // The callback is invoked without a null check, so callers must pass one.
        callback.Invoke();
    }

    /// <summary>
    /// Runs two polled steps. First, a key found available opens the confirm dialog and selects its
    /// child 1. When currentNum is above 0 and totalNum is exactly 2, it shows child 0's image
    /// instead of the page's own. Second, a newly scanned code is trimmed by the same length rules
    /// as manual input and passed to CheckLength.
    /// </summary>
    private void FixedUpdate()
    {
        if (cdKeyAvaliable)
        {
            cdKeyAvaliable = false;

            if(currentNum > 0 && totalNum == 2)
            {
                WantToActivePage.GetComponent<Image>().enabled = false;
                WantToActivePage.transform.GetChild(0).GetComponent<Image>().enabled = true;
            }

            panel_Confirm.SetActive(true);
            WantToActivePage.SetActive(true);
            es.SetSelectedGameObject(WantToActivePage.transform.GetChild(1).gameObject);
        }

        // decoded stays true from here until a failure path or WantActive_NoFunc resets it, so
        // repeated frames do not re-submit the same code.
        if (QRCodeFound && !decoded)
        {
            string tmpCode = codeFinal;   
            linkLength = tmpCode.Length;

            string[] txt = tmpCode.Split(new char[0]);//按照空格分割字符串
            tmpCode = txt[0];
            linkLength = tmpCode.Length;

            Debug.Log("length is:" + linkLength);

            if(linkLength == 8)
            {
                codeFinal = tmpCode;
            }
            else if(linkLength == 31)
            {
                codeFinal = tmpCode.Substring(23, 8);
            }
            else if(linkLength == 9)
            {
                codeFinal = tmpCode;
            }

           

            Debug.Log("The QRCode Found from WebCam is : " + codeFinal);
            QRCodeFound = false;
            
                // Set before CheckLength, which sets it back to false when the length is rejected.
                decoded = true;
            

            
            CheckLength();
        }
    }

    /// <summary>
    /// Plays webCameraTexture and then waits two seconds; nothing runs after the wait.
    /// </summary>
    IEnumerator StartDecode()
    {
        webCameraTexture.Play();


        yield return new WaitForSeconds(2f);

   
    }

    /// <summary>
    /// linkLength is the token length, not the length of codeFinal; a 31-character token has
    /// already been cut to 8. Accepted lengths go to the cloud lookup. Others show message 5,
    /// re-arm decoded and rescan after 5 seconds.
    /// </summary>
    void CheckLength()
    {
        if (linkLength == 31 || linkLength == 8 || linkLength == 9)
        {
            deviceModel = SystemInfo.deviceModel;


            CheckCDKeyData();
        }
        else
        {
            decoded = false;
            ShowMessageOnLabel(5);
            StartCoroutine("StartQRFuncDelay");
        }

    }

    /// <summary>
    /// With currentLanguage "english" it writes text into LabelMesg. Otherwise it plays
    /// cautionSound and shows the prebuilt label with the same number through EnableChineseLabel.
    /// Start sets the language to "chinese". Numbers outside 1–6 do nothing in either branch.
    /// </summary>
    void ShowMessageOnLabel(int mesgNo)
    {
        if (LabelMesg != null)
        {
     
            if (currentLanguage == "english")
            {
                switch (mesgNo)
                {
                    case 1:
                        LabelMesg.GetComponent<Text>().text = "Please Scan QRCode";
                        break;
                    case 2:
                        LabelMesg.GetComponent<Text>().text = "Activating";
                        break;
                    case 3:
                        LabelMesg.GetComponent<Text>().text = "Activate Success";
                        break;
                    case 4:
                        LabelMesg.GetComponent<Text>().text = "Activate Failed";
                        break;
                   
                    case 5:
                        LabelMesg.GetComponent<Text>().text = "Please Scan Correct QRCode";
                        break;
                    case 6:
                        LabelMesg.GetComponent<Text>().text = "QRCode Not Available";
                        break;
                }
            }
            else
            {
                switch (mesgNo)
                {
                    case 1:
                        cautionSound.Play();
                        EnableChineseLabel(1);
                        break;
                    case 2:
                        cautionSound.Play();
                        EnableChineseLabel(2);
                        break;
                    case 3:
                        cautionSound.Play();
                        EnableChineseLabel(3);
                        break;
                    case 4:
                        cautionSound.Play();
                        EnableChineseLabel(4);
                        break;
                    case 5:
                        cautionSound.Play();
                        EnableChineseLabel(5);
                        break;
                    case 6:
                        cautionSound.Play();
                        EnableChineseLabel(6);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Hides all six label objects, then shows at most one. For cases 1, 5 and 6, activeMode
    /// chooses between the object's own image (scan mode) and its first child (manual mode). Any
    /// other number leaves everything hidden.
    /// </summary>
    void EnableChineseLabel(int num)
    {
        Debug.Log("Enable chinese lable: " + num);

        scan.SetActive(false);
        scanRight.SetActive(false);
        registering.SetActive(false);
        codeWrong.SetActive(false);
        success.SetActive(false);
        fail.SetActive(false);
        
        switch (num)
        {

            case 1:
                scan.SetActive(true);
                if (activeMode == 0)
                {
                    scan.GetComponent<Image>().enabled = false;
                    scan.transform.GetChild(0).gameObject.SetActive(true);
                }
                else
                {
                    scan.GetComponent<Image>().enabled = true;
                    scan.transform.GetChild(0).gameObject.SetActive(false);
                }

                break;

            case 2:
                registering.SetActive(true);
                break;
         
            case 3:
                success.SetActive(true);
                break;
            case 4:
                fail.SetActive(true);
                break;
            case 5:
                scanRight.SetActive(true);
                if (activeMode == 0)
                {
                    scanRight.GetComponent<Image>().enabled = false;
                    scanRight.transform.GetChild(0).gameObject.SetActive(true);
                }
                else
                {
                    scanRight.GetComponent<Image>().enabled = true;
                    scanRight.transform.GetChild(0).gameObject.SetActive(false);
                }

                break;
            case 6:
                codeWrong.SetActive(true);
                if (activeMode == 0)
                {
                    codeWrong.GetComponent<Image>().enabled = false;
                    codeWrong.transform.GetChild(0).gameObject.SetActive(true);
                }
                else
                {
                    codeWrong.GetComponent<Image>().enabled = true;
                    codeWrong.transform.GetChild(0).gameObject.SetActive(false);
                }

                break;
        }
    }

    /// <summary>
    /// Queries the key table for rows whose cdKey equals codeFinal. On an error it only prints,
    /// leaving decoded true and no rescan scheduled.
    /// </summary>
    void CheckCDKeyData()
    {
        BmobQuery bmobQuery = new BmobQuery();
        bmobQuery.WhereEqualTo("cdKey", codeFinal);
        bmobQuery.Count();

        Bmob.Find<CDKeyData>(cdkeyTableName, bmobQuery, (resp, exception) =>
        {
            if (exception != null)
            {
                print("查询失败，失败原因是： " + exception.Message);
                return;
            }

            List<CDKeyData> cdKeyList = resp.results;

            // Only the first match is used. Example: currentNum 1 and totalNum 2 is available; 2
            // and 2 is full and shows message 6. An empty result shows message 5. Both rejections
            // re-arm decoded and rescan after 5 seconds.
            if (cdKeyList.Count != 0)
            {
                CDKeyData dataTmp = cdKeyList[0];
                objectID = dataTmp.objectId;
                currentNum = int.Parse(dataTmp.currentNum);
                totalNum = int.Parse(dataTmp.totalNum);
                //查询cdKey成功，
                //判断激活限制
                Debug.Log(currentNum + "  " + totalNum);
                if (currentNum < totalNum)
                {
                    cdKeyAvaliable = true;
                }
                else
                {
                    ScanQR_OutPut.GetComponent<Text>().text = "激活码激活次数已满";
                    ShowMessageOnLabel(6);
                    decoded = false;
                    StartCoroutine("StartQRFuncDelay");
                }

            }
            else
            {
                print("激活码错误或者不存在");
                ShowMessageOnLabel(5);
                decoded = false;
                StartCoroutine("StartQRFuncDelay");

                ScanQR_OutPut.GetComponent<Text>().text = "激活码错误或者不存在";
            }

        });
    }


    /// <summary>
    /// Sends a partial key object to the row named by objectID. Normally currentNum becomes the old
    /// value plus one, so 1 of 2 becomes 2 of 2. When totalNum is 5, currentNum is set to 1 and
    /// totalNum to 2 instead, so 0 of 5 becomes 1 of 2. On success it shows message 3, writes the
    /// activation preferences, starts UpdateActiveState and saves the key. On error it only re-arms
    /// decoded.
    /// </summary>
    void UpdateCDkeyData()
    {
        CDKeyData cdKeyData = new CDKeyData();
        cdKeyData.currentNum = "" + (currentNum+1);

        //当用户第一次领取的时候就直接增加使用次数
        if (totalNum == 5)
        {
            cdKeyData.currentNum = "" + 1;
            cdKeyData.totalNum = "2";
        }

        //修改指定cdkey的currentNum 
        Bmob.Update(cdkeyTableName, objectID, cdKeyData, (resp, exception) =>
        {
            if (exception != null)
            {
                print("cdkey infor 更新失败，原因： " + exception.Message);
                decoded = false;
                return;
            }

            print("更新CDKey成功， @" + resp.updatedAt);

            ShowMessageOnLabel(3);
            needRegisterTrigger = false;

            print("BuyBigLiftOnTV Value is -------------------> " + 0);
            PlayerPrefs.SetInt("curDeviceIsActived", 1);
            PlayerPrefs.SetInt("BuyBigLiftOnTV", 0);
            PlayerPrefs.SetInt("QRCodeActive", 1);
            StartCoroutine("UpdateActiveState");
            PlayerPrefs.SetString("KeyCode", codeFinal);
        });
    }



    /// <summary>
    /// Makes sure a device UID is in preferences, then creates one device row with the key,
    /// SystemInfo details and the strings "1" to "10". The key count is updated only after this row
    /// has been stored. A failed create re-arms decoded and stops the chain.
    /// </summary>
    void AddDeviceInfor()
    {
        // GetDeviceUID fills both the field and the preference. If the field is already set, the
        // stored preference is used as it stands.
        if(deviceUID == null)
        {
            GetDeviceUID();
        }

        var unlockListTmp = new List<string>() { "1", "2", "3", "4","5", "6", "7", "8", "9", "10" };

        DeviceInforData deviceInforTmp = new DeviceInforData();
        deviceInforTmp.cdKey = codeFinal;
        deviceInforTmp.uniqueIdentifierID = PlayerPrefs.GetString("DeviceUID");
        deviceInforTmp.deviceName = SystemInfo.deviceName;
        deviceInforTmp.deviceModel = SystemInfo.deviceModel;
        deviceInforTmp.processType = SystemInfo.processorType;
        deviceInforTmp.processCount = SystemInfo.processorCount;
        deviceInforTmp.systemMemorySize = SystemInfo.systemMemorySize;
        deviceInforTmp.graphicsDeviceName = SystemInfo.graphicsDeviceName;
        deviceInforTmp.unlockList_les = unlockListTmp;

        //添加到默认列表
        Bmob.Create(deviceInforTableName, deviceInforTmp, (resp, exception) =>
        {
            if (exception != null)
            {
                print("添加数据失败,失败原因为:" + exception.Message);
                decoded = false;
                return;
            }

            print("添加deviceInfo成功@" + resp.createdAt);

            UpdateCDkeyData();
        });
    }
     
    /// <summary>
    /// Looks up device rows by the stored UID. If one exists, its id is kept in deviceObj_id. If
    /// none exists, AddDeviceInfor is called, which also updates the key count on success.
    /// </summary>
    void CheckDeviceInforData()
    {
        if (deviceUID == null)
        {
            GetDeviceUID();
        }

        int countOfUID = 0;
        BmobQuery bmobQuery = new BmobQuery();
        bmobQuery.WhereEqualTo("uniqueIdentifierID", PlayerPrefs.GetString("DeviceUID"));

        Bmob.Find<DeviceInforData>(deviceInforTableName, bmobQuery, (resp, exception) =>
        {
            if (exception != null)
            {
                print("查询失败, 失败原因为： " + exception.Message);
                decoded = false;
                return;
            }

            List<DeviceInforData> deviceInforList = resp.results;
            countOfUID = deviceInforList.Count;

            print("当前的" + deviceUID + "激活数是" + countOfUID + "  " + PlayerPrefs.GetString("DeviceUID"));
            if (countOfUID != 0)
            {
                DeviceInforData dataTmp = deviceInforList[0];
                deviceObj_id = dataTmp.objectId;

                Debug.Log(deviceObj_id);
            }
            else
            {
                //不存在，上传用户信息；
                print("设备信息未录入");

                AddDeviceInfor();
            }
        });

    }

    /// <summary>
    /// Uses SystemInfo.deviceUniqueIdentifier and saves it under the preference key that
    /// AddDeviceInfor sends.
    /// </summary>
    void GetDeviceUID()
    {
        deviceUID = SystemInfo.deviceUniqueIdentifier;

        PlayerPrefs.SetString("DeviceUID", deviceUID);
    }

    /// <summary>
    /// TCP server for a remote camera client, holding at most one client under dictionary key 0.
    /// Every frame is a 4-byte length, a 4-byte type and the payload. Type 0 carries image bytes
    /// loaded into texture, and type 1 carries text commands. The child "broadcast" object is
    /// active whenever the server is waiting for a client.
    /// </summary>
    public class ServerForCamera : MonoBehaviour
    {
        Socket serverSocket;
        Socket serverRevSocket;
        byte[] result;
        int nclientId;
        bool needSend;

        public GameObject serverBroadcast;

        public GameObject targetPlane;

        public GameObject GameManager;

        public float ctime;
        public float sendingInterval;
        public RawImage rimg;
        public bool needShowShutterBtn;
        public bool realTimeSending;
        public InputField inputSendingInterval;

        Texture2D newTexture;

        public Texture2D texture;

        bool _init;
        public bool clientConnected;
        bool firstClientConnected;
        bool clientLost;
        bool getTexture;
        int checkingTime;

        Dictionary<int, Socket> clients = new Dictionary<int, Socket>();
        public int maxSize = 1024;
        public int myProt = 8885;
        public string host = "0.0.0.0";

        /// <summary>
        /// Received bytes accumulate here until tryGetMsg finds a complete frame.
        /// </summary>
        public List<byte> que = new List<byte>();

        /// <summary>
        /// Counts Update calls that drain no message while textures are expected, and resets to
        /// -200 on each image. Starting from -200, 301 such calls bring it to 101, which passes
        /// 100, so the client is treated as lost and the socket closed.
        /// </summary>
        int time1 = -200;

        /// <summary>
        /// Builds the broadcaster as a child object so that enabling and disabling it starts and
        /// stops the UDP announcements.
        /// </summary>
        private void Awake()
        {
            //自构建纹理
            serverBroadcast = new GameObject("broadcast");
            serverBroadcast.transform.parent = this.gameObject.transform;
            serverBroadcast.AddComponent<SvrBroadcast>();

            targetPlane = GameObject.Find("targetPlane");
        }

        void Start()
        {
            initServer();
        }
        //初始化
        public void initServer()
        {
            // The 1x1 texture is a placeholder that LoadImage resizes. The listen backlog is 10,
            // and accepting is asynchronous, so Accept runs on a callback thread.
            serverBroadcast.SetActive(true);

            texture = new Texture2D(1, 1);
            result = new byte[maxSize];
            IPAddress ip = IPAddress.Parse(host);
            serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            serverSocket.Bind(new IPEndPoint(ip, myProt));
            serverSocket.Listen(10);
            serverSocket.BeginAccept(new AsyncCallback(Accept), serverSocket);
            Debug.Log(string.Format("启动监听{0}成功", serverSocket.LocalEndPoint.ToString()));
        }

        /// <summary>
        /// firstClientConnected is set by Accept off the main thread and handled here:
        /// "ServerAccept" is sent and the connection marked. While connected, every frame pulls
        /// available bytes and drains all complete messages.
        /// </summary>
        void Update()
        {
            //重新接入时执行
            if (firstClientConnected)
            {
                firstClientConnected = false;

                sendAllClient(Encoding.Default.GetBytes("ServerAccept"), 1);
                clientConnected = true;
            }

            if (clientConnected)
            {
                checkingTime++;
                tryRecv();
                while (true)
                {
                    var msg = tryGetMsg();
                    if (msg == null)
                    {
                        // The lost-client counter only runs while textures are requested and the
                        // client is not already marked lost.
                        if (getTexture && clientLost == false)
                        {
                            time1++;
                            print("time1:   " + time1);
                            if (time1 > 100)
                            {
                                print("disconnect!!!!   " + time1);
                                clientLost = true;
                                time1 = -200;
                                CloseSocket();
                            }
                        }
                        break;
                    }

                    switch (msg.types)
                    {
                        //texture bytes
                        case 0:
                            time1 = -200;
                            // LoadImage decodes PNG or JPEG data and resizes texture to match.
                            texture.LoadImage(msg.data);
                            break;
                        //message types
                        case 1:
                            string str = Encoding.Default.GetString(msg.data);
                            print(Encoding.Default.GetString(msg.data));

                            switch (str)
                            {

                                // Handled only while the broadcaster is active, so only once per
                                // connection. It stops broadcasting, replies "ServerReady",
                                // requests textures and sends the shutter setting.
                                case "ClientReady":
                                    if (serverBroadcast.activeSelf)
                                    {

                                        serverBroadcast.SendMessage("StopBroadcast");
                                        serverBroadcast.SetActive(false);

                                        sendAllClient(Encoding.Default.GetBytes("ServerReady"), 1);
                                        clientLost = false;
                                        GetTextureFromClient();
                                        ShowShutterBtn(needShowShutterBtn);
                                    }
                                    break;

                                case "take photo":
                                    break;

                                case "GetTempletImg":
                                    print("SendTargetImg!!!!");
                                    SendTargetImg();
                                    break;

                                // Drops the client, re-enables the broadcaster and starts
                                // accepting again. Key 0 must be removed before ServerReAccept,
                                // because Accept adds under that key again.
                                case "clientClosed":
                                    print("clientClosed!!!!");
                                    serverRevSocket.Close();
                                    clients.Remove(0);
                                    clientConnected = false;
                                    serverBroadcast.SetActive(true);
                                    ServerReAccept();
                                    break;

                                // CloseSocket also starts a new accept. The lost flag then stops
                                // the timeout counter.
                                case "ClientPause":
                                    print("ClientPause!!!! ");
                                    CloseSocket();
                                    clientLost = true;
                                    time1 = -200;
                                    break;
                                default:
                                    break;
                            }
                            break;

                        //other types
                        default:
                            print("error!!!!!");
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// The target plane's main texture must be a Texture2D; otherwise the cast gives null.
        /// EncodeToPNG also needs a readable texture.
        /// </summary>
        public void SendTargetImg()
        {
            Texture2D tex = targetPlane.GetComponent<MeshRenderer>().material.mainTexture as Texture2D;
            print(tex.format );
            sendAllClient(tex.EncodeToPNG(), 0);//发送图片时传入bytes类型
        }

        public void GetTextureFromClient()
        {
            getTexture = true;
            sendAllClient(Encoding.Default.GetBytes("get texture"), 1);
        }

        public void ShowShutterBtn(bool needShowShutterBtn)
        {
            if (needShowShutterBtn)
                //添加socket消息 令客户端显示扫描主界面
                sendAllClient(Encoding.Default.GetBytes("show shutter button"), 1);
            else
                //添加socket消息 令客户端不显示扫描主界面
                sendAllClient(Encoding.Default.GetBytes("hide shutter button"), 1);
        }

        public void StopGetTextureFromClient()
        {
            getTexture = false;
            sendAllClient(Encoding.Default.GetBytes("stop get texture"), 1);
        }

        public void ScanOver()
        {
            getTexture = false;
            sendAllClient(Encoding.Default.GetBytes("scan over"), 1);
        }


        void OnGUI()
        {
        }

        #region 处理socket数据

        /// <summary>
        /// Runs on a callback thread. Dictionary.Add throws if key 0 is still present, so every
        /// path that re-accepts removes key 0 first.
        /// </summary>
        void Accept(IAsyncResult iar)
        {
            Socket serverSocket = (Socket)iar.AsyncState;
            Socket client = serverSocket.EndAccept(iar);

            if (client != null)
            {
                lock (clients)
                {
                    clients.Add(0, client);
                }

                Debug.Log("a new client is come.");
                firstClientConnected = true;

                // tryRecv and CloseSocket work on this socket, not on the dictionary.
                serverRevSocket = clients[0];

            }
        }

        public void ServerReAccept()
        {
            serverSocket.BeginAccept(new AsyncCallback(Accept), serverSocket);
        }



        public void CheckClienStillOn(string str)
        {
            sendAllClient(Encoding.Default.GetBytes(str), 1);
        }

        /// <summary>
        /// Reads while bytes are available, in chunks of up to maxSize, and appends them to que.
        /// Any receive error closes the connection and ends the loop.
        /// </summary>
        void tryRecv()
        {
            //socket recv
            while (serverRevSocket.Available > 0)
            {
                try
                {
                    int len = 0;
                    len = serverRevSocket.Receive(result);
                    for (var i = 0; i < len; i++)
                    {
                        que.Add(result[i]);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    CloseSocket();
                    break;
                }
            }
        }
        //try getmessage

        public Msg tryGetMsg()
        {
            // Needs more than 8 bytes, so even a zero-length frame waits for one extra byte. The
            // header uses BitConverter in machine byte order. Negative lengths or lengths above 16
            // MiB close the socket. Example: length 5, type 1 and 13 queued bytes yield a 5-byte
            // message and remove all 13; with 12 bytes it returns null and waits.
            if (que.Count > 8)
            {
                byte[] headLen = que.GetRange(0, 4).ToArray();
                int Len = System.BitConverter.ToInt32(headLen, 0);

                byte[] headType = que.GetRange(4, 4).ToArray();
                int types = System.BitConverter.ToInt32(headType, 0);

                if (Len < 0 || Len > 16 * 1024 * 1024)
                {
                    CloseSocket();
                    return null;
                }

                if (que.Count - 8 >= Len)
                {
                    Msg msg = new Msg();
                    msg.len = Len;
                    msg.types = types;
                    msg.data = que.GetRange(8, Len).ToArray();
                    que.RemoveRange(0, 8 + Len);
                    return msg;
                }
                return null;
            }
            else
            {
                return null;
            }
        }
        #endregion

        #region socket的基础操作
        /// <summary>
        /// Encodes the text as ASCII. Iterating a copy lets clients change during the loop.
        /// </summary>
        public void sendAllClient(string msg, int bytesType)
        {
            foreach (KeyValuePair<int, Socket> item in new List<KeyValuePair<int, Socket>>(clients))
            {
                sendMsg(item.Key, Encoding.ASCII.GetBytes(msg), bytesType);
            }
        }

        public void sendAllClient(byte[] msg, int bytesType)
        {
            foreach (KeyValuePair<int, Socket> item in new List<KeyValuePair<int, Socket>>(clients))
            {
                sendMsg(item.Key, msg, bytesType);
            }
        }

        /// <summary>
        /// Writes the same length, type, payload framing that tryGetMsg parses, in three Send
        /// calls. On a send error the socket is closed only if it reports not connected.
        /// </summary>
        void sendMsg(int cid, byte[] bs, int bytesType)
        {
            Socket client = clients[cid];
            print("myClientSocket.Connected:  " + client.Connected + " ,  Available: " + client.Available);
            try
            {
                client.Send(System.BitConverter.GetBytes(bs.Length));
                client.Send(System.BitConverter.GetBytes(bytesType));
                client.Send(bs);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                if (client.Connected == false)
                {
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
        #endregion
        #region 其他方法
        /// <summary>
        /// Returns early if no client was ever accepted. Otherwise it shuts down and closes the
        /// client, removes key 0, shows the broadcaster, accepts again and discards partial frame
        /// bytes.
        /// </summary>
        public void CloseSocket()
        {
            print("CloseSocket!!!");
            if (serverRevSocket == null)
                return;
            try
            {
                {
                    serverRevSocket.Shutdown(SocketShutdown.Both); //关闭套接字
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            serverRevSocket.Close();
            clients.Remove(0);
            clientConnected = false;
            serverBroadcast.SetActive(true);
            ServerReAccept();
            if (que.Count != 0)
            {
                que.Clear();
            }
        }

        /// <summary>
        /// Pausing closes the client. On resume, a connection that arrived but was not yet handled
        /// by Update is discarded and accepting restarts.
        /// </summary>
        void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus)
            {
                CloseSocket();
            }
            else
            {
                if (firstClientConnected)
                {
                    firstClientConnected = false;
                    serverRevSocket.Close();
                    clients.Remove(0);
                    clientConnected = false;
                    serverBroadcast.SetActive(true);
                    ServerReAccept();

                }
            }

        }
        /// <summary>
        /// The listening socket is closed here only when a client socket has existed.
        /// </summary>
        void OnDestroy()
        {
            print("OnDestroy!!!!!!!!!!");
            if (serverRevSocket != null)
            {
                serverSocket.Close();
                try
                {
                    serverRevSocket.Shutdown(SocketShutdown.Both);
                }
                catch { }
                serverRevSocket.Close();
            }
        }

        #endregion
    }

    /// <summary>
    /// One decoded frame: payload length, type (0 image, 1 text) and payload bytes.
    /// </summary>
    public class Msg
    {
        public int len;
        public int types;
        public byte[] data;
        public Msg()
        {
            len = 0;
            types = 0;
            data = null;
        }
    }

    public class SvrBroadcast : MonoBehaviour
    {
        //广播线程
        Thread thread1;

        /// <summary>
        /// Static, so every instance shares the same socket, endpoint and payload.
        /// </summary>
        static Socket sock;
        static IPEndPoint iep1;

        static byte[] data;

        Socket serverSocket;

        public string host = "0.0.0.0";
        bool startBroadcast;

        

        void OnEnable()
        {
            sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            iep1 = new IPEndPoint(IPAddress.Parse(PlayerPrefs.GetString("BroadcastAddress", IPAddress.Broadcast.ToString())), 9050);

            string AddressIP = string.Empty;
            string accessDevice = string.Empty;
            string hostName = Dns.GetHostName();
            IPAddress[] addressList = Dns.GetHostAddresses(hostName);

            for (int i = 0; i < addressList.Length; i++)
            {
                if (addressList[i].AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(addressList[i]))
                {
                    print(addressList[i].ToString());
                    AddressIP = addressList[i].ToString();
                    break;
                }
            }

            if (AddressIP == string.Empty)
                return;

            accessDevice = SystemInfo.deviceModel;
            //服务端广播的数据包
            data = Encoding.Default.GetBytes(AddressIP + "*DeviceName:*" + accessDevice);

            sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);

            sock.SendTo(data, iep1);
           
            startBroadcast = true;
            thread1 = new Thread(BroadcastMessage);
            thread1.Start();//线程开启

        }

        //Bradcast to all or stop

        void BroadcastMessage()
        {
            // The loop ends once StopBroadcast clears the flag; the check happens every two
            // seconds.
            while (startBroadcast)
            {
                sock.SendTo(data, iep1);
                Thread.Sleep(2000);//睡眠2000 ms
                print("send!!!!!!");
            }

        }

        /// <summary>
        /// Called through SendMessage from ServerForCamera when the client reports ready.
        /// </summary>
        void StopBroadcast()
        {
            startBroadcast = false;
            sock.Close();
            print("StopBroadcast!!!!!!");
        }


        void Update()
        {

        }

        void OnApplicationPause(bool pauseStatus)
        {
        }

        /// <summary>
        /// Aborts the thread and closes the socket only if the thread is still running.
        /// </summary>
        void OnDisable()
        {
            if (thread1 != null)
            {
                if (thread1.IsAlive)
                {
                    thread1.Abort();
                    sock.Close();
                    print("OnDisable!!!!!!");
                }

            }
        }
    }
}
