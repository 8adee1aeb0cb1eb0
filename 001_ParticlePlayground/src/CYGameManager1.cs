/*
 * Runs a webcam mini-game scene in two stages. In Awake, public fields are filled by reflection
 * from a GameObjMagCY component on the same GameObject, and a coroutine loads a model, an audio
 * clip and target textures from an asset bundle. Until loading finishes, Update only handles
 * Escape. After that, each frame mirrors the camera image supplied by a WebCamTextureToMatSample
 * on Quad. In the first stage it shrinks the frame to 160x90, masks a color range, compares the
 * blobs with an alpha mask and drives the jdtModel animator. When that animator reaches "over",
 * face detection takes over and fires the loaded model's "chufa" animation; quitting unloads
 * assets and loads "LevelSG".
 */
using OpenCVForUnity;
using OpenCVForUnitySample;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

using UnityEngine.UI;

using LitJson;

public class CYGameManager1 : MonoBehaviour
{
    public WebCamTextureToMatSample quadQTMat;
    /// <summary>
    /// Working copy of the current camera frame, mirrored horizontally; the face stage draws
    /// rectangles on it before it is uploaded.
    /// </summary>
    public Mat rgbMat;
    private Texture2D texture;
    /// <summary>
    /// One pixel buffer shared by the uploads to texture and to previewTexture. This works because
    /// both textures are created with the camera frame's size.
    /// </summary>
    private Color32[] colors;

    public AudioClip[] modelAudioClip;
    public AudioSource effectAS1, effectAS2, effectAS3, effectAS4, bgmAS;

    public GameObject quitImg, quitBtn, cancelBtn, modelCamera, mcamPlane, bgPlane, previewPlane, mainCamera, targetPlane, Quad;

    public GameObject jdtModel, smkModel, model, loadingImg, cameraLostImg;

    private string ABJdOfStrStr = "ABJdOfStr";

    private string openedLessonNumStr = "OpenedLessonNum";

    public Texture2D[] targetImgTexture;
    private Texture2D previewTexture;
    private Mat targetMat;
    /// <summary>
    /// False during the color stage. ColorFoundedFunc sets it to true, and nothing in this class
    /// sets it back.
    /// </summary>
    private bool foundedTagetColor;

    public JsonData aBURLJd;

    private WWW resBundle;
    private Object resources;
    private Object modelPreb;

    //前置变量
    private int openedLessonNum;

    private int openedLevelNum;

    /// <summary>
    /// Gates Update. It becomes true only after the asset bundle coroutine has loaded every asset
    /// and wired the buttons.
    /// </summary>
    private bool loadingOver;
    public bool abLocalDownload;

    private bool faceDetect;

    private CascadeClassifier cascade;
    private MatOfRect faces;
    private OpenCVForUnity.Rect[] faceRects;

    /// <summary>
    /// Counts consecutive frames with at least one face; it is reset on a miss and after each
    /// trigger.
    /// </summary>
    float faceFoundTime;

    private Component gameObjectManagerComp;

    /// <summary>
    /// Last animator state hash seen by modelAnimationContorl. It lets that method react once per
    /// state change instead of every frame.
    /// </summary>
    private int modelAniStateIndex = 1;

    private int jdtAniStateIndex = 1;

    private AnimatorStateInfo modelAniState;
    private AnimatorStateInfo jdtAniState;

    /// <summary>
    /// Seconds-based hysteresis for the color match: it rises by deltaTime on a hit and falls twice
    /// as fast on a miss.
    /// </summary>
    float foundedTime;

    private string LeTVCameraCheckStr = "IsLetvCameraFound";

