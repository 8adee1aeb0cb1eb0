/*
 * Samples the live webcam image on a 20 by 20 grid, using only points in a border band three cells
 * deep. It counts how many of those points read as white and shows a marker icon at each white
 * point. Start plays the camera on this object's mesh and calls SetPixelPlane once. SetPixelPlane
 * builds one icon per border point, in the same scan order that SetPixel uses each frame to index
 * those icons. The share of white points drives two timers that show or hide an adjustment prompt
 * and a check plane.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LitJson;
using DG.Tweening;

public class HsvTest : MonoBehaviour {
    private WebCamTexture goTex;
    private Texture2D pixSetTex;

    private int posX;
    private int posY;
    private Color posColor;
    private Color tempColor;
    private	bool stopScan = false;

    private float H;
    private float S;
    private float V;
    private ColorHSV posColorHSV;

    private int pixelCount;
    private int rightPixelCount;
    private int wS = 20;
    private int hS = 20;

    private List<GameObject> findIconList = new List<GameObject>();

    private bool cameraFound;
    private WebCamTexture cameraTexture;
    private WebCamTexture webcamTexture;

    public GameObject pixelSetPlane;
    public GameObject findIcon;
    public GameObject canvas;
    public GameObject checkPlane;
    public GameObject adjustText1;

    private float recognizability;

    private bool firstLock = false;
    private bool secLock = false;

    private float lockTime;
    private float unlockTime;

    public GameObject gameManager;

    /// <summary>
    /// Without a camera, cameraFound stays false and Update does nothing on every frame.
    /// </summary>
    private void Start()
    {
        if (WebCamTexture.devices.Length > 0)
        {
            cameraFound = true;
        }
        else
        {
            return;
        }

        webcamTexture = new WebCamTexture();
        this.gameObject.GetComponent<MeshRenderer>().material.mainTexture = webcamTexture;
        webcamTexture.Play();

        SetPixelPlane();
    }

    private void Awake()
    {
    }

    void Update () {
        if (!cameraFound)
        {
            return;
        }
        SetPixel();
	}

    /// <summary>
    /// This runs over the plane's texture, marking each border point red and placing an icon at it.
    /// It must run before the first SetPixel, whose icon indices assume this scan order and count.
    /// GetPixel and SetPixel need a readable texture, and Apply uploads the red marks.
    /// </summary>
    void SetPixelPlane()
    {
        pixSetTex = pixelSetPlane.GetComponent<MeshRenderer>().material.mainTexture as Texture2D;
        int ws = pixSetTex.width/wS;
        int hs = pixSetTex.height/hS;
        for (int y = 0; y <= pixSetTex.height - hs; y += hs)
        {
            for (int x = 0; x <= pixSetTex.width - ws; x += ws)
            {
                if (y != 0 && x != 0)
                {
                    //过滤掉扫描区域：距离边缘120的区域(ws = 20, hs = 20,前3行、后3行、前3列、后3列为120)
                    if (x < 3 * ws || x > pixSetTex.width - 3 * ws ||
                        y < 3 * hs || y > pixSetTex.height - 3 * hs)
                    {
                        tempColor = pixSetTex.GetPixel(x, y);
                        posColorHSV = new ColorHSV(tempColor);
                        pixSetTex.SetPixel(x, y, Color.red);

                        GameObject go = GameObject.Instantiate(findIcon) as GameObject;
                        go.transform.parent = canvas.transform;
                        go.GetComponent<RectTransform>().anchoredPosition = new Vector3(x, y, 0);
                        findIconList.Add(go);
                    }
                }
            }
        }

        pixSetTex.Apply();
    }

    /// <summary>
    /// For a 640x480 frame, the cell size is 32x24. The band is x&lt;96 or x&gt;544, or y&lt;72 or
    /// y&gt;408, and row 0 and column 0 are skipped.
    /// </summary>
    public void SetPixel()
    {
        goTex = this.gameObject.GetComponent<MeshRenderer>().material.mainTexture as WebCamTexture;

        //设定计数器全部归零：
        rightPixelCount = 0;
        pixelCount = 0;

        //接收到的图像的宽高除以设定的格子的总数，得到单个格子的宽高ws和hs：
        int ws = goTex.width/wS;
        int hs = goTex.height/hS;
        // If the frame is narrower or shorter than 20 pixels, the cell size is 0. The loops would
        // then never advance, so the frame is skipped.
        if (ws <= 0 || hs <= 0)
        {
            return;
        }
        for (int y = 0; y <= goTex.height - hs; y += hs)
        {
            for (int x = 0; x <= goTex.width - ws; x += ws)
            {
                if (y != 0 && x != 0)
                {
                    //过滤掉扫描区域：距离边缘120的区域(ws = 20, hs = 20,前3行、后3行、前3列、后3列为120)
                    if (x < 3 * ws || x > goTex.width - 3 * ws ||
                        y < 3 * hs || y > goTex.height - 3 * hs)
                    {
                        posColor = goTex.GetPixel(x, y);
                        posColorHSV = new ColorHSV(posColor);

                        H = posColorHSV.H;
                        S = posColorHSV.S;
                        V = posColorHSV.V;

                        if (posColorHSV.H == -1 && posColorHSV.V > 40)
                        {
                            //检测到是白色：
                            rightPixelCount++;
                            // pixelCount indexes icons in the order SetPixelPlane created them, so
                            // the camera grid must not yield more points than that plane did.
                            findIconList[pixelCount].SetActive(true);
                        }
                        else
                        {
                            //检测到的不是白色：
                            findIconList[pixelCount].SetActive(false);
                        }

                        pixelCount++;
                    }
                }
            }
        }

        //计算开关按钮是否可以生效：
        recognizability = (float)rightPixelCount/(float)pixelCount;
        // lockTime counts up every frame until it is reset. So a white share above 0.8 sets
        // firstLock and shows the prompt only within 2 seconds of the start or of the last reset.
        lockTime += Time.deltaTime;
        if (recognizability > 0.8f)
        {
            if (lockTime < 2.0f)
            {
                firstLock = true;
                adjustText1.GetComponent<Text>().text = "为了提升您的体验感，请稍微调整一下摄像头方位";
                adjustText1.SetActive(true);
                unlockTime = 0;
            }

            if (firstLock == false)
            {
                checkPlane.SetActive(true);
                CaputrueTarget();
            }

            // When the share drops and rises again within 1.5 seconds of unlockTime, the timers
            // and locks reset.
            if (unlockTime > 0 && unlockTime <= 1.5f)
            {
                lockTime = 0;
                secLock = false;
                firstLock = false;
            }

        }
        else
        {
            if (firstLock)
            {
                // unlockTime counts frames below the threshold while firstLock holds. After 1.5
                // seconds the lock and the prompt clear.
                unlockTime += Time.deltaTime;
                if (unlockTime > 1.5f)
                {
                    firstLock = false;
                    adjustText1.SetActive(false);
                }
                else
                {
                    adjustText1.GetComponent<Text>().text = "请保持这个位置，然后进行扫描";
                }
            }
            else{
                checkPlane.SetActive(false);
            }
        }
    }

    private void CaputrueTarget()
    {
    }
}
