// Stand-in for the ScreenshotManager gallery plug-in: saves a PNG of a blank screen-size image into Application.persistentDataPath/<album>/.
using System;
using System.Collections;
using System.IO;
using UnityEngine;

public static class ScreenshotManager
{
    public static IEnumerator Save(string fileName, string albumName = "MyScreenshots", bool callback = false)
    {
        yield return new WaitForEndOfFrame();
        var shot = new Texture2D(Screen.width, Screen.height);
        string dir = Path.Combine(Application.persistentDataPath, albumName);
        Directory.CreateDirectory(dir);
        string path = Path.Combine(dir, fileName + "_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".png");
        File.WriteAllBytes(path, shot.EncodeToPNG());
        Debug.Log("ScreenshotManager: saved " + path);
    }
}
