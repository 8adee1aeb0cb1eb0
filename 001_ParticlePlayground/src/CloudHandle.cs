/*
 * Keeps a Unity client in step with a Bmob cloud backend. Nested BmobTable classes map cloud rows
 * to properties, and the MonoBehaviour queries, creates and updates those rows, copying the
 * results into PlayerPrefs. On the object named CloudHandle, Update runs a startup chain once.
 * CheckDeviceUID fills the local device record. GetDefaultSetting reads the settings row and then
 * calls CheckDeviceInforTabel, which loads this device's row or creates it through AddDeviceInfor.
 * GetProductPrice caches prices. Later calls such as GetVideoPlayTimes, UpdateVideoPlayTimes and
 * SetUserAge need the row's objectId, which those steps save, and several lookups fall back to
 * values cached in PlayerPrefs by an earlier success.
 */
using cn.bmob.api;
using cn.bmob.exception;
using cn.bmob.http;
using cn.bmob.io;
using cn.bmob.json;
using cn.bmob.response;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Component that owns every cloud call. The client comes from a BmobUnity component on the same
/// GameObject, so both must be attached together, or the first query throws a
/// NullReferenceException.
/// </summary>
public class CloudHandle : MonoBehaviour
{



    /// <summary>
    /// Row mapping with score, playerName, cheatMode and sex columns. readFields and write use the
    /// same column keys, so renaming a key on only one side would stop that column from
    /// round-tripping.
    /// </summary>
    public class BmobGameObject : BmobTable
    {
        public BmobGameObject()
        {

        }

        public BmobInt score { get; set; }
        public String playerName { get; set; }
        public BmobBoolean cheatMode { get; set; }
        public String sex { get; set; }

        public override void readFields(BmobInput input)
        {
            // The base call comes first so the columns BmobTable itself declares are read before
            // the custom ones.
            base.readFields(input);
            this.score = input.getInt("score");
            this.cheatMode = input.getBoolean("cheatMode");
            this.playerName = input.getString("playerName");
            this.sex = input.getString("sex");
        }

        public override void write(BmobOutput output, bool all)
        {
            base.write(output, all);
            output.Put("score", this.score);
            output.Put("cheatMode", this.cheatMode);
            output.Put("playerName", this.playerName);
            output.Put("sex", this.sex);
        }

    }

    /// <summary>
    /// objectId of this device's row in DeviceInforTable. It is reloaded from PlayerPrefs before
    /// each update, because only a successful create or find saves it.
    /// </summary>
    String bmobObjectId;
    /// <summary>
    /// PlayerPrefs key under which the row objectId persists between sessions.
    /// </summary>
    String bmobObjectIdStr = "ObjectId";
    /// <summary>
    /// PlayerPrefs key for the device ID. CheckDeviceUID writes it, and instances named
    /// GameCloudHandle read it back every frame.
    /// </summary>
    String deviceUIDStr = "DeviceUID";
    /// <summary>
    /// One row per device, found by uniqueIdentifierID: hardware details, user age, unlock lists
    /// and usage counters. Each counter list holds two-element pairs: the first item is the 1-based
    /// lesson or button number and the second is the running total, so pair n sits at index n-1.
    /// The duration lists keep their totals as strings of hours.
    /// </summary>
    public class DeviceInforData : BmobTable
    {
        public DeviceInforData()
        {

        }
        public String cdKey { get; set; }
        public String uniqueIdentifierID { get; set; }
        public String deviceModel { get; set; }
        public String processType { get; set; }
        public BmobInt processCount { get; set; }
        public BmobInt systemMemorySize { get; set; }
        public BmobInt userAge { get; set; }
        public String graphicsDeviceName { get; set; }
        public List<List<int>> videoPlayList { get; set; }
        public List<List<string>> videoDurList_str { get; set; }
        public List<List<string>> gameDurList_str { get; set; }
        public List<List<int>> gamePlayList { get; set; }
        public List<List<int>> buttonEnterList { get; set; }
        public List<string> unlockList_les { get; set; }
        public List<string> unlockList_game { get; set; }




        /// <summary>
        /// Each list column is read with the element type it is declared with here, so changing a
        /// property's type also means changing the matching getList call.
        /// </summary>
        public override void readFields(BmobInput input)
        {
            base.readFields(input);
            this.cdKey = input.getString("cdKey");
            this.uniqueIdentifierID = input.getString("uniqueIdentifierID");
            this.deviceModel = input.getString("deviceModel");
            this.processType = input.getString("processType");
            this.processCount = input.getInt("processCount");
            this.userAge = input.getInt("userAge");
            this.systemMemorySize = input.getInt("systemMemorySize");
            this.graphicsDeviceName = input.getString("graphicsDeviceName");
            this.videoPlayList = input.getList<List<int>>("videoPlayList");
            this.gamePlayList = input.getList<List<int>>("gamePlayList");
            this.buttonEnterList = input.getList<List<int>>("buttonEnterList");
            this.videoDurList_str = input.getList<List<string>>("videoDurList_str");
            this.gameDurList_str = input.getList<List<string>>("gameDurList_str");
            this.unlockList_les = input.getList<string>("unlockList_les");
            this.unlockList_game = input.getList<string>("unlockList_game");
        }

        /// <summary>
        /// Key names and order mirror readFields; both must list the same columns for a row to
        /// round-trip.
        /// </summary>
        public override void write(BmobOutput output, bool all)
        {
            base.write(output, all);
            output.Put("cdKey", this.cdKey);
            output.Put("uniqueIdentifierID", this.uniqueIdentifierID);
            output.Put("deviceModel", this.deviceModel);
            output.Put("processType", this.processType);
            output.Put("processCount", this.processCount);
            output.Put("userAge", this.userAge);
            output.Put("systemMemorySize", this.systemMemorySize);
            output.Put("graphicsDeviceName", this.graphicsDeviceName);
            output.Put("videoPlayList", this.videoPlayList);
            output.Put("gamePlayList", this.gamePlayList);
            output.Put("buttonEnterList", this.buttonEnterList);
            output.Put("videoDurList_str", this.videoDurList_str);
            output.Put("gameDurList_str", this.gameDurList_str);
            output.Put("unlockList_les", this.unlockList_les);
            output.Put("unlockList_game", this.unlockList_game);
        }




    }


