using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the scan plane's scene objects. It sits on the scan plane beside the lesson's colour
/// recogniser (Game3/4/5/7ColorRec, newRecTest), which copies these public fields by name onto
/// its own in Awake.
/// </summary>
public class ScanPlaneObjManager : MonoBehaviour
{
    public RenderTexture cameraRt;
    public GameObject pixelSetPlane;
    public GameObject pixelSetPlane2;
    public GameObject canvas;
    public GameObject checkPlane;
    public GameObject adjustText1;
    public GameObject adjustText2;
    public GameObject gameManager;
    public GameObject screenShotCam;
    public GameObject camerLostImg;
    public GameObject shotPlane;
    public GameObject targetPlane;
    public GameObject focusUI;
    public GameObject countdownText;
    public AudioSource captrueAudioSource;
    public AudioClip[] countDownClip;
    public AudioClip focusClip;
    public AudioClip screenShotClip;
    public Text t1;
    public Shader UlitNorShader;
    public RenderTexture rt;
}
