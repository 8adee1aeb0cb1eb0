/*
 * Runs the loading screen. One frame after start, it reads the requested scene index from the
 * MainMenuControl singleton and spawns the matching LoadEGG prefab at the origin. It then loads
 * the target scene in the background while easing a slider toward the real progress. Index 0 means
 * returning to scene 0. In that case the prefab comes from the index stored on the way in, so both
 * directions show the same one. Indices 2 to 7 use LoadEGG[index - 2], and 8 and above use
 * LoadEGG[0].
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class LoadingContoler : MonoBehaviour
{
    public Slider slider;
    public GameObject[] LoadEGG;

    void Start()
    {
        StartCoroutine("StartDelay");
    }

    IEnumerator StartDelay()
    {
        yield return new WaitForEndOfFrame();
        int index = MainMenuControl.Instance.GetChangeScenesIndex();
        Debug.Log("index :" + index);
        if (index == 0)
        {
            index = MainMenuControl.Instance.GetPreSceneIndex();

            // A stored index of 8 or more has no prefab of its own, so element 0 is shown, and
            // yield break keeps the code below from spawning a second one.
            if (index >= 8)
            {
                GameObject E = GameObject.Instantiate(LoadEGG[0]) as GameObject;

                E.transform.localPosition = Vector3.zero;
                E.transform.localRotation = Quaternion.Euler(0, 180, 0);
                E.transform.localScale = Vector3.one;

                StartCoroutine(LoadNextScene(0));
                yield break;
            }

            GameObject A = GameObject.Instantiate(LoadEGG[index - 2]) as GameObject;

            A.transform.localPosition = Vector3.zero;
            A.transform.localRotation = Quaternion.Euler(0, 180, 0);

            // Scale by index: 2 to 4 keep scale 1, 7 is tipped -90 degrees about X and enlarged to
            // 1.5, and 5 or 6 shrink to 0.75.
            if (index <= 4)
            {
                A.transform.localScale = Vector3.one;
            }
            else if (index == 7)
            {
                A.transform.localRotation = Quaternion.Euler(-90, 180, 0);
                A.transform.localScale = Vector3.one * 1.5f;
            }
            else
            {
                A.transform.localScale = Vector3.one * 0.75f;
            }


            StartCoroutine(LoadNextScene(0));

        }
        else if (index < 8)
        {
            // Stored so the return trip, which arrives with index 0, shows the same prefab; for
            // example 5 stores 5 and spawns LoadEGG[3] at scale 0.75.
            MainMenuControl.Instance.SetPreSceneIndex(index);

            GameObject B = GameObject.Instantiate(LoadEGG[index - 2]) as GameObject;

            B.transform.localPosition = Vector3.zero;
            B.transform.localRotation = Quaternion.Euler(0, 180, 0);

            if (index <= 4)
            {
                B.transform.localScale = Vector3.one;
            }
            else if (index == 7)
            {
                B.transform.localRotation = Quaternion.Euler(-90, 180, 0);
                B.transform.localScale = Vector3.one * 1.5f;
            }
            else
            {
                B.transform.localScale = Vector3.one * 0.75f;
            }


            StartCoroutine(LoadNextScene(index));
        }
        else
        {
            MainMenuControl.Instance.SetPreSceneIndex(index);

            GameObject E = GameObject.Instantiate(LoadEGG[0]) as GameObject;

            E.transform.localPosition = Vector3.zero;
            E.transform.localRotation = Quaternion.Euler(0, 180, 0);
            E.transform.localScale = Vector3.one;

            StartCoroutine(LoadNextScene(index));
        }

    }

    IEnumerator LoadNextScene(int i)
    {
        Debug.Log("start Coroutine");
        float displayProgress = 0;
        float toProgress = 0;
        AsyncOperation asyn = SceneManager.LoadSceneAsync(i);//转跳场景
        asyn.allowSceneActivation = false; //转场景时自动转跳，此时关闭
        // Unity holds progress at 0.9 while activation is off, so this loop ends there; the shown
        // value climbs 0.2 per second, taking at least 4.5 seconds to reach 0.9.
        while (asyn.progress < 0.9f)
        {
            toProgress = asyn.progress;


            // 显示的进度根据当前的加载进度加快速度，直至显示的进度达到资源加载的进度
            while (displayProgress < toProgress)
            {
                displayProgress += Time.deltaTime * 0.2f;
                SetLoadingPercentage(displayProgress );
                yield return new WaitForEndOfFrame();
            }
            yield return null;
        }

        // The final stretch fills from the shown value to 1 at 0.3 per second, about a third of a
        // second from 0.9, before the scene may switch.
        toProgress = 1.0f;
        while (displayProgress < toProgress)
        {
            displayProgress += Time.deltaTime * 0.3f;
            SetLoadingPercentage(displayProgress);
            yield return new WaitForEndOfFrame();
        }

        asyn.allowSceneActivation = true;
    }

    void SetLoadingPercentage(float value)
    {
 
        slider.value = value;
    }
}