    void Awake()
    {
        modelAudioClip = new AudioClip[10];
        targetImgTexture = new Texture2D[10];

        openedLessonNum = PlayerPrefs.GetInt(openedLessonNumStr);

        // Must run before cameraLostImg is used below, because that reference may be one of the
        // fields copied from the manager component.
        GetGameObjectFromManager();

        // The overlay shows when there is no camera device, or when the PlayerPrefs flag is
        // anything other than the exact string "true".
        if (WebCamTexture.devices.Length == 0 || PlayerPrefs.GetString(LeTVCameraCheckStr) != "true")
        {
            cameraLostImg.SetActive(true);
        }
    }
    // Use this for initialization
    void Start()
    {
        // The LBP face cascade is used only in the face stage of Update. An empty classifier is
        // logged, but Update still calls it.
        cascade = new CascadeClassifier();
        cascade.load(OpenCVForUnity.Utils.getFilePath("lbpcascade_frontalface.xml"));
        if (cascade.empty())
        {
            Debug.LogError("cascade file is not loaded." + "Please copy from “OpenCVForUnity/StreamingAssets/” to “Assets/StreamingAssets/” folder. ");
        }

        // Keeps the screen awake, since the game is played in front of the camera without touching
        // the device.
        Screen.sleepTimeout = (int)SleepTimeout.NeverSleep;

        rgbMat = new Mat();
        // The added component produces rgbaMat, which Update polls every frame once loading is
        // over.
        quadQTMat = Quad.AddComponent<WebCamTextureToMatSample>();
    }