    /// <summary>
    /// Per-lesson row found by lessonNum. The CheckGameTabel methods read its bundle files and
    /// ddGuideModelPath, a plain string used directly as a link.
    /// </summary>
    public class GameTableData : BmobTable
    {
        public GameTableData()
        {

        }

        public String videoPath { get; set; }
        public String ddGuideModelPath { get; set; }
        public BmobInt lessonNum { get; set; }


        public BmobFile windowsBundleFile { get; set; }
        public BmobFile gameScriptBundleFile { get; set; }
        public BmobFile androidBundleFile { get; set; }
        public override void readFields(BmobInput input)
        {
            base.readFields(input);
            this.videoPath = input.getString("videoPath");
            this.ddGuideModelPath = input.getString("ddGuideModelPath");
            this.lessonNum = input.getInt("lessonNum");
            this.windowsBundleFile = input.getFile("windowsBundleFile");
            this.gameScriptBundleFile = input.getFile("gameScriptBundleFile");
            this.androidBundleFile = input.getFile("androidBundleFile");
        }

        public override void write(BmobOutput output, bool all)
        {
            base.write(output, all);
            output.Put("videoPath", this.videoPath);
            output.Put("ddGuideModelPath", this.ddGuideModelPath);
            output.Put("lessonNum", this.lessonNum);
            output.Put("windowsBundleFile", this.windowsBundleFile);
            output.Put("gameScriptBundleFile", this.gameScriptBundleFile);
            output.Put("androidBundleFile", this.androidBundleFile);
        }

    }


    /// <summary>
    /// Shared settings row: default unlock lists, lesson title colours, links to UI, video, menu
    /// and asset-bundle files, and an asset-bundle version string. Several property names differ
    /// from their column keys (bmobDefaultUnlockList_les is DefaultUnlockles, VideoJsonFile is
    /// VideoJson, PushVideoJsonFile is PushVideoJson), so go by the keys in readFields and write
    /// when editing the cloud table.
    /// </summary>
    public class DefaultSettingTableData : BmobTable
    {
        public DefaultSettingTableData()
        {

        }

        public List<String> bmobDefaultUnlockList_les { get; set; }
        public List<String> bmobDefaultUnlockList_game { get; set; }
        public List<List<int>> lessonTitalColor { get; set; }
        public BmobFile UIFile { get; set; }
        public BmobFile VideoJsonFile { get; set; }
        public BmobFile MenueScriptFile { get; set; }
        public BmobFile MenueABFile { get; set; }
        public BmobFile ABJsonFile { get; set; }
        public BmobFile PushVideoJsonFile { get; set; }
        public String ABVersionNum { get; set; }

        public override void readFields(BmobInput input)
        {
            base.readFields(input);
            this.bmobDefaultUnlockList_les = input.getList<String>("DefaultUnlockles");
            this.bmobDefaultUnlockList_game = input.getList<String>("DefaultUnlockgame");
            this.lessonTitalColor = input.getList<List<int>>("LessonTitalColor");
            this.UIFile = input.getFile("UIFile");
            this.VideoJsonFile = input.getFile("VideoJson");
            this.MenueScriptFile = input.getFile("MenueScriptFile");
            this.MenueABFile = input.getFile("MenueABFile");
            this.ABJsonFile = input.getFile("ABJsonFile");
            this.PushVideoJsonFile = input.getFile("PushVideoJson");
            this.ABVersionNum = input.getString("ABVersionNum");
        }

        public override void write(BmobOutput output, bool all)
        {
            base.write(output, all);
            output.Put("DefaultUnlockles", this.bmobDefaultUnlockList_les);
            output.Put("DefaultUnlockgame", this.bmobDefaultUnlockList_game);
            output.Put("LessonTitalColor", this.lessonTitalColor);
            output.Put("UIFile", this.UIFile);
            output.Put("VideoJson", this.VideoJsonFile);
            output.Put("MenueScriptFile", this.MenueScriptFile);
            output.Put("MenueABFile", this.MenueABFile);
            output.Put("ABJsonFile", this.ABJsonFile);
            output.Put("PushVideoJson", this.PushVideoJsonFile);
            output.Put("ABVersionNum", this.ABVersionNum);
        }

    }

    /// <summary>
    /// Static, so every instance of this component shares one client reference. Each Awake
    /// overwrites it with its own GameObject's BmobUnity component.
    /// </summary>
    private static BmobUnity Bmob;

    /// <summary>
    /// Value matched against uniqueIdentifierID in every device-row query. It stays unset until
    /// CheckDeviceUID runs, or until Update copies it from PlayerPrefs on a GameCloudHandle object.
    /// </summary>
    String deviceUID;
    /// <summary>
    /// PlayerPrefs keys holding the unlocked lesson and game numbers as comma-separated text, for
    /// example "1,2,3,4,5,6".
    /// </summary>
    String unlockLesListToStr_name = "unlockLesListToStr";
    String unlockGameListToStr_name = "unlockGameListToStr";
    /// <summary>
    /// PlayerPrefs key for the user's age, read when the device row is created.
    /// </summary>
    String userAgeStr = "UserAge";
    /// <summary>
    /// Download links set by the CheckGameTabel methods. They are public so other components can
    /// read them after the asynchronous query finishes; an empty value means no link was found.
    /// </summary>
    public string androidBundleFileUrl = string.Empty;
    public string gameScriptBundleFileUrl = string.Empty;
    public string ddGuideModelBundleFileUrl = string.Empty;
    /// <summary>
    /// PlayerPrefs keys for the script and guide-model links. Unlike the Android bundle key, they
    /// are not per lesson, so looking up a later lesson overwrites an earlier lesson's cached link.
    /// </summary>
    String gameScriptBFUrlStr = "GameScriptBundleFileUrl";
    String ddGuideModelBFUrlStr = "DdGuideModelBundleFileUrl";
    String newABVersionNumStr = "newABVersionNum";
    /// <summary>
    /// Set by GetDefaultSetting and GetABURLJsonStr from the settings row, or from PlayerPrefs when
    /// the query fails or finds nothing.
    /// </summary>
    public string UIFileUrl = string.Empty;
    public string newABVersionNum = string.Empty;
    
