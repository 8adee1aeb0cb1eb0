using UnityEngine;

/// <summary>
/// The park's fish colouring, driven by ScenesCameraMoveControler in its fish scan view: AddFish takes the camera's
/// picture of the coloured fish sheet as the texture of the chosen fish model and shows it in the scan view,
/// DestoryFishInAR drops that fish, AddFish_Scene moves it into the park.
/// </summary>
public class FishCapture : MonoBehaviour
{
    public GameObject[] fishModels;//一个鱼模板一个模型 (fishType 0..2)
    public Transform arParent;//扫描界面中鱼出现的位置
    public Transform sceneParent;//场景中放鱼的位置

    WebCamTexture webcamTexture;
    GameObject fishInAR;

    // The camera runs while the scan view holding this object is shown.
    void OnEnable()
    {
        if (WebCamTexture.devices.Length == 0)
            return;
        webcamTexture = new WebCamTexture(1280, 720);
        if (GetComponent<Renderer>() != null)
            GetComponent<Renderer>().material.mainTexture = webcamTexture;
        webcamTexture.Play();
    }

    void OnDisable()
    {
        if (webcamTexture != null)
            webcamTexture.Stop();
    }

    public void AddFish(int fishType)
    {
        DestoryFishInAR();
        if (webcamTexture == null || !webcamTexture.isPlaying)
        {
            Debug.Log("FishCapture: no camera");
            return;
        }
        Texture2D tex = new Texture2D(webcamTexture.width, webcamTexture.height);
        tex.SetPixels32(webcamTexture.GetPixels32());
        tex.Apply();

        fishInAR = Instantiate(fishModels[fishType], arParent);
        fishInAR.name = fishModels[fishType].name;
        foreach (Renderer r in fishInAR.GetComponentsInChildren<Renderer>())
            r.material.mainTexture = tex;
        // The template was turned round (Left/Right), so the drawn fish faces the other way.
        if (ScenesCameraMoveControler.Instance.fishDirection == 1)
        {
            Vector3 s = fishInAR.transform.localScale;
            fishInAR.transform.localScale = new Vector3(-s.x, s.y, s.z);
        }
    }

    public void DestoryFishInAR()
    {
        if (fishInAR != null)
            Destroy(fishInAR);
        fishInAR = null;
    }

    public void AddFish_Scene()
    {
        if (fishInAR == null)
            return;
        fishInAR.transform.SetParent(sceneParent, false);
        fishInAR = null;
    }
}
