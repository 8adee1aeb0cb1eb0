/*
 * Keeps per-device usage statistics in a Bmob cloud table and mirrors that row's object id and the
 * device identifier in PlayerPrefs. CheckDeviceUID fills the shared deviceInfordata with hardware
 * details. CheckDeviceInforTabel then queries the table by identifier and, when no row matches,
 * AddDeviceInfor creates one with zeroed counters and stores the returned objectId.
 * GetVideoPlayTimes and GetGamePlayTimes copy the matching row's lists into cached fields, which
 * UpdateVideoPlayTimes and OutGameAndUpdateGamePlayTime raise for one lesson and send back with
 * Update. The update methods do nothing unless a fetch has filled those caches and an objectId is
 * stored.
 */
using UnityEngine;
using cn.bmob.api;
using System.Collections.Generic;
using cn.bmob.io;
using cn.bmob.http;
using cn.bmob.response;
using UnityEngine.SceneManagement;

/// <summary>
/// RequireComponent makes Unity add a BmobUnity alongside this script, so the GetComponent call in
/// Start finds one.
/// </summary>
[RequireComponent(typeof(BmobUnity))]
public class GameCloudHandle : MonoBehaviour
{
    #region     Common Fields
    /// <summary>
    /// Static, so every instance shares the client assigned in Start; every cloud call below goes
    /// through it and needs Start to have run first.
    /// </summary>
    private static BmobUnity Bmob;
    /// <summary>
    /// Id of this device's row in the cloud table, persisted under bmobObjectIdStr and reread from
    /// PlayerPrefs before each update.
    /// </summary>
    private string bmobObjectId;


    private static string videoTableName = "VideoTable";
    private static string deviceInforTableName = "DeviceInforTable";
    #endregion

    #region    Client Side Field
    private static string cdKeyInput = "cdkeyInput";
    private string deviceUID;
    private bool isGetAge;

    #endregion
    private void Start()
    {
        Bmob = this.gameObject.GetComponent<BmobUnity>();
    }
    // Update is called once per frame
    void Update()
    {

    }
    /// <summary>
    /// Renders any object as a readable JSON string through the Bmob JSON adapter, for debugging
    /// output.
    /// </summary>
    private string toString(object obj)
    {
        return cn.bmob.json.JsonAdapter.JSON.ToDebugJsonString(obj);
    }


    #region    Client

    /// <summary>
    /// PlayerPrefs keys for the stored row id and device identifier; the same strings must be used
    /// for both writing and reading back.
    /// </summary>
    private string bmobObjectIdStr = "ObjectId";
    private string deviceUIDStr = "DeviceUID";
    /// <summary>
    /// A table row carrying score, player name, cheat mode and sex; readFields and write use the
    /// same keys, so a written row reads back into the same properties.
    /// </summary>
    public class BmobGameObject : BmobTable
    {
        public BmobInt score
        {
            get;
            set;
        }

        public string playerName
        {
            get;
            set;
        }

        public BmobBoolean cheatMode
        {
            get;
            set;
        }

        public string sex
        {
            get;
            set;
        }

        /// <summary>
        /// The base call comes first so that inherited row fields such as objectId are filled as
        /// well as the four declared here.
        /// </summary>
        public override void readFields(BmobInput input)
        {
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
            output.Put("playerName", playerName);
            output.Put("sex", sex);
        }
    }

    /// <summary>
    /// One row per device. Each List&lt;List&lt;int&gt;&gt; holds [number, value] pairs; for
    /// example, a fresh videoPlayList with six lessons is [[1,0],[2,0],[3,0],[4,0],[5,0],[6,0]].
    /// </summary>
    public class DeviceInforData : BmobTable
    {
        public string cdKey
        {
            get;
            set;
        }


        public string uniqueIdentifierID
        {
            get;
            set;
        }

        public string deviceModel
        {
            get;
            set;
        }

        public string processType
        {
            get;
            set;
        }

        public BmobInt processCount
        {
            get;
            set;
        }

        public BmobInt systemMemorySize
        {
            get;
            set;
        }

        public BmobInt userAge
        {
            get;
            set;
        }

        public string graphicsDeviceName
        {
            get;
            set;
        }

        public List<List<int>> videoPlayList
        {
            get;
            set;
        }

        public List<List<int>> videoDurationList
        {
            get;
            set;
        }

        public List<List<int>> gameDurationList
        {
            get;
            set;
        }
        public List<List<int>> gamePlayList
        {
            get;
            set;
        }
        public List<List<int>> buttonEnterList
        {
            get;
            set;
        }