    public string MenueScriptFileUrl = string.Empty;
    public string MenueABFileUrl = string.Empty;
    public string ABJsonFileUrl = string.Empty;
    public string PushVideoJsonUrl = string.Empty;
    /// <summary>
    /// Chooses which DefaultSettingTable row both settings queries read, by matching the
    /// DefaultSettingNum column. It is a public int, so it is set in the Inspector and is 0 if left
    /// unset.
    /// </summary>
    public int DefaultSettingNumSeted;
    public GameObject MCPrefab;

    /// <summary>
    /// PlayerPrefs keys under which the settings links are cached for offline fallback.
    /// </summary>
    String UIFileUrlStr = "UIFileUrl";
    String ABJsonFileUrlStr = "ABJsonFileUrl";
    String PushVideoJsonUrlStr = "PushVideoJsonUrl";

    /// <summary>
    /// Link to the video JSON file, set alongside UIFileUrl by GetDefaultSetting.
    /// </summary>
    public string videoJsonFileUrl = string.Empty;
    String videoJsonFileUrlStr = "VideoJsonFileUrl";
    static String videoTableName = "VideoTable";
    static String deviceInforTableName = "DeviceInforTable";
    /// <summary>
    /// Cloud table names passed to Find, Create and Update; CheckGameTabel reads gameTableName and
    /// CheckGameTabel_new reads newGameTableName.
    /// </summary>
    static String gameTableName = "GameTable";
    static String newGameTableName = "NewGameTable";
    static String cdKeyInput = "cdkeyInput";

    String isGameOutedStr = "IsGameOuted";

    /// <summary>
    /// Starts empty; CheckDeviceUID copies its current value into the device record's cdKey.
    /// </summary>
    String codeFinal = string.Empty;
    /// <summary>
    /// How many counter pairs AddDeviceInfor seeds (50 lessons, 20 buttons); lessonCount also
    /// bounds the ids the play-time updates accept.
    /// </summary>
    private int lessonCount = 50, buttonCount = 20;

    /// <summary>
    /// Guards Update so the startup chain runs on the first frame only.
    /// </summary>
    private bool isGetAge = false;

    /// <summary>
    /// Scene load started by Loading, kept in a field so the coroutine can yield it.
    /// </summary>
    AsyncOperation op;

    public Text t1;
    DateTime startTime, nowTime;
    TimeSpan tempTime;

    // Use this for initialization

    void Awake()
    {
        // Seeds both unlock strings with lessons 1 to 6 on first run. GetString returns an empty
        // string for a missing key. Only the game key is checked, because the two are always
        // written together here.
        if (PlayerPrefs.GetString(unlockGameListToStr_name) == string.Empty)
        {
            PlayerPrefs.SetString(unlockGameListToStr_name, "1,2,3,4,5,6");
            PlayerPrefs.SetString(unlockLesListToStr_name, "1,2,3,4,5,6");
        }
        // Update's startup chain and the other query methods use this reference, so the BmobUnity
        // component must sit on this GameObject.
        Bmob = gameObject.GetComponent<BmobUnity>();
    }
    void Start()
    {
        startTime = DateTime.Now;
    }
    // Update is called once per frame
    void Update()
    {
        // The GameObject's name chooses the behaviour. A GameCloudHandle copy only re-reads, every
        // frame, the device ID saved by the CloudHandle copy, so its queries match the same row.
        if (this.gameObject.name == "GameCloudHandle")
        {
            deviceUID = PlayerPrefs.GetString(deviceUIDStr);
        }

        else if (this.gameObject.name == "CloudHandle")
        {

            // Runs once, and the order matters. CheckDeviceUID sets deviceUID before
            // GetDefaultSetting's callback calls CheckDeviceInforTabel, which queries by that ID.
            // The settings row is also read first, so a newly created device row starts with the
            // server's default unlock lists.
            if (!isGetAge)
            {
                print("age:" + PlayerPrefs.GetInt(userAgeStr));
                isGetAge = true;
                CheckDeviceUID();
                GetDefaultSetting();
                GetProductPrice();
            }
        }
    }
    /// <summary>
    /// Price row found by productId. All 16 prices are kept as strings, and GetProductPrice copies
    /// them into PlayerPrefs under the same keys as their columns.
    /// </summary>
    public class ProductPriceTable : BmobTable
    {

        public ProductPriceTable()
        {

        }
        public string productId { get; set; }
        public string price_yolkworld { get; set; }
        public string price_yolkpark { get; set; }
        public string price_biglift { get; set; }
        public string price_webcam_0 { get; set; }
        public string price_webcam_1 { get; set; }
        public string price_handict_0 { get; set; }
        public string price_handict_1 { get; set; }
        public string price_handict_2 { get; set; }
        public string price_handict_3 { get; set; }
        public string price_handict_4 { get; set; }
        public string price_handict_5 { get; set; }
        public string price_handict_6 { get; set; }
        public string price_handict_7 { get; set; }
        public string price_handict_8 { get; set; }
        public string price_handict_9 { get; set; }
        public string price_handict_10 { get; set; }
        public override void readFields(BmobInput input)
        {
            base.readFields(input);
            this.productId = input.getString("productId");
            this.price_yolkworld = input.getString("price_yolkworld");
            this.price_yolkpark = input.getString("price_yolkpark");
            this.price_biglift = input.getString("price_biglift");
            this.price_webcam_0 = input.getString("price_webcam_0");
            this.price_webcam_1 = input.getString("price_webcam_1");
            this.price_handict_0 = input.getString("price_handict_0");
            this.price_handict_1 = input.getString("price_handict_1");
            this.price_handict_2 = input.getString("price_handict_2");
            this.price_handict_3 = input.getString("price_handict_3");
            this.price_handict_4 = input.getString("price_handict_4");
            this.price_handict_5 = input.getString("price_handict_5");
            this.price_handict_6 = input.getString("price_handict_6");
            this.price_handict_7 = input.getString("price_handict_7");
            this.price_handict_8 = input.getString("price_handict_8");
            this.price_handict_9 = input.getString("price_handict_9");
            this.price_handict_10 = input.getString("price_handict_10");
        }

