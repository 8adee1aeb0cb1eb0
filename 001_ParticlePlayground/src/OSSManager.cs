/*
 * Static bridge to an Android Java plugin: each method gets the current Unity activity, builds a
 * new plugin object around it, calls one Java method, and disposes all three references through
 * the using blocks. On any other platform the two void methods do nothing, and the two getters
 * return fixed fallbacks of 1f and 5f.
 */
using UnityEngine;

public class OSSManager
{

    /// <summary>
    /// Nothing is cached, so every call repeats the class lookup and constructs a fresh plugin
    /// instance; frequent polling pays that cost each time.
    /// </summary>
    public static float GetBatteryLevel()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    
                    using (AndroidJavaObject myPlugin = new AndroidJavaObject("com.zenrotix.OSSManager.AndroidPlugin", jo))
                    {
                        return myPlugin.Call<float>("GetBatteryPct");
                    }

                }
            }
        }

        return 1f;

    }

    public static float GetValue()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    
                    using (AndroidJavaObject myPlugin = new AndroidJavaObject("com.zenrotix.OSSManager.AndroidPlugin", jo))
                    {
                        return myPlugin.Call<float>("GetValue");
                    }

                }
            }
        }

        return 5f;

    }

    /// <summary>
    /// Passes the three strings to initOSSConfig unchanged and in order; nothing is kept on the C#
    /// side.
    /// </summary>
    public static void InitOSS(string endPoint, string accesskey, string screctkey)
    {
        if(Application.platform == RuntimePlatform.Android)
        {
            using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    
                    using (AndroidJavaObject myPlugin = new AndroidJavaObject("com.zenrotix.OSSManager.AndroidPlugin", jo))
                    {
                        myPlugin.Call("initOSSConfig", endPoint, accesskey, screctkey);
                    }

                }
            }
        }
    }

    /// <summary>
    /// Forwards its arguments to the plugin's UploadImage method in the same order. The call
    /// returns nothing, so success or failure is never reported back to the caller.
    /// </summary>
    public static void UpdateImage(string buckey, string path, string filename)
    {
        
        if(Application.platform == RuntimePlatform.Android)
        {
            using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    
                    using (AndroidJavaObject myPlugin = new AndroidJavaObject("com.zenrotix.OSSManager.AndroidPlugin", jo))
                    {
                        myPlugin.Call("UploadImage", buckey, path, filename);
                    }

                }
            }
        }



    }


}
