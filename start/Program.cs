// The start: does the engine's part for the TV app's first scene (the menu, scene 0). It builds the
// scene's objects as the Unity scene holds them, puts the cloud rows the scene reads into the Bmob
// stand-in, runs frames, takes remote keys from standard input (one KeyCode name a line, e.g.
// DownArrow, Return, Escape) and prints the log. It ends at the end of the input.
using System;
using System.IO;
using System.Collections.Generic;
using cn.bmob.api;
using cn.bmob.io;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

static class Program
{
    const string Bundles = "http://bundles.example/";   // bundle URLs: the stand-in reads ABs/AndroidBundle/<last segment>

    static int Main()
    {
        Host.Reset();
        Host.Echo = true;
        PutCloudRows();
        BuildMenuScene();
        Host.Run(3f);
        string line;
        while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length == 0) continue;
            KeyCode key;
            if (!Enum.TryParse(line.Trim(), out key)) { Console.WriteLine("(not a key name: " + line.Trim() + ")"); continue; }
            Console.WriteLine("> " + key);
            Host.Tap(key);
            Host.Run(0.5f);
            var selected = EventSystem.current == null ? null : EventSystem.current.currentSelectedGameObject;
            Console.WriteLine("(selected: " + (selected == null ? "nothing" : selected.name) + ")");
        }
        Directory.Delete(Application.persistentDataPath, true);
        return 0;
    }

    /// <summary>The rows the product's cloud holds for this app: its settings row and the prices.</summary>
    static void PutCloudRows()
    {
        BmobStore.Insert("DefaultSettingTable", new Dictionary<string, object>
        {
            { "DefaultSettingNum", 1 }, { "ABVersionNum", "1" },
            { "DefaultUnlockles", new[] { "1", "2", "3" } }, { "DefaultUnlockgame", new[] { "1", "2", "3" } },
            { "ABJsonFile", File("aburl") }, { "PushVideoJson", File("pushvideojson") },
            { "UIFile", File("uifile") }, { "VideoJson", File("videojson") },
        });
        BmobStore.Insert("ProductPriceTable", new Dictionary<string, object>
        {
            { "productId", "001" }, { "price_biglift", "198" }, { "price_yolkworld", "30" }, { "price_yolkpark", "30" },
        });
    }

    static BmobFile File(string bundle) { return new BmobFile { filename = bundle, url = Bundles + bundle }; }

    /// <summary>Scene 0: CloudHandle (BmobUnity, CloudHandle), EventSystem, the loading canvas, the menu UI
    /// (MCPrefab with the home-menu handler, disabled until the start-up enables it) and GameManager
    /// (MainMenueObjManager, AndroidQuit, the menu sounds); the notice board is a prefab in its bundle.</summary>
    static void BuildMenuScene()
    {
        var cloud = Root("CloudHandle");
        cloud.AddComponent<BmobUnity>();
        cloud.AddComponent<CloudHandle>().DefaultSettingNumSeted = 1;
        var es = Root("EventSystem").AddComponent<EventSystem>();
        var loading = Root("loadingCanvas");
        Child("loadingText", loading).AddComponent<Text>().gameObject.SetActive(false);

        var menu = Root("MCPrefab");
        menu.AddComponent<FocusHandle>().es = es;
        menu.AddComponent<MainMenueUIHandle>().enabled = false;
        var top = Child("topMainPage", menu);
        var topPage = Child("topPage", top);
        var preview = Btn("videoPreviewBtn", topPage).GetComponent<Button>();
        Btn("yuerjingBtn", topPage);
        var pushed = Child("updateModules", top);
        // Unity's automatic navigation leads Up from the pushed-video row to the preview above it.
        for (int i = 1; i <= 4; i++)
            Btn("preBtn" + i, pushed).GetComponent<Button>().navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnUp = preview };
        Child("downArrowTip", top);
        var main = Child("mainPage", menu);
        var products = Child("productsModules", main);
        foreach (var name in new[] { "atyBtn", "ayxBtn", "asgBtn" }) Btn(name, products);
        Btn("toolkitBtn", Child("menueModules", main));
        var focus = menu.GetComponent<FocusHandle>();
        foreach (var name in new[] { "panel_InAppPurchase", "needActiveTips", "developTips" })
        {
            // A tip's OK hides it and selects again the button that opened it.
            var panel = Child(name, menu);
            Btn(name + "_ok", panel).GetComponent<Button>().onClick.AddListener(() =>
            {
                panel.SetActive(false);
                es.SetSelectedGameObject(focus.tempSelectObj);
            });
            panel.SetActive(false);
        }

        var gm = Root("GameManager");
        var manager = gm.AddComponent<MainMenueObjManager>();
        gm.AddComponent<AndroidQuit>();
        manager.cloudHandle = cloud.GetComponent<CloudHandle>();
        manager.CloudHandleObj = cloud;
        manager.MCPrefab = menu;
        manager.loadingCanvas = loading;
        manager.isAddedSptToTest = true;
        manager.isOpenLogFunction = true;
        manager.str = "";
        manager.NextBtnAudio = gm.AddComponent<AudioSource>();
        manager.NextLevelAudio = gm.AddComponent<AudioSource>();
        manager.LevelPageOpenAudio = gm.AddComponent<AudioSource>();
        manager.BGMAudio = gm.AddComponent<AudioSource>();
        manager.BtnEffectAudio = gm.AddComponent<AudioSource>();

        var board = GameObject.CreateAsset("noticeBoard");
        Asset("noticeImg", board).AddComponent<Image>();
        Asset("noticeBtn", board).AddComponent<Button>();
        Host.Prefabs["noticeBoard"] = board;

        foreach (var root in new[] { cloud, es.gameObject, loading, menu, gm }) root.SetActive(true);
    }

    // Roots are built inactive and woken together at the end, as a scene load does.
    static GameObject Root(string name) { var go = new GameObject(name); go.SetActive(false); return go; }

    static GameObject Child(string name, GameObject parent)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    static GameObject Asset(string name, GameObject prefab)
    {
        var go = GameObject.CreateAsset(name);
        go.transform.SetParent(prefab.transform, false);
        return go;
    }

    /// <summary>A menu button: its image, an overlay image for the picture the JSON gives, explicit navigation.</summary>
    static GameObject Btn(string name, GameObject parent)
    {
        var go = Child(name, parent);
        go.AddComponent<Image>();
        go.AddComponent<Button>().navigation = new Navigation { mode = Navigation.Mode.Explicit };
        Child("img", go).AddComponent<Image>().enabled = false;
        return go;
    }
}
