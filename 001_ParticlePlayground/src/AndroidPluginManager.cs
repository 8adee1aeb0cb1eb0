using UnityEngine;

/// <summary>
/// Static bridge to the native payment plugin. Each call builds a new plugin object bound to the
/// current activity and disposes it after the call. A finished payment is reported back by the
/// plugin to the menu object's PaySuccess(string); nothing is returned here.
/// </summary>
public class AndroidPluginManager
{

    public static void PaySDKLogin()
    {
        CallPlugin("PaySDKLogin");
    }

    public static void SetProductUnity(string productId, string productName, string price)
    {
        CallPlugin("SetProduct", productId, productName, price);
    }

    public static void PayFuncUnity()
    {
        CallPlugin("Pay");
    }

    // Does nothing off Android, where there is no plugin.
    static void CallPlugin(string method, params object[] args)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    using (AndroidJavaObject myPlugin = new AndroidJavaObject("com.zenrotix.AndroidPluginManager.AndroidPlugin", jo))
                    {
                        myPlugin.Call(method, args);
                    }
                }
            }
        }
    }

}