        public override void write(BmobOutput output, bool all)
        {
            base.write(output, all);
            output.Put("productId", this.productId);
            output.Put("price_yolkworld", this.price_yolkworld);
            output.Put("price_yolkpark", this.price_yolkpark);
            output.Put("price_biglift", this.price_biglift);
            output.Put("price_webcam_0", this.price_webcam_0);
            output.Put("price_webcam_1", this.price_webcam_1);
            output.Put("price_handict_0", this.price_handict_0);
            output.Put("price_handict_1", this.price_handict_1);
            output.Put("price_handict_2", this.price_handict_2);
            output.Put("price_handict_3", this.price_handict_3);
            output.Put("price_handict_4", this.price_handict_4);
            output.Put("price_handict_5", this.price_handict_5);
            output.Put("price_handict_6", this.price_handict_6);
            output.Put("price_handict_7", this.price_handict_7);
            output.Put("price_handict_8", this.price_handict_8);
            output.Put("price_handict_9", this.price_handict_9);
            output.Put("price_handict_10", this.price_handict_10);
        }
    }
    /// <summary>
    /// Turns any object into debug JSON through the Bmob JSON adapter, for logging.
    /// </summary>
    String toString(System.Object obj)
    {
        return JsonAdapter.JSON.ToDebugJsonString(obj);
    }

    /// <summary>
    /// Fills the shared deviceInfordata with hardware details from SystemInfo and records the
    /// device's unique identifier, both in deviceUID and in PlayerPrefs. Nothing is sent to the
    /// cloud here; AddDeviceInfor uploads the record later, and only when no row exists for this
    /// device.
    /// </summary>
    void CheckDeviceUID()
    {

        // Restores the objectId saved in an earlier session; it is empty on first run.
        bmobObjectId = PlayerPrefs.GetString(bmobObjectIdStr);

        deviceInfordata.cdKey = codeFinal;
        deviceInfordata.uniqueIdentifierID = SystemInfo.deviceUniqueIdentifier;
        deviceInfordata.deviceModel = SystemInfo.deviceModel;
        deviceInfordata.processType = SystemInfo.processorType;
        deviceInfordata.processCount = SystemInfo.processorCount;
        deviceInfordata.systemMemorySize = SystemInfo.systemMemorySize;
        deviceInfordata.graphicsDeviceName = SystemInfo.graphicsDeviceName;
        deviceUID = SystemInfo.deviceUniqueIdentifier;
        PlayerPrefs.SetString(deviceUIDStr, deviceUID);
    }

    /// <summary>
    /// Creates this device's row. It seeds zeroed counters, takes the current default unlock lists,
    /// writes them to PlayerPrefs as text, reads the stored age and then calls Create. Only a
    /// successful create saves the objectId; until then SetUserAge and the play-time updates return
    /// early.
    /// </summary>
    void AddDeviceInfor()
    {
        deviceInfordata.videoPlayList = new List<List<int>>();

        // Pairs run from [1,0] to [50,0]. UpdateVideoPlayTimes relies on pair n being at index
        // n-1.
        for (int i = 1; i <= lessonCount; i++)
        {
            List<int> list = new List<int>();
            list.Add(i);
            list.Add(0);
            deviceInfordata.videoPlayList.Add(list);
        }

        // Durations start as the string "0" and are later parsed as float hours.
        deviceInfordata.videoDurList_str = new List<List<string>>();

        for (int i = 1; i <= lessonCount; i++)
        {
            List<string> list = new List<string>();
            list.Add(i.ToString());
            list.Add("0");
            deviceInfordata.videoDurList_str.Add(list);
        }

        deviceInfordata.gamePlayList = new List<List<int>>();

        for (int i = 1; i <= lessonCount; i++)
        {
            List<int> list = new List<int>();
            list.Add(i);
            list.Add(0);
            deviceInfordata.gamePlayList.Add(list);
        }

        deviceInfordata.gameDurList_str = new List<List<string>>();

        for (int i = 1; i <= lessonCount; i++)
        {
            List<string> list = new List<string>();
            list.Add(i.ToString());
            list.Add("0");
            deviceInfordata.gameDurList_str.Add(list);
        }

        // Button counters use buttonCount, which gives 20 pairs.
        deviceInfordata.buttonEnterList = new List<List<int>>();

        for (int i = 1; i <= buttonCount; i++)
        {
            List<int> list = new List<int>();
            list.Add(i);
            list.Add(0);
            deviceInfordata.buttonEnterList.Add(list);
        }

        // These assignments share the default List objects instead of copying them, so the record,
        // the get lists and the defaults all refer to the same instances.
        deviceInfordata.unlockList_les = defaultUnlockList_les;
        deviceInfordata.unlockList_game = defaultUnlockList_game;

        getUnlockList_les = defaultUnlockList_les;
        getUnlockList_game = defaultUnlockList_game;
        // Joins the numbers with commas, with no comma before the first item: ["1","2","7"] is
        // appended as "1,2,7".
        for (int j = 0; j < getUnlockList_les.Count; j++)
        {
            if (j == 0)
            {
                unlockLesListToStr += getUnlockList_les[j];
            }
            else
            {
                unlockLesListToStr += "," + getUnlockList_les[j];
            }
        }

        for (int k = 0; k < getUnlockList_game.Count; k++)
        {
            if (k == 0)
            {
                unlockGameListToStr += getUnlockList_game[k];
            }
            else
            {
                unlockGameListToStr += "," + getUnlockList_game[k];
            }
        }

        PlayerPrefs.SetString(unlockGameListToStr_name, unlockGameListToStr);
        PlayerPrefs.SetString(unlockLesListToStr_name, unlockLesListToStr);


        // GetInt returns 0 when no age has been saved.
        deviceInfordata.userAge = PlayerPrefs.GetInt(userAgeStr);

        // Create runs asynchronously. An error is ignored and bmobObjectId keeps its previous
        // value.
        Bmob.Create(deviceInforTableName, deviceInfordata, (resp, exception) =>
        {
            if (exception != null)
            {
                // 如果抛出异常，说明添加出现问题
                return;
            }
            bmobObjectId = resp.objectId;
            PlayerPrefs.SetString(bmobObjectIdStr, bmobObjectId);
        });


    }