        /// <summary>
        /// Every key here must match the key used in write, or a value stored by one is not found
        /// by the other.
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
            this.videoDurationList = input.getList<List<int>>("videoDurationList");
            this.gameDurationList = input.getList<List<int>>("gameDurationList");
        }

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
            output.Put("videoDurationList", this.videoDurationList);
            output.Put("gameDurationList", this.gameDurationList);
        }
    }

    static BmobCallback<UpdateCallbackData> setScorecallback;
    /// <summary>
    /// Value written into the row's cdKey field by CheckDeviceUID; it stays empty unless assigned
    /// elsewhere.
    /// </summary>
    string codeFinal = string.Empty;
    /// <summary>
    /// lessonCount sets how many pairs each lesson list has and the lesson numbers the update
    /// methods match; buttonCount sets the length of buttonEnterList.
    /// </summary>
    private int lessonCount = 6;
    private int buttonCount = 20;
    /// <summary>
    /// Must run before AddDeviceInfor so the created row carries these hardware fields and the
    /// identifier the queries match. It also stores the identifier in PlayerPrefs, where
    /// GetGamePlayTimes reads it back.
    /// </summary>
    void CheckDeviceUID()
    {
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
    private string userAgeStr = "UserAge";
    private void AddDeviceInfor()
    {
        // Pairs are numbered from 1 with a zero value, so lesson n sits at index n-1, which the
        // update methods rely on when they index with i - 1.
        deviceInfordata.videoPlayList = new List<List<int>>();
        for (int i = 1; i <= lessonCount; i++)
        {
            List<int> list = new List<int>();
            list.Add(i);
            list.Add(0);
            deviceInfordata.videoPlayList.Add(list);
        }
        deviceInfordata.videoDurationList = new List<List<int>>();
        for (int i = 1; i <= lessonCount; i++)
        {
            List<int> list = new List<int>();
            list.Add(i);
            list.Add(0);
            deviceInfordata.videoDurationList.Add(list);
        }
        deviceInfordata.gamePlayList = new List<List<int>>();
        for (int i = 1; i <= lessonCount; i++)
        {
            List<int> list = new List<int>();
            list.Add(i);
            list.Add(0);
            deviceInfordata.gamePlayList.Add(list);
        }
        deviceInfordata.gameDurationList = new List<List<int>>();
        for (int i = 1; i <= lessonCount; i++)
        {
            List<int> list = new List<int>();
            list.Add(i);
            list.Add(0);
            deviceInfordata.gameDurationList.Add(list);
        }
        deviceInfordata.buttonEnterList = new List<List<int>>();
        for (int i = 1; i <= buttonCount; i++)
        {
            List<int> list = new List<int>();
            list.Add(i);
            list.Add(0);
            deviceInfordata.buttonEnterList.Add(list);
        }
        // PlayerPrefs.GetInt returns 0 when the key was never set, so the row then records age 0.
        deviceInfordata.userAge = PlayerPrefs.GetInt(userAgeStr);
        // On success the new row's objectId is saved; on error nothing is saved, so later updates
        // read an empty id and return early.
        Bmob.Create(deviceInforTableName, deviceInfordata, (resp, exception) =>
         {
             if (exception != null)
                 return;
             bmobObjectId = resp.objectId;
             PlayerPrefs.SetString(bmobObjectIdStr, bmobObjectId);
         });
    }
    /// <summary>
    /// Shared between CheckDeviceUID, which fills the hardware fields, and AddDeviceInfor, which
    /// adds the lists and uploads it.
    /// </summary>
    DeviceInforData deviceInfordata = new DeviceInforData();
    /// <summary>
    /// Matches on deviceUID as currently held in the field. Only the first matching row is used:
    /// its video lists are cached and its objectId stored. On an error or no match the caches keep
    /// their previous contents.
    /// </summary>
    public void GetVideoPlayTimes()
    {
        var query = new BmobQuery();

        query.WhereEqualTo("uniqueIdentifierID", deviceUID);
        Bmob.Find<DeviceInforData>(deviceInforTableName, query, (resp, exception) =>
        {
            if (exception != null)
                return;

            List<DeviceInforData> infors = resp.results;
            if (infors.Count == 0)
            {
                return;
            }
            getVideoPlayList = infors[0].videoPlayList;
            getVideoDurationList = infors[0].videoDurationList;
            int count = infors.Count;
            bmobObjectId = infors[0].objectId;
            PlayerPrefs.SetString(bmobObjectIdStr, bmobObjectId);

        });
    }
    /// <summary>
    /// Caches of the row's lists, filled by the Get methods. They start empty, which makes the
    /// update methods return without sending anything until a fetch succeeds.
    /// </summary>
    List<List<int>> getVideoPlayList = new List<List<int>>();
    List<List<int>> getVideoDurationList = new List<List<int>>();
    List<List<int>> getGameDurationList = new List<List<int>>();
    List<List<int>> getGamePlayList = new List<List<int>>();
    List<List<int>> getButtonEnterList = new List<List<int>>();
    /// <summary>
    /// Adds one play and durationTimes to lesson les. Example: les = 3, durationTimes = 40, cached
    /// pairs [3,2] and [3,100] become [3,3] and [3,140]. A les outside 1..lessonCount changes no
    /// pair, but the update is still sent.
    /// </summary>
    public void UpdateVideoPlayTimes(int les, int durationTimes)
    {
        bmobObjectId = PlayerPrefs.GetString(bmobObjectIdStr);
        if (bmobObjectId == string.Empty || getVideoPlayList.Count == 0 || getVideoDurationList.Count == 0)
        {
            return;
        }
        // data holds only the lists being changed. Its lists are the same objects as the caches,
        // so the replaced pairs also stay in the cache and the next call adds to the new totals.
        DeviceInforData data = new DeviceInforData();
        data.videoPlayList = getVideoPlayList;
        for (int i = 1; i <= lessonCount; i++)
        {
            if (i == les)
            {
                List<int> list = new List<int>();
                list.Add(les);
                list.Add(data.videoPlayList[i - 1][1] + 1);
                data.videoPlayList[i - 1] = list;
            }
        }
        data.videoDurationList = getVideoDurationList;
        for (int i = 1; i <= lessonCount; i++)
        {
            if (i == les)
            {
                List<int> list = new List<int>();
                list.Add(les);
                list.Add(data.videoDurationList[i - 1][1] + durationTimes);
                data.videoDurationList[i - 1] = list;
            }
        }
        Bmob.Update(deviceInforTableName, bmobObjectId, data, (resp, exception) =>
        {
            if (exception != null)
                return;
            else
            {
                return;
            }
        });
    }
    /// <summary>
    /// Reads the identifier from PlayerPrefs instead of the field, so it works in a scene where
    /// CheckDeviceUID has not run; with no stored identifier it returns without a query.
    /// </summary>
    public void GetGamePlayTimes()
    {
        deviceUID = PlayerPrefs.GetString(deviceUIDStr);
        if (deviceUID == string.Empty)
        {
            return;
        }
        var query = new BmobQuery();

        query.WhereEqualTo("uniqueIdentifierID", deviceUID);
        Bmob.Find<DeviceInforData>(deviceInforTableName, query, (resp, exception) =>
        {

            if (exception != null)
                return;

            List<DeviceInforData> infors = resp.results;
            if (infors.Count == 0)
            {
                return;
            }
            getGamePlayList = infors[0].gamePlayList;
            getGameDurationList = infors[0].gameDurationList;
            int count = infors.Count;
            bmobObjectId = infors[0].objectId;
            PlayerPrefs.SetString(bmobObjectIdStr, bmobObjectId);

        });
    }
    /// <summary>
    /// The form the lesson managers send by SendMessage: one object[] {lesson, TimeSpan played,
    /// play count}; the time is reported in whole seconds.
    /// </summary>
    public void OutGameAndUpdateGamePlayTime(object[] gamePlayData)
    {
        // The casts expect an int, a TimeSpan and an int, in that order, and throw on other types.
        // TotalSeconds is truncated, so 95.7 seconds is recorded as 95.
        OutGameAndUpdateGamePlayTime((int)gamePlayData[0], (int)((System.TimeSpan)gamePlayData[1]).TotalSeconds, (int)gamePlayData[2]);
    }
    /// <summary>
    /// Adds times plays and durationTimes seconds to lesson les, in the same way as
    /// UpdateVideoPlayTimes. Each path shown here, including the early return and a failed update,
    /// ends by loading scene 0.
    /// </summary>
    public void OutGameAndUpdateGamePlayTime(int les, int durationTimes, int times)
    {
        bmobObjectId = PlayerPrefs.GetString(bmobObjectIdStr);
        if (bmobObjectId == string.Empty || getGamePlayList.Count == 0 || getGameDurationList.Count == 0)
        {
            SceneManager.LoadScene(0);
            return;
        }
        DeviceInforData data = new DeviceInforData();
        data.gamePlayList = getGamePlayList;
        for (int i = 1; i <= lessonCount; i++)
        {
            if (i == les)
            {
                List<int> list = new List<int>();
                list.Add(les);
                list.Add(data.gamePlayList[i - 1][1] + times);
                data.gamePlayList[i - 1] = list;
            }
        }
        data.gameDurationList = getGameDurationList;
        for (int i = 1; i <= lessonCount; i++)
        {
            if (i == les)
            {
                List<int> list = new List<int>();
                list.Add(les);
                list.Add(data.gameDurationList[i - 1][1] + durationTimes);
                data.gameDurationList[i - 1] = list;
            }
        }
        Bmob.Update(deviceInforTableName, bmobObjectId, data, (resp, exception) =>
        {
            if (exception != null)
                SceneManager.LoadScene(0);
            else
            {
                // After a successful update the id is written back before the scene change.
                PlayerPrefs.SetString(bmobObjectIdStr, bmobObjectId);
                SceneManager.LoadScene(0);
                return;
            }
        });
    }

    /// <summary>
    /// Creates a row through AddDeviceInfor only when the query succeeds and finds none for
    /// deviceUID; on a query error no row is created. CheckDeviceUID must run first so deviceUID
    /// and deviceInfordata are set.
    /// </summary>
    void CheckDeviceInforTabel()
    {
        var query = new BmobQuery();

        query.WhereEqualTo("uniqueIdentifierID", deviceUID);
        Bmob.Find<DeviceInforData>(deviceInforTableName, query, (resp, exception) =>
        {

            if (exception != null)
                return;


            List<DeviceInforData> infors = resp.results;
            int count = infors.Count;
            if (count == 0)
            {
                AddDeviceInfor();
            }

        });
    }
    #endregion
}