    // Update is called once per frame
    void Update()
    {
        InputDetect();

        if (!loadingOver)
            return;

        if (quadQTMat.rgbaMat != null)
        {
            // The camera Mat is copied before flipping so the source component's buffer is not
            // changed. Flip code 1 mirrors around the vertical axis.
            quadQTMat.rgbaMat.copyTo(rgbMat);
            Core.flip(rgbMat, rgbMat, 1);
            // Runs once, on the first frame after loading. SetTargetRect needs targetImgTexture[2]
            // from the bundle, which is why it waits for loadingOver.
            if (colors == null)
            {
                colors = new Color32[rgbMat.width() * rgbMat.height()];
                texture = new Texture2D(rgbMat.width(), rgbMat.height(), TextureFormat.RGBA32, false);
                previewTexture = new Texture2D(rgbMat.width(), rgbMat.height(), TextureFormat.RGBA32, false);
                mcamPlane.GetComponent<Renderer>().material.mainTexture = texture;
                previewPlane.GetComponent<Renderer>().material.mainTexture = previewTexture;

                print(Quad.transform.lossyScale);
                targetPlane.transform.localScale = new Vector3(Quad.transform.localScale.x / 10, 1, Quad.transform.localScale.y / 10);

                SetTargetRect();
            }

            if (!foundedTagetColor)
            {
                float whRatio = (float)rgbMat.width() / (float)rgbMat.height();
                Mat dsRgbMat;

                // The 1.3–1.4 window catches 4:3 frames (1.333). Any other aspect goes to
                // detection uncropped, only resized to 160x90.
                if (whRatio <= 1.4 && whRatio >= 1.3)
                {
                    // Crops a centered 16:9 band. Example: 640x480 gives height (480 - 360) / 2 =
                    // 60, so the rect is (0, 60, 640, 360), then resized to 160x90.
                    int height = (int)(rgbMat.height() - (0.5625f) * rgbMat.width()) / 2;
                    OpenCVForUnity.Rect r = new OpenCVForUnity.Rect(0, height, rgbMat.width(), (int)(0.5625f * rgbMat.width()));
                    print(height + "  , " + (16 / 9f) + "  ,  " + rgbMat.width() + " , " + rgbMat.height() + "  ,  " + r);
                    Mat cutMat = new Mat(rgbMat, r);

                    Imgproc.resize(cutMat, cutMat, new Size(160, 90));
                    dsRgbMat = cutMat;

                }
                else
                {
                    dsRgbMat = new Mat();
                    Imgproc.resize(rgbMat, dsRgbMat, new Size(160, 90));
                }
                print("go to DetectColor!!!!!!!!!!");
                double contourMaxArea;
                // The 160x90 frame must match targetMat's size, because DetectColor uses targetMat
                // as a copy mask.
                if (DetectColor(dsRgbMat, "orange", out contourMaxArea))
                {
                    // Example at 30 fps (deltaTime about 0.033): 7 hit frames take foundedTime to
                    // about 0.233, past 0.2. Counting stops after the first frame above 0.2.
                    if (foundedTime <= 0.2f)
                    {
                        foundedTime += Time.deltaTime;
                    }
                    print("found!!!!!!" + foundedTime);

                    if (foundedTime > 0.2f)
                    {
                        jdtModel.GetComponent<Animator>().SetBool("found", true);

                        if (!jdtModel.GetComponent<AudioSource>().isPlaying)
                        {
                            jdtModel.GetComponent<AudioSource>().Play();
                        }
                    }
                }
                else
                {
                    // At the same rate a miss subtracts about 0.067, so from 0.233 the "found"
                    // flag clears on the fourth consecutive miss.
                    foundedTime -= Time.deltaTime * 2;
                    if (foundedTime <= 0)
                    {
                        foundedTime = 0;
                        print("lost!!!!!!");
                        jdtModel.GetComponent<Animator>().SetBool("found", false);

                        if (jdtModel.GetComponent<AudioSource>().isPlaying)
                        {
                            jdtModel.GetComponent<AudioSource>().Stop();
                        }
                    }
                }

                // Runs only in the color stage; it is what moves the scene on to the face stage.
                jdtModelAnimationContorl();
            }
            else if (faceDetect)
            {
                faces = new MatOfRect();
                if (cascade != null)
                {
                    // The scale step is 1.1 and minNeighbors is 2. Faces smaller than 20% of the
                    // frame width and height are ignored; the empty max size leaves no upper
                    // limit.
                    cascade.detectMultiScale(rgbMat, faces, 1.1, 2, 2, new Size(rgbMat.cols() * 0.2, rgbMat.rows() * 0.2), new Size());
                }

                faceRects = faces.toArray();
                for (int i = 0; i < faceRects.Length; i++)
                {
                    print("rectangle!!!!!!!!!!!");
                    Imgproc.rectangle(rgbMat, new Point(faceRects[i].x, faceRects[i].y), new Point(faceRects[i].x + faceRects[i].width, faceRects[i].y + faceRects[i].height), new Scalar(0, 255, 255, 255), 3);
                }

                if (faceRects.Length > 0)
                {
                    // Fires on every third consecutive face frame. Frames 1 and 2 keep "chufa"
                    // false; frame 3 sets it true and resets the count, so it pulses one frame in
                    // three.
                    faceFoundTime++;
                    if (faceFoundTime > 2)
                    {
                        faceFoundTime = 0;
                        model.GetComponent<Animator>().SetBool("chufa", true);
                    }
                    else
                    {
                        model.GetComponent<Animator>().SetBool("chufa", false);
                    }
                }
                else
                {
                    faceFoundTime = 0;
                    model.GetComponent<Animator>().SetBool("chufa", false);
                }

                // The texture was created at the frame's size, so this resize only matters if the
                // camera resolution changes.
                Imgproc.resize(rgbMat, rgbMat, new Size(texture.width, texture.height));

                Utils.matToTexture2D(rgbMat, texture, colors);
            }
        }

        modelAnimationContorl();
    }
    private void InputDetect()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            // Escape is ignored during loading, so the scene cannot be left with the bundle half
            // loaded. If the download failed, Escape leaves the scene.
            if (loadingImg.activeSelf)
            {
                if (resBundle != null && resBundle.isDone && resBundle.error != null) quitBtnEneter();
                return;
            }

            if (cameraLostImg.activeSelf)
            {
                quitBtnEneter();
                return;
            }