    /// <summary>
    /// Loads this device's row and caches its video counters and durations in getVideoPlayList and
    /// getVideoDurList_str, along with its objectId. The update methods return early while those
    /// caches are empty, so this call must finish first. An error or a missing row leaves the
    /// caches as they were.
    /// </summary>
    public void GetVideoPlayTimes()
    {
        BmobQuery bq = new BmobQuery();
        bq.WhereEqualTo("uniqueIdentifierID", deviceUID);
        Bmob.Find<DeviceInforData>(deviceInforTableName, bq, (resp, exception) =>
        {
            if (exception != null)
            {
                return;
            }
            List<DeviceInforData> user = resp.results;
            if (user.Count == 0)
            {
                return;
            }
            // If several rows share the device ID, only the first match is used.
            getVideoPlayList = user[0].videoPlayList;
            getVideoDurList_str = user[0].videoDurList_str;
            bmobObjectId = user[0].objectId;
            PlayerPrefs.SetString(bmobObjectIdStr, bmobObjectId);
        });
    }

    /// <summary>
    /// Adds one play and the given playing time to lesson id's counters, then pushes both lists to
    /// the device row. objArray[0] must be a boxed int and objArray[1] a boxed TimeSpan, or the
    /// casts throw InvalidCastException. An id outside 1..lessonCount changes nothing, but the
    /// unchanged lists are still sent.
    /// </summary>
    public void UpdateVideoPlayTimes(object[] objArray)
    {

        int id = (int)objArray[0];
        TimeSpan tPlayTime = (TimeSpan)objArray[1];
        bmobObjectId = PlayerPrefs.GetString(bmobObjectIdStr);
        // Needs a saved objectId and the caches from GetVideoPlayTimes; without them it does
        // nothing.
        if (bmobObjectId == string.Empty || getVideoPlayList.Count == 0 || getVideoDurList_str.Count == 0)
        {
            return;
        }
        DeviceInforData sampleGameObject = new DeviceInforData();
        // The record points at the cached list itself, so replacing a pair also changes
        // getVideoPlayList. Repeated calls therefore keep counting up from the new total without
        // fetching again.
        sampleGameObject.videoPlayList = getVideoPlayList;
        for (int i = 1; i <= lessonCount; i++)
        {
            if (i == id)
            {
                List<int> slist = new List<int>();
                slist.Add(id);
                // Example: id 3 with the pair [3,4] becomes [3,5].
                slist.Add(sampleGameObject.videoPlayList[i - 1][1] + 1);
                sampleGameObject.videoPlayList[i - 1] = slist;
            }

        }
        sampleGameObject.videoDurList_str = getVideoDurList_str;
        for (int i = 1; i <= lessonCount; i++)
        {
            if (i == id)
            {

                List<string> slist = new List<string>();
                slist.Add(id.ToString());
                // Adds the play time in hours, rounded to three decimals: a stored "1.25" plus a
                // 30-minute session gives 1.25 + 0.5 = "1.75". float.Parse and ToString use the
                // current culture, so the stored text follows the device's decimal separator.
                slist.Add((float.Parse(sampleGameObject.videoDurList_str[i - 1][1]) + (float)System.Math.Round(tPlayTime.TotalHours, 3)).ToString());
                sampleGameObject.videoDurList_str[i - 1] = slist;
            }

        }
        // Only the row with this objectId is updated. A failure is ignored, and the local caches
        // keep the new values already written into them.
        Bmob.Update(deviceInforTableName, bmobObjectId, sampleGameObject, (resp, exception) =>
        {
            if (exception != null)
            {
                // 如果抛出异常，说明添加出现问题
                return;
            }
        });

    }

    /// <summary>
    /// Writes the age to the device row, and does nothing when no objectId has been saved yet. The
    /// UserAge key in PlayerPrefs is not changed here.
    /// </summary>
    public void SetUserAge(int age)
    {
        bmobObjectId = PlayerPrefs.GetString(bmobObjectIdStr);
        if (bmobObjectId == string.Empty)
        {
            return;
        }
        DeviceInforData sampleGameObject = new DeviceInforData();
        sampleGameObject.userAge = age;
        Bmob.Update(deviceInforTableName, bmobObjectId, sampleGameObject, (resp, exception) =>
        {
            if (exception != null)
            {
                // 如果抛出异常，说明添加出现问题
                return;
            }
        });
    }

    /// <summary>
    /// Same counter update as UpdateVideoPlayTimes, but every path ends by loading scene 1: when
    /// the guard fails, and after the update's callback whether the update succeeded or not. The
    /// print calls trace how far the method got.
    /// </summary>
    public void UpdateVideoPlayTimesToGameMode(object[] objArray)
    {
        print("UpdateVideoPlayTimesToGameMode  1111111111111111111111" + objArray[0] + "    " + objArray[1]);
        int id = (int)objArray[0];
        print("UpdateVideoPlayTimesToGameMode  11111111112222222");
        TimeSpan tPlayTime = (TimeSpan)objArray[1];

        print("UpdateVideoPlayTimesToGameMode  1111111113333333333");
        bmobObjectId = PlayerPrefs.GetString(bmobObjectIdStr);

        print("UpdateVideoPlayTimesToGameMode  111111111111144444444444");
        if (bmobObjectId == string.Empty || getVideoPlayList.Count == 0 || getVideoDurList_str.Count == 0)
        {
            print("UpdateVideoPlayTimesToGameMode  2222222222222222222");
            // Skips the upload but still moves on to scene 1.
            StartCoroutine(Loading(1));
            return;
        }
        DeviceInforData sampleGameObject = new DeviceInforData();
        print("UpdateVideoPlayTimesToGameMode  33333333333333333");
        sampleGameObject.videoPlayList = getVideoPlayList;
        for (int i = 1; i <= lessonCount; i++)
        {
            if (i == id)
            {
                List<int> slist = new List<int>();
                slist.Add(id);
                slist.Add(sampleGameObject.videoPlayList[i - 1][1] + 1);
                sampleGameObject.videoPlayList[i - 1] = slist;
            }

        }
        print("UpdateVideoPlayTimesToGameMode  44444444444444444");
        sampleGameObject.videoDurList_str = getVideoDurList_str;
        print("UpdateVideoPlayTimesToGameMode  4444444445555555555");
        for (int i = 1; i <= lessonCount; i++)
        {
            if (i == id)
            {

                List<string> slist = new List<string>();
                slist.Add(id.ToString());
                slist.Add((float.Parse(sampleGameObject.videoDurList_str[i - 1][1]) + (float)System.Math.Round(tPlayTime.TotalHours, 3)).ToString());
                sampleGameObject.videoDurList_str[i - 1] = slist;
            }
            print("UpdateVideoPlayTimesToGameMode  4444444446666666");
        }
        print("UpdateVideoPlayTimesToGameMode  55555555555555555");
        Bmob.Update(deviceInforTableName, bmobObjectId, sampleGameObject, (resp, exception) =>
        {
            print("UpdateVideoPlayTimesToGameMode  6666666666666");
            if (exception != null)
            {
                // 如果抛出异常，说明添加出现问题
                print("UpdateVideoPlayTimesToGameMode  7777777777777");
                // The scene still changes when the update fails.
                StartCoroutine(Loading(1));

                return;
            }
            print("UpdateVideoPlayTimesToGameMode  8888888888888888888");
            StartCoroutine(Loading(1));
        });
    }

