/*
 * A click starts the ScreenshotManager.Save coroutine with the arguments MyScreenshot, Camera and
 * false.
 */
using UnityEngine;

public class Button_ScreenCapture : MonoBehaviour
{
	void Start ()
	{		
	}

    void OnClick()
    {
        TakeScreenShot();
    }

    private void TakeScreenShot()
    {
        //通过携程执行截屏操作
        StartCoroutine(ScreenshotManager.Save("MyScreenshot", "Camera", false));
    }
}
