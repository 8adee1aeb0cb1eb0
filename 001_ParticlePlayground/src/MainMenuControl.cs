/*
 * Holds navigation state across scenes: a button stores the target scene index here and loads
 * scene 1, whose loading screen reads it back; it also plays background clips on its AudioSource.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MainMenuControl : MonoBehaviour
{

    /// <summary>
    /// 单利对象
    /// </summary>
    public static MainMenuControl Instance = null;

    int ChangeScenesIndex;

    int PreSceneIndex;

    AudioSource ASbg;
    public AudioClip[] SceneAudioClips;


    void Awake()
    {
        // Only the first instance becomes Instance; later ones still fetch their own AudioSource.
        if (Instance == null)
        {
            Instance = this;
        }

        ASbg = this.GetComponent<AudioSource>();

        print("Main is OK!");
    }

    public void SetChangeScenesIndex(int index)//在界面点击场景按钮时，先设置好要转跳场景的index,再转回第一场景
    {
        Instance.ChangeScenesIndex = index;
    }

    public int GetChangeScenesIndex() //在第一场景时，调用这个方法得到要转跳的场景index
    {
        return Instance.ChangeScenesIndex;
    }

    public void SetPreSceneIndex(int index)
    {
        // Writes this object's field, while the getter reads the field on Instance.
        PreSceneIndex = index;
    }

    public int GetPreSceneIndex()
    {
        return Instance.PreSceneIndex;
    }

    public void ChangeScenes(int index)
    {
        SetChangeScenesIndex(index);
        SceneManager.LoadScene(1);
    }
    public void PictureBtn()
    {
        string url = "http://www.parkapp.example/Download/park_inpage.html";
        Application.OpenURL(url);
    }
    public void PresentBtn()
    {
        // The value 9 falls into the loading screen's branch for 8 and above.
        SetChangeScenesIndex(9);
        SceneManager.LoadScene(1);
    }

    public void StopBG()
    {
        ASbg.Stop();
    }

    public void PlayScenesBGMusic(int index)
    {
        ASbg.clip = SceneAudioClips[index];
        ASbg.Play();
    }

}