    /// <summary>
    /// Finds this device's row by deviceUID and decides the unlock lists. On a query error it uses
    /// the default lists and creates nothing. With no match it uses the defaults and creates the
    /// row through AddDeviceInfor. With a match it saves the objectId, takes the row's own unlock
    /// lists and writes them to PlayerPrefs as comma-separated text.
    /// </summary>
    void CheckDeviceInforTabel()
    {
        BmobQuery bq = new BmobQuery();
        bq.WhereEqualTo("uniqueIdentifierID", deviceUID);
        Bmob.Find<DeviceInforData>(deviceInforTableName, bq, (resp, exception) =>
        {
            if (exception != null)
            {
                //如果抛出异常，说明查询出现问题
                getUnlockList_les = defaultUnlockList_les;
                getUnlockList_game = defaultUnlockList_game;
                // Seeds lessons 1 to 6 only when nothing was ever stored, so unlocks saved in an
                // earlier run survive a failed query.
                if (PlayerPrefs.GetString(unlockGameListToStr_name) == string.Empty)
                {
                    PlayerPrefs.SetString(unlockGameListToStr_name, "1,2,3,4,5,6");
                    PlayerPrefs.SetString(unlockLesListToStr_name, "1,2,3,4,5,6");
                }
                return;
            }

            if (resp.results.Count == 0)
            {
                getUnlockList_les = defaultUnlockList_les;
                getUnlockList_game = defaultUnlockList_game;
                if (PlayerPrefs.GetString(unlockGameListToStr_name) == string.Empty)
                {
                    PlayerPrefs.SetString(unlockGameListToStr_name, "1,2,3,4,5,6");
                    PlayerPrefs.SetString(unlockLesListToStr_name, "1,2,3,4,5,6");
                }
                // No row yet, so one is created. AddDeviceInfor writes the default lists to
                // PlayerPrefs, replacing the values just seeded.
                AddDeviceInfor();
                return;
            }

            List<DeviceInforData> user = resp.results;
            int userCount = user.Count;
            // Only the first match is used; its objectId is the one later updates target.
            bmobObjectId = user[0].objectId;
            PlayerPrefs.SetString(bmobObjectIdStr, bmobObjectId);

            if (userCount == 0)
            {
                AddDeviceInfor();
            }
            else
            {
                getUnlockList_les = user[0].unlockList_les;
                getUnlockList_game = user[0].unlockList_game;

                // Same comma join as in AddDeviceInfor, applied to the row's lists.
                for (int j = 0; j < getUnlockList_les.Count; j++)
                {
                    if (j == 0)
                    {
                        unlockLesListToStr += getUnlockList_les[j];
                    }
                    else
                    {
                        unlockLesListToStr += "," + getUnlockList_les[j];
                    }
                }

                for (int k = 0; k < getUnlockList_game.Count; k++)
                {
                    if (k == 0)
                    {
                        unlockGameListToStr += getUnlockList_game[k];
                    }
                    else
                    {
                        unlockGameListToStr += "," + getUnlockList_game[k];
                    }
                }

                PlayerPrefs.SetString(unlockGameListToStr_name, unlockGameListToStr);
                PlayerPrefs.SetString(unlockLesListToStr_name, unlockLesListToStr);
            }


        });
    }

    /// <summary>
    /// Looks up lesson lesNum in GameTable and sets the three public download links. Links are
    /// cached in PlayerPrefs: the Android link per lesson (lesson 7 uses the key
    /// "game7androidBFUrlStr"), the script and guide links under one key each. On a query error
    /// with no cached Android link for the lesson, it shows a message in the messageText object;
    /// otherwise it restores the cached links.
    /// </summary>
    public void CheckGameTabel(int lesNum)
    {

        // Takes the client from this GameObject, replacing whatever another instance's Awake
        // stored in the static field.
        Bmob = gameObject.GetComponent<BmobUnity>();
        BmobQuery bq = new BmobQuery();
        bq.WhereEqualTo("lessonNum", lesNum);
        Bmob.Find<GameTableData>(gameTableName, bq, (resp, exception) =>
        {
            if (exception != null)
            {
                if (PlayerPrefs.GetString("game" + lesNum + "androidBFUrlStr") == string.Empty)
                {
                    // GameObject.Find needs an active GameObject named messageText with a Text
                    // component; otherwise this line throws.
                    GameObject.Find("messageText").GetComponent<Text>().text = "网络连接失败！";
                }
                else
                {
                    androidBundleFileUrl = PlayerPrefs.GetString("game" + lesNum + "androidBFUrlStr");

                    gameScriptBundleFileUrl = PlayerPrefs.GetString(gameScriptBFUrlStr);

                    ddGuideModelBundleFileUrl = PlayerPrefs.GetString(ddGuideModelBFUrlStr);
                }
                return;
            }
            // With no row for the lesson, the links come from the cache without a check, so they
            // can end up empty.
            if (resp.results.Count == 0)
            {
                androidBundleFileUrl = PlayerPrefs.GetString("game" + lesNum + "androidBFUrlStr");

                gameScriptBundleFileUrl = PlayerPrefs.GetString(gameScriptBFUrlStr);

                ddGuideModelBundleFileUrl = PlayerPrefs.GetString(ddGuideModelBFUrlStr);
                return;
            }
            List<GameTableData> user = resp.results;
            // Each link is replaced only when the row has that field; otherwise the field keeps
            // the value it held before this call.
            if (user[0].androidBundleFile != null)
            {

                androidBundleFileUrl = user[0].androidBundleFile.url;

                PlayerPrefs.SetString("game" + lesNum + "androidBFUrlStr", androidBundleFileUrl);
            }
            if (user[0].gameScriptBundleFile != null)
            {
                gameScriptBundleFileUrl = user[0].gameScriptBundleFile.url;
                PlayerPrefs.SetString(gameScriptBFUrlStr, gameScriptBundleFileUrl);
            }
            if (user[0].ddGuideModelPath != null)
            {
                ddGuideModelBundleFileUrl = user[0].ddGuideModelPath;
                PlayerPrefs.SetString(ddGuideModelBFUrlStr, ddGuideModelBundleFileUrl);
            }

            // If any link is still empty after the merge, an error message is shown in
            // messageText.
            if (androidBundleFileUrl == string.Empty || gameScriptBundleFileUrl == string.Empty || ddGuideModelBundleFileUrl == string.Empty)
            {

                GameObject.Find("messageText").GetComponent<Text>().text = "网络错误！";
            }


        });
    }

