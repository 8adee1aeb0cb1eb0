/*
 * Shows the default webcam in a RawImage and, on the first frame the camera delivers, stretches
 * the image vertically unless its width/height ratio is between 1.7 and 1.8, then stores
 * height/width in PlayerPrefs under WebCamFitter.
 */
using UnityEngine;
using UnityEngine.UI;
public class WebCamTest : MonoBehaviour
{


    public RawImage rawimage;
    public WebCamTexture webcamTexture;
    private bool webCamSetDown;


    // Use this for initialization
    void Awake()
    {
        // The texture is given to both the RawImage and its material, and capture starts in Awake.
        webcamTexture = new WebCamTexture();
        rawimage.texture = webcamTexture;
        rawimage.material.mainTexture = webcamTexture;
        webcamTexture.Play();
 
        
    }
    // Use this for initialization
    void Start()
    {
    }

    void Update()
    {
        WebCamPlaneFitter();

    }
    //尝试匹配摄像头尺度与画布尺度
    //现在的形态还可以，暂时不改变，可以看到摄像头整体的视野
    private void WebCamPlaneFitter()
    {
        // Waiting for didUpdateThisFrame means the sizes come from a delivered frame;
        // webCamSetDown then stops any further fitting.
        if (!webCamSetDown && webcamTexture.didUpdateThisFrame)
        {
            print("Update --- webcamTextureWidth:  " + webcamTexture.width + "webcamTexture.height: " + webcamTexture.height);
            
            // A 1280x720 feed gives 1.78 and keeps scale 1, while 640x480 gives 1.33 and gets a y
            // scale of 1.5.
            if ((float)webcamTexture.width / (float)webcamTexture.height > 1.7f && (float)webcamTexture.width / (float)webcamTexture.height < 1.8f)
            {
                rawimage.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
            }
            else
            {
                rawimage.GetComponent<RectTransform>().localScale = new Vector3(1, 1.5f, 1);
            }

            PlayerPrefs.SetFloat("WebCamFitter", (float)webcamTexture.height / (float)webcamTexture.width);
            webCamSetDown = true;
        }
    }


}