            // A second Escape closes the open quit dialog. The first Escape opens it and gives
            // focus to the cancel button for key or remote navigation.
            if (quitImg.activeSelf)
            {
                quitImg.SetActive(false);
                return;
            }
            quitImg.SetActive(true);
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(cancelBtn);
        }
    }

    public void SetTargetRect()
    {
        // Builds the static target mask from targetImgTexture[2] only; the other two loaded
        // textures are not read here.
        Mat YUZhouMat = new Mat(targetImgTexture[2].height, targetImgTexture[2].width, CvType.CV_8UC4);
        OpenCVForUnity.Utils.texture2DToMat(targetImgTexture[2], YUZhouMat);
        List<Mat> t = new List<Mat>();
        Core.split(YUZhouMat, t);

        // Channel 3 is alpha. The threshold makes every pixel with alpha above 8 white and all
        // others black.
        targetMat = t[3];
        Imgproc.threshold(targetMat, targetMat, 8, 255, Imgproc.THRESH_BINARY);

        float whRatio = (float)targetMat.width() / (float)targetMat.height();
        Mat dsMat;

        // The same 4:3 crop as the camera path, so the mask lines up with the cropped camera frame
        // before both are scaled to 160x90.
        if (whRatio <= 1.4 && whRatio >= 1.3)
        {
            int height = (int)(targetMat.height() - (0.5625f) * targetMat.width()) / 2;
            OpenCVForUnity.Rect r = new OpenCVForUnity.Rect(0, height, targetMat.width(), (int)(0.5625f * targetMat.width()));
            print(height + "  , " + (16 / 9f) + "  ,  " + targetMat.width() + " , " + targetMat.height() + "  ,  " + r);
            Mat cutMat = new Mat(targetMat, r);

            dsMat = cutMat;

        }
        else
        {
            dsMat = targetMat;
        }

        targetMat = dsMat;

        Imgproc.resize(targetMat, targetMat, new Size(160, 90));
    }

    /// <summary>
    /// Returns true when the color mask has at least one blob but none of it lies where targetMat
    /// is white. contourMaxArea reports the largest blob in the whole color mask.
    /// </summary>
    public bool DetectColor(Mat srcMat, string trackColor, out double contourMaxArea)
    {
        bool found = false;
        double maxArea = 0;
        double maxArea1 = 0;

        // No resize happens here, so srcMat must already be the same size as targetMat.
        Mat trackMat = ColorTrack(srcMat, trackColor);
        List<MatOfPoint> contours = new List<MatOfPoint>();

        int maxIndex = 0;
        FindMaxContours(trackMat, contours, out maxIndex, out maxArea);

        if (contours.Count > 0)
        {
            Mat MergeMat = new Mat();
            // MergeMat is newly allocated, so OpenCV zero-fills it first. It then keeps only the
            // tracked pixels inside the target mask.
            trackMat.copyTo(MergeMat, targetMat);
            List<MatOfPoint> contours1 = new List<MatOfPoint>();

            int maxIndex1 = 0;
            FindMaxContours(MergeMat, contours1, out maxIndex1, out maxArea1);

            if (contours1.Count <= 0)
            {
                found = true;
            }

            // The preview shows only the overlapping pixels, at full camera size, and reuses the
            // shared colors buffer.
            Imgproc.resize(MergeMat, MergeMat, new Size(previewTexture.width, previewTexture.height));

            Utils.matToTexture2D(MergeMat, previewTexture, colors);
        }

        contourMaxArea = maxArea;
        return found;
    }

    /// <summary>
    /// Unlike the overload below, this one resizes first and always converts from BGR. It takes the
    /// HSV range from the caller.
    /// </summary>
    public Mat ColorTrack(Mat srcMat, Size setResize, Scalar minScalar, Scalar maxScalar)
    {
        Mat rgb0Mat = new Mat();
        Mat rgb1Mat = new Mat();
        Mat hsvMat = new Mat();
        Mat mask = new Mat();

        Imgproc.resize(srcMat, rgb0Mat, setResize);
        Imgproc.cvtColor(rgb0Mat, hsvMat, Imgproc.COLOR_BGR2HSV);
        Core.inRange(hsvMat, minScalar, maxScalar, mask);

        Mat kernel0 = new Mat();
        Mat kernel1 = new Mat();
        Mat kernel2 = new Mat();

        kernel0 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7));
        kernel1 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(14, 14));
        kernel2 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(6, 6));

        // Closing fills small holes, erosion removes specks, the larger dilation grows surviving
        // blobs past their first size, and a last closing merges nearby pieces.
        Imgproc.morphologyEx(mask, mask, Imgproc.MORPH_CLOSE, kernel0);
        Imgproc.erode(mask, mask, kernel2);
        Imgproc.dilate(mask, mask, kernel1);
        Imgproc.morphologyEx(mask, mask, Imgproc.MORPH_CLOSE, kernel0);

        return mask;
    }

    /// <summary>
    /// Input is expected to be already resized. The "orange" branch converts as BGR; "blue" and any
    /// other name use RGB order with the same range.
    /// </summary>
    public Mat ColorTrack(Mat srcMat, string trackColor)
    {
        Mat rgb0Mat = srcMat;
        Mat rgb1Mat = new Mat();
        Mat hsvMat = new Mat();
        Mat mask = new Mat();

        if (trackColor == "blue")
        {
            Imgproc.cvtColor(rgb0Mat, hsvMat, Imgproc.COLOR_RGB2HSV);
            Core.inRange(hsvMat, new Scalar(100, 72, 165), new Scalar(122, 255, 255), mask);
        }
        else if (trackColor == "orange")
        {
            Imgproc.cvtColor(rgb0Mat, hsvMat, Imgproc.COLOR_BGR2HSV);
            Core.inRange(hsvMat, new Scalar(49, 115, 164), new Scalar(117, 255, 255), mask);
        }
        else
        {
            Imgproc.cvtColor(rgb0Mat, hsvMat, Imgproc.COLOR_RGB2HSV);
            Core.inRange(hsvMat, new Scalar(100, 72, 165), new Scalar(122, 255, 255), mask);
        }


        Mat kernel0 = new Mat();
        Mat kernel1 = new Mat();
        Mat kernel2 = new Mat();

        kernel0 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7));
        kernel1 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(14, 14));
        kernel2 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7));

        Imgproc.morphologyEx(mask, mask, Imgproc.MORPH_CLOSE, kernel0);
        Imgproc.erode(mask, mask, kernel2);
        Imgproc.dilate(mask, mask, kernel1);
        Imgproc.morphologyEx(mask, mask, Imgproc.MORPH_CLOSE, kernel0);

        return mask;
    }

    /// <summary>
    /// Fills the caller's contours list with outer contours only. It reports the index and area of
    /// the largest one.
    /// </summary>
    public void FindMaxContours(Mat src, List<MatOfPoint> contours, out int maxIndex, out double maxArea)
    {
        double temparea = 0;
        double mxtemparea = 0;

        Mat Hierarchy = new Mat();
        // findContours works on a copy, so the caller's mask is left as it was.
        src.copyTo(Hierarchy);
        int maxIndex1 = 0;

        Imgproc.findContours(Hierarchy, contours, new Mat(), Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);

        if (contours.Count > 0)
        {
            float[] radius = new float[1];
            Point center = new Point();

            List<MatOfPoint2f> contours_poly = new List<MatOfPoint2f>(contours.Count);
            for (int i = 0; i < contours.Count; i++)
            {
                MatOfPoint2f poly = new MatOfPoint2f(contours[i].toArray());
                contours_poly.Add(poly);

                temparea = Imgproc.contourArea(contours[i]);
                // The strict comparison keeps the first contour on ties. With no contours, or only
                // zero-area ones, both outputs stay 0.
                if (temparea > mxtemparea)
                {
                    mxtemparea = temparea;
                    maxIndex1 = i;
                }
            }
        }

        maxArea = mxtemparea;
        maxIndex = maxIndex1;
    }

    public void PlayModelAnimation()
    {
    }

    public void ColorFoundedFunc()
    {
        foundedTagetColor = true;
        faceDetect = true;
        model.SetActive(true);
        modelCamera.SetActive(true);
        targetPlane.SetActive(false);
        print("ColorFoundedFunc !!!!!!!!!");
    }

    public void modelAnimationContorl()
    {
        // Reads layer 0 every frame, even before the face stage, because the mouse trigger and the
        // background reveal are checked here.
        modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

        // Shows the background once the "saochu" state is 95% through; the activeSelf check keeps
        // it from being set again.
        if (modelAniState.IsName("saochu") && modelAniState.normalizedTime >= 0.95 && !bgPlane.activeSelf)
        {
            bgPlane.SetActive(true);
        }

        // While the model idles in "xunhuan", holding the left mouse button also sets "chufa",
        // unless the quit dialog is open.
        if (modelAniState.IsName("xunhuan") && Input.GetMouseButton(0) && !quitImg.activeSelf)
        {
            model.GetComponent<Animator>().SetBool("chufa", true);
        }

        if (modelAniStateIndex == modelAniState.fullPathHash)
            return;

        // On the first frame in the "chufa" state the bool is cleared, so one trigger plays the
        // state only once.
        if (modelAniState.IsName("chufa") && model.GetComponent<Animator>().GetBool("chufa"))
        {
            model.GetComponent<Animator>().SetBool("chufa", false);
        }

        modelAniStateIndex = modelAniState.fullPathHash;
    }

    public void jdtModelAnimationContorl()
    {
        jdtAniState = jdtModel.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

        // Acts only on state changes. Starting the index at 1 means the first call compares
        // against that value.
        if (jdtAniStateIndex == jdtAniState.fullPathHash)
            return;

        if (jdtAniState.IsName("over"))
        {
            // Switches to the face stage. foundedTagetColor then stops the color branch, so this
            // method is not called again.
            ColorFoundedFunc();
        }

        jdtAniStateIndex = jdtAniState.fullPathHash;

    }

    public void SetBtnFunc()
    {
        // Called only after the bundle loads, so these buttons do nothing while loading. Escape is
        // handled separately in InputDetect.
        quitBtn.GetComponent<Button>().onClick.AddListener(quitBtnEneter);
        cancelBtn.GetComponent<Button>().onClick.AddListener(cancelBtnEneter);
    }

    public void quitBtnEneter()
    {
        StartCoroutine(UnloadResources());
    }

    public void backBtnEneter()
    {
        quitImg.SetActive(true);
    }

    public void cancelBtnEneter()
    {
        quitImg.SetActive(false);
    }

    IEnumerator UnloadResources()
    {
        if (resBundle != null && resBundle.assetBundle != null)
        {
            // Unload(false) frees bundle data but keeps objects already instantiated from it. The
            // yields let the unload settle before unused assets are purged.
            resBundle.assetBundle.Unload(false);
            yield return null;
        }

        resources = null;

        Resources.UnloadUnusedAssets();
        yield return null;

        SceneManager.LoadScene("LevelSG");
    }

    void GetGameObjectFromManager()
    {
        // If several components share that type name, the last one found is kept.
        foreach (Component comp in GetComponents<Component>())
        {
            if (comp.GetType().Name == "GameObjMagCY")
            {
                gameObjectManagerComp = comp;
            }
        }

        // Copies every public field whose name matches a public field of GameObjMagCY, by
        // reflection. Types must match or SetValue throws. The component must be on this same
        // GameObject, because a missing one leaves gameObjectManagerComp null.
        FieldInfo[] targetFieldInfo = gameObjectManagerComp.GetType().GetFields();
        FieldInfo[] thisFieldInfo = this.GetType().GetFields();

        foreach (FieldInfo targetField in targetFieldInfo)
        {
            foreach (FieldInfo thisField in thisFieldInfo)
            {
                if (targetField.Name == thisField.Name)
                {
                    // Values under these two names are copied only when their string form is not
                    // empty, so an empty value keeps this object's own value.
                    if (targetField.Name == "ResDownLoadPath" || targetField.Name == "ddGuideModelPath")
                    {
                        if (targetField.GetValue(gameObjectManagerComp).ToString() != string.Empty)
                        {
                            thisField.SetValue(this, targetField.GetValue(gameObjectManagerComp));
                        }
                    }
                    else
                    {
                        thisField.SetValue(this, targetField.GetValue(gameObjectManagerComp));
                    }
                }
            }
        }
        // Started after the field copy, so aBURLJd and abLocalDownload from the manager are in
        // place before loading begins.
        StartCoroutine(LoadingModelFromAssetBundle());
    }

    IEnumerator LoadingModelFromAssetBundle()
    {
        // Falls back to the JSON stored under the "ABJdOfStr" PlayerPrefs key. Example: lesson 3
        // reads ["GAMECY"]["AB3"].
        if (aBURLJd == null) aBURLJd = JsonMapper.ToObject(PlayerPrefs.GetString("ABJdOfStr"));
        print("openedLessonNum:  " + openedLessonNum);
        string ResDownLoadPath = aBURLJd["GAMECY"]["AB" + openedLessonNum].ToString();
        if (abLocalDownload)
        {
            ResDownLoadPath = "file://" + Application.dataPath + "/ABs/AndroidBundle/cygame1ab";
        }
        // Version 1 lets a cached copy of the same URL be reused instead of downloaded again.
        resBundle = WWW.LoadFromCacheOrDownload(ResDownLoadPath, 1);

        yield return resBundle;

        // On error the coroutine stops with loadingOver false and the loading image still shown.
        // Escape then quits through InputDetect.
        if (resBundle.error != null)
        {
            Debug.Log("ab 加载 出错  !!!!!");
            yield break;
        }

        if (resBundle.isDone)
        {
            AssetBundleRequest modelPrebReq = resBundle.assetBundle.LoadAssetAsync("cygame1model", typeof(GameObject));
            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;
            model = Instantiate(modelPreb) as GameObject;
            // The model starts inactive; ColorFoundedFunc activates it with its camera when the
            // face stage begins.
            model.SetActive(false);
            yield return null;

            modelPreb = null;
            AssetBundleRequest modelPrebReq2 = resBundle.assetBundle.LoadAssetAsync("houmianyiduan", typeof(AudioClip));
            yield return modelPrebReq2;
            resources = modelPrebReq2.asset;
            AudioClip acp = resources as AudioClip;
            modelAudioClip[0] = acp;
            resources = null;
            yield return null;

            // The three textures go into slots 0–2, but only slot 2 is read later, in
            // SetTargetRect.
            resources = resBundle.assetBundle.LoadAsset("yu1", typeof(Texture2D));
            yield return null;
            targetImgTexture[0] = resources as Texture2D;
            resources = null;
            yield return null;

            resources = resBundle.assetBundle.LoadAsset("yu2", typeof(Texture2D));
            yield return null;
            targetImgTexture[1] = resources as Texture2D;
            resources = null;
            yield return null;

            resources = resBundle.assetBundle.LoadAsset("yu3", typeof(Texture2D));
            yield return null;
            targetImgTexture[2] = resources as Texture2D;
            resources = null;
            yield return null;

            // Parented to the model camera at a fixed local offset, so it renders through that
            // camera rather than the main one.
            model.transform.parent = modelCamera.transform;
            model.transform.localPosition = new Vector3(0, -0.51f, 7);

            modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

            modelCamera.GetComponent<AudioSource>().clip = modelAudioClip[0];

            SetBtnFunc();

            // Set only after buttons are wired and every asset is stored, so Update never sees a
            // half-loaded state.
            loadingOver = true;

            loadingImg.SetActive(false);

            // Unload(false) releases the bundle while the instantiated model and the loaded clip
            // and textures stay usable.
            resBundle.assetBundle.Unload(false);
        }
    }
}