    /// <summary>
    /// Same as CheckGameTabel, but reads NewGameTable. It uses the same PlayerPrefs keys, so links
    /// cached by either method are what the other restores when offline.
    /// </summary>
    public void CheckGameTabel_new(int lesNum)
    {

        Bmob = gameObject.GetComponent<BmobUnity>();
        BmobQuery bq = new BmobQuery();
        bq.WhereEqualTo("lessonNum", lesNum);
        Bmob.Find<GameTableData>(newGameTableName, bq, (resp, exception) =>
        {
            if (exception != null)
            {
                if (PlayerPrefs.GetString("game" + lesNum + "androidBFUrlStr") == string.Empty)
                {
                    GameObject.Find("messageText").GetComponent<Text>().text = "网络连接失败！";
                }
                else
                {
                    androidBundleFileUrl = PlayerPrefs.GetString("game" + lesNum + "androidBFUrlStr");

                    gameScriptBundleFileUrl = PlayerPrefs.GetString(gameScriptBFUrlStr);

                    ddGuideModelBundleFileUrl = PlayerPrefs.GetString(ddGuideModelBFUrlStr);
                }
                return;
            }
            if (resp.results.Count == 0)
            {
                androidBundleFileUrl = PlayerPrefs.GetString("game" + lesNum + "androidBFUrlStr");

                gameScriptBundleFileUrl = PlayerPrefs.GetString(gameScriptBFUrlStr);

                ddGuideModelBundleFileUrl = PlayerPrefs.GetString(ddGuideModelBFUrlStr);
                return;
            }
            List<GameTableData> user = resp.results;
            if (user[0].androidBundleFile != null)
            {

                androidBundleFileUrl = user[0].androidBundleFile.url;

                PlayerPrefs.SetString("game" + lesNum + "androidBFUrlStr", androidBundleFileUrl);
            }
            if (user[0].gameScriptBundleFile != null)
            {
                gameScriptBundleFileUrl = user[0].gameScriptBundleFile.url;
                PlayerPrefs.SetString(gameScriptBFUrlStr, gameScriptBundleFileUrl);
            }
            if (user[0].ddGuideModelPath != null)
            {
                ddGuideModelBundleFileUrl = user[0].ddGuideModelPath;
                PlayerPrefs.SetString(ddGuideModelBFUrlStr, ddGuideModelBundleFileUrl);
            }

            if (androidBundleFileUrl == string.Empty || gameScriptBundleFileUrl == string.Empty || ddGuideModelBundleFileUrl == string.Empty)
            {

                GameObject.Find("messageText").GetComponent<Text>().text = "网络错误！";
            }


        });


    }

    /// <summary>
    /// Comma-joined unlock numbers built by AddDeviceInfor and CheckDeviceInforTabel before they
    /// are saved to PlayerPrefs; each join appends to the current text.
    /// </summary>
    String unlockLesListToStr = string.Empty;
    String unlockGameListToStr = string.Empty;
    public List<List<int>> lessonTitalColorList = new List<List<int>>();
    List<String> getUnlockList_les = new List<string>();
    /// <summary>
    /// Built-in unlock defaults, lessons and games 1 to 6, which match the seed strings in Awake.
    /// GetDefaultSetting replaces them with the server's lists when its query finds a row.
    /// </summary>
    List<String> defaultUnlockList_les = new List<string>() { "1", "2", "3", "4", "5", "6" };
    List<String> getUnlockList_game = new List<string>();
    List<String> defaultUnlockList_game = new List<string>() { "1", "2", "3", "4", "5", "6" };
    /// <summary>
    /// Caches filled by GetVideoPlayTimes and changed in place by the play-time updates.
    /// </summary>
    List<List<int>> getVideoPlayList = new List<List<int>>();
    List<List<string>> getVideoDurList_str = new List<List<string>>();
    List<List<string>> getGameDurList_str = new List<List<string>>();
    List<List<int>> getGamePlayList = new List<List<int>>();
    List<List<int>> getButtonEnterList = new List<List<int>>();
    /// <summary>
    /// Record assembled by CheckDeviceUID, then completed and uploaded by AddDeviceInfor. The
    /// update methods build fresh records instead of using it.
    /// </summary>
    DeviceInforData deviceInfordata = new DeviceInforData();
    GameTableData gameTableDate = new GameTableData();
    DefaultSettingTableData defaultSettingTableData = new DefaultSettingTableData();
    /// <summary>
    /// Reads the DefaultSettingTable row chosen by DefaultSettingNumSeted, taking its default
    /// unlock lists and the UI and video JSON links. On an error or with no row, the links come
    /// from PlayerPrefs and the built-in defaults stay. In each of these outcomes it then calls
    /// CheckDeviceInforTabel, so the device check runs only after the defaults are settled.
    /// </summary>
    public void GetDefaultSetting()
    {

        BmobQuery bq = new BmobQuery();
        bq.WhereEqualTo("DefaultSettingNum", DefaultSettingNumSeted);
        Bmob.Find<DefaultSettingTableData>("DefaultSettingTable", bq, (resp, exception) =>
        {
            if (exception != null)
            {
                //如果抛出异常，说明查询出现问题
                UIFileUrl = PlayerPrefs.GetString(UIFileUrlStr);
                videoJsonFileUrl = PlayerPrefs.GetString(videoJsonFileUrlStr);
                CheckDeviceInforTabel();
                return;
            }

            if (resp.results.Count == 0)
            {
                UIFileUrl = PlayerPrefs.GetString(UIFileUrlStr);
                videoJsonFileUrl = PlayerPrefs.GetString(videoJsonFileUrlStr);
                CheckDeviceInforTabel();
                return;
            }

            List<DefaultSettingTableData> user = resp.results;
            int userCount = user.Count;
            if (userCount == 0)
            {
                print("查询失败");
                UIFileUrl = PlayerPrefs.GetString(UIFileUrlStr);
                videoJsonFileUrl = PlayerPrefs.GetString(videoJsonFileUrlStr);
                return;
            }
            else
            {
                // The defaults are replaced before CheckDeviceInforTabel runs, so a device row
                // created in that call starts with the server's unlock lists.
                defaultUnlockList_game = user[0].bmobDefaultUnlockList_game;
                defaultUnlockList_les = user[0].bmobDefaultUnlockList_les;
                // The menu (MainMenueHandle) reads its lesson titles and video list from these two files.
                if (user[0].UIFile != null)
                {
                    // A link is cached only when the row has that file, so an empty column leaves
                    // the link cached earlier in PlayerPrefs.
                    UIFileUrl = user[0].UIFile.url;
                    PlayerPrefs.SetString(UIFileUrlStr, UIFileUrl);
                }
                if (user[0].VideoJsonFile != null)
                {
                    videoJsonFileUrl = user[0].VideoJsonFile.url;
                    PlayerPrefs.SetString(videoJsonFileUrlStr, videoJsonFileUrl);
                }
                CheckDeviceInforTabel();

            }


        });
    }

    /// <summary>
    /// Reads the same settings row for the asset-bundle version, the asset-bundle JSON link and the
    /// push-video JSON link, caching all three in PlayerPrefs. On an error or with no row, only the
    /// version and the asset-bundle JSON link are restored from the cache; PushVideoJsonUrl keeps
    /// its current value.
    /// </summary>
    public void GetABURLJsonStr()
    {
        BmobQuery bq = new BmobQuery();
        bq.WhereEqualTo("DefaultSettingNum", DefaultSettingNumSeted);
        print(DefaultSettingNumSeted);
        Bmob.Find<DefaultSettingTableData>("DefaultSettingTable", bq, (resp, exception) =>
        {
            if (exception != null)
            {
                print("查询失败");
                newABVersionNum = PlayerPrefs.GetString(newABVersionNumStr);
                ABJsonFileUrl = PlayerPrefs.GetString(ABJsonFileUrlStr);
                return;
            }

            if (resp.results.Count == 0)
            {

                print("查询失败");
                newABVersionNum = PlayerPrefs.GetString(newABVersionNumStr);
                ABJsonFileUrl = PlayerPrefs.GetString(ABJsonFileUrlStr);
                return;
            }

            List<DefaultSettingTableData> user = resp.results;
            int userCount = user.Count;
            if (userCount == 0)
            {
                print("查询失败");
                newABVersionNum = PlayerPrefs.GetString(newABVersionNumStr);
                ABJsonFileUrl = PlayerPrefs.GetString(ABJsonFileUrlStr);
                return;
            }
            else
            {
                // The found row must have both the ABJsonFile and PushVideoJson columns set, since
                // their url properties are read without a null check.
                newABVersionNum = user[0].ABVersionNum;
                ABJsonFileUrl = user[0].ABJsonFile.url;
                PushVideoJsonUrl = user[0].PushVideoJsonFile.url;

                PlayerPrefs.SetString(ABJsonFileUrlStr, ABJsonFileUrl);
                PlayerPrefs.SetString(newABVersionNumStr, newABVersionNum);
                PlayerPrefs.SetString(PushVideoJsonUrlStr, PushVideoJsonUrl);
            }


        });
    }

    /// <summary>
    /// Starts an asynchronous load of the scene with build index scene and yields until it
    /// completes. With allowSceneActivation set to true, the new scene activates as soon as it has
    /// loaded. Index 0 starts no load and yields whatever op already holds.
    /// </summary>
    IEnumerator Loading(int scene)
    {
        if (scene != 0)
        {
            op = SceneManager.LoadSceneAsync(scene);
            op.allowSceneActivation = true;
        }
        yield return op;

    }
    /// <summary>
    /// Fetches the price row whose productId is "001" and copies its 16 price strings into
    /// PlayerPrefs under their column names. An error or a missing row changes nothing, so prices
    /// cached by an earlier success remain.
    /// </summary>
    public void GetProductPrice()
    {
        BmobQuery bq = new BmobQuery();
        bq.WhereEqualTo("productId", "001");
        Bmob.Find<ProductPriceTable>("ProductPriceTable", bq, (resp, exception) =>
        {
            if (exception != null)
            {
                return;
            }

            if (resp.results.Count == 0)
            {
                return;
            }

            List<ProductPriceTable> user = resp.results;
            int userCount = user.Count;
            if (userCount == 0)
            {
                print("查询失败");
                return;
            }
            else
            {

                // Each key matches the column it comes from, so readers of PlayerPrefs use the
                // same names as the cloud table.
                PlayerPrefs.SetString("price_biglift",user[0].price_biglift);
                PlayerPrefs.SetString("price_yolkworld", user[0].price_yolkworld);
                PlayerPrefs.SetString("price_yolkpark", user[0].price_yolkpark);
                PlayerPrefs.SetString("price_webcam_0", user[0].price_webcam_0);
                PlayerPrefs.SetString("price_webcam_1", user[0].price_webcam_1);
                PlayerPrefs.SetString("price_handict_0", user[0].price_handict_0);
                PlayerPrefs.SetString("price_handict_1", user[0].price_handict_1);
                PlayerPrefs.SetString("price_handict_2", user[0].price_handict_2);
                PlayerPrefs.SetString("price_handict_3", user[0].price_handict_3);
                PlayerPrefs.SetString("price_handict_4", user[0].price_handict_4);
                PlayerPrefs.SetString("price_handict_5", user[0].price_handict_5);
                PlayerPrefs.SetString("price_handict_6", user[0].price_handict_6);
                PlayerPrefs.SetString("price_handict_7", user[0].price_handict_7);
                PlayerPrefs.SetString("price_handict_8", user[0].price_handict_8);
                PlayerPrefs.SetString("price_handict_9", user[0].price_handict_9);
                PlayerPrefs.SetString("price_handict_10", user[0].price_handict_10);
            }


        });
    }
}
