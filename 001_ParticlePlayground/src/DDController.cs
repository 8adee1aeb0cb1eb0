/*
 * Drives an animated character through a scripted dialogue loaded from a JSON resource, keyed to
 * the states of its Animator. Every frame DDModelAnimatorControl reads layer 0's current state. On
 * entering a new state it plays a clip named after that state, shows the matching node's question,
 * or, in "ting", loads the accepted and refused word lists and starts Android speech recognition.
 * Recognized text arrives through Result, and typed text through Send. Answer then matches it
 * against those lists and fires the next Animator trigger. Start must run before Update, because
 * it builds the JSON tree, the motion names and the lists.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;

public class DDController : MonoBehaviour
{

    private string scanModeStr = "ScanMode";

    private string scanMode;

    /// Result输出的文本信息  
    public Text outputTex;

    /// 累计的识别结果
    private string showResult = string.Empty;

    /// <summary>
    /// Holds only the latest recognition result and is overwritten on every Result call.
    /// </summary>
    private string tempResultStr = string.Empty;

    public float buttonUpTime;

    const int timeLimit = 3600;

    bool reRecord = false;
    /// <summary>
    /// True while recognition should keep restarting. StartRec sets it and StopRec clears it, and
    /// Result and StartRecIE both check it before restarting.
    /// </summary>
    public bool continueRecord = false;

    /// <summary>
    /// Handle of the pending delayed restart, so StartRec, StopRec and Result can cancel it and
    /// keep at most one restart queued.
    /// </summary>
    private Coroutine restartRec;

    public GameObject model;

    public Text q_text;

    public Button send;

    public InputField iptfield;



    private string appLoginTimeStr = "AppLoginTimeStr";








    /// <summary>
    /// Indexed from zero, while the JSON "audioIndex" and "rptAudioIndex" values count from one.
    /// DDModelAnimatorControl also matches clip names against state names.
    /// </summary>
    public AudioClip[] aniSounds;

    public AudioSource aniAudioSource;

    public GameObject UImodel;

    //蛋蛋模型的所有动作常量
    public string[] aniMotions;

    /// <summary>
    /// fullPathHash of the state handled last; while it is unchanged DDModelAnimatorControl returns
    /// early, so per-state work runs once per entry into a state.
    /// </summary>
    private int tempAniStateInt;

    /// <summary>
    /// Refreshed each frame and also read by Result, StartRecIE and InputDectet.
    /// </summary>
    private AnimatorStateInfo gameAniState;

    private bool bingo;

    private Animator animator;

    /// <summary>
    /// Read both by integer position, as dialogue nodes with q, ra, wa, audioIndex, rptAudioIndex,
    /// AniName and rpt, and by the key tempAniName, for the nextIndex trigger names.
    /// </summary>
    JsonData talkJson;

    /// <summary>
    /// Position of the current dialogue node; Answer advances it on each accepted answer until the
    /// last node.
    /// </summary>
    int talkIndex;

    /// <summary>
    /// Set only when a node's AniName equals the current motion; it serves as the key for Listen
    /// and for Answer's trigger lookup.
    /// </summary>
    string tempAniName = string.Empty;//当前蛋蛋状态记录临时变量

    /// <summary>
    /// Accepted words for the current node, and waList below holds refused ones; JsonToList
    /// replaces each list wholesale.
    /// </summary>
    List<string> raList;

    List<string> waList;


    // Use this for initialization
    void Start()
    {
        // Both components come from model, so this replaces any AudioSource assigned in the
        // inspector.
        animator = model.GetComponent<Animator>();
        aniAudioSource = model.GetComponent<AudioSource>();

        // Every lookup in Say, Listen, Answer, AudioPlay and DDModelAnimatorControl reads this one
        // parsed tree.
        talkJson = JsonMapper.ToObject(Resources.Load("dandanrgzn/rgznjson").ToString());

        //为蛋蛋动画动作赋值
        aniMotions = new string[]{
		"s1",
		"s2",
		"s3",
		"s4",
		"s5",
		"s6",

		"s7",
		"s8",
		"s9",
		"s10",
		"s11",

		"s12",
		"s13",	
		"s14",
		"s15",
		"s16",

		"s17",
		"s18",
		"s19",
		"s20",//20
		"s21",

		"s22",
		"s23",
		"s28",
		"ting",
		"tcl",

		"deng",
		"cql",
		"chuchang",
		"cangzhe",
		"bcang"
		};

        model.SetActive(true);

        // The lists start empty, so Answer matches nothing until Say or Listen fills them.
        raList = new List<string>();
        waList = new List<string>();
    }

    // Update is called once per frame
    void Update()
    {
        // Animator states are polled every frame rather than reported by animation events.
        DDModelAnimatorControl();
    }





    void InputDectet()
    {
        if (Input.GetKeyUp(KeyCode.Return)
            || Input.GetKeyUp(KeyCode.A)
            || Input.GetKeyUp(KeyCode.L))
        {

            // The trigger fires only while the character is in the "cangzhe" state.
            if (gameAniState.IsName("cangzhe"))
            {
                animator.SetTrigger("btnenter");
            }
        }
    }


    /// <summary>
    /// Shows node index's question, loads its word lists and starts AudioPlay; the input field
    /// stays hidden until Listen shows it again.
    /// </summary>
    public void Say(int index)//蛋蛋说话
    {



        print("蛋蛋说话。。。。。。。。。。。");

        //说话期间隐藏输入词语的地方
        iptfield.gameObject.SetActive(false);

        q_text.text = talkJson[index]["q"].ToString();


        //每个动画对应的识别要说的词汇存入list中，最后调用Answer函数判断是否相等
        JsonToList(talkJson[index]["ra"], raList);
        JsonToList(talkJson[index]["wa"], waList);


        StartCoroutine(AudioPlay(index));
    }

    public void UIControl()
    {
        print("控制UI。。。。。。。。。。。");
    }


    public void Hide()
    {
        print("蛋蛋藏掉。。。。。。。。。。。");
    }

    public void Disappear()
    {
        print("蛋蛋消失。。。。。。。。。。。");
    }

    public void Appear()
    {
        print("蛋蛋出现。。。。。。。。。。。");
    }

    /// <summary>
    /// Runs only on Android: it calls the current activity's "startSpeechListener" with this
    /// object's name and the callback name "Result", after cancelling any pending restart.
    /// </summary>
    public void StartRec()
    {
        continueRecord = true;
        reRecord = false;
        if (restartRec != null) { StopCoroutine(restartRec); restartRec = null; }

        print("1识别中。。。。。。。。。。");

        //调用java,android插件
        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

        //此1行代码为调java插件


        currentActivity.Call("startSpeechListener",
                //调用java的方法							
 this.gameObject.name, "Result"
                );

        print("2识别中。。。。。。。。。。");

    }


    public void StopRec()
    {
        print("stop rec !!!!!!!!");
        continueRecord = false;
        // Cancelling the pending restart matters because StartRecIE would otherwise call StartRec
        // and set continueRecord back to true.
        if (restartRec != null) { StopCoroutine(restartRec); restartRec = null; }
    }


    /// <summary>
    /// Waits sec seconds, then restarts only if recording is still wanted and the state is still
    /// "ting". restartRec is cleared first so it never points at a finished coroutine.
    /// </summary>
    IEnumerator StartRecIE(float sec)
    {
        yield return new WaitForSeconds(sec);
        restartRec = null;
        if (continueRecord && gameAniState.IsName("ting"))
        {
            StartRec();
        }
    }


    //识别的回调函数
    public void Result(string recognizerResult)
    {
        print("11recognizerResult: " + recognizerResult);
        // Recognition is restarted 1 s after every result, so listening continues until the state
        // changes or StopRec is called.
        if (continueRecord && gameAniState.IsName("ting"))
        {
            // Stopping the earlier restart keeps a single one pending when results arrive less
            // than 1 s apart.
            if (restartRec != null) { StopCoroutine(restartRec); }
            restartRec = StartCoroutine(StartRecIE(1));
        }
        // The answer is checked before the text is appended to the display.
        Answer(recognizerResult);//检查是否有符合的答案
        tempResultStr = recognizerResult;

        print("22recognizerResult: " + recognizerResult);

        // Results accumulate without a separator, so "yes" followed by "no" shows "yesno".
        showResult = showResult + recognizerResult;
        outputTex.text = showResult;
    }

    /// <summary>
    /// Unlike Say, which uses an integer position, this looks the node up by animation name.
    /// </summary>
    public void Listen(string aniName)
    {
        //开始输入词语的地方
        iptfield.gameObject.SetActive(true);

        print("aniName" + aniName);
        JsonToList(talkJson[aniName]["ra"], raList);
        JsonToList(talkJson[aniName]["wa"], waList);
    }



    /// <summary>
    /// Checks every 0.5 s while the clip is unchanged, but time grows by only one frame's deltaTime
    /// per pass. Entering a window jumps time to 0.2 or 0.4, so each window replays the clip once,
    /// and past 0.5 the loop ends.
    /// </summary>
    IEnumerator WaitForRepeat()//问不算
    {
        float time = 0f;
        AudioClip acp = aniAudioSource.clip;//保存当前音频片段
        while (aniAudioSource.clip == acp)
        {


            yield return new WaitForSeconds(0.5f);


            print("蛋蛋在听。。。。。。。。。。  " + time + "   bingo:  " + bingo);


            #region 人说话if判断
            if ((time > 0.1f && time <= 0.19f))//时间空档锁定问题
            {
                time = 0.2f;
                aniAudioSource.Play();
                print("WaitForRepeat。。。。。。。。。。  " + time + "   bingo:  " + bingo);
            }
            else if ((time > 0.3f && time <= 0.39f))
            {
                time = 0.4f;
                aniAudioSource.Play();
                print("WaitForRepeat。。。。。。。。。。  " + time + "   bingo:  " + bingo);

            }

            else if (time > 0.5f)
            {
                print("Repeat yield break!!!!!!!!");
                yield break;
            }
            #endregion


            time += Time.deltaTime;
        }
    }




    public void PlayVideo()
    {
        print("播放视频。。。。。。。。。。。");
    }


    public void Send()
    {
        // Empty input is ignored, and the field is cleared after each answer.
        if (iptfield.text != null && iptfield.text != string.Empty)
        {
            Answer(iptfield.text);
            iptfield.text = string.Empty;
        }
    }


    /// <summary>
    /// An accepted word is checked first, so text containing both an accepted and a refused word
    /// counts as correct. A refused word shows the node's first "rpt" text and fires "wrony" if it
    /// is non-empty; anything else is only logged.
    /// </summary>
    public void Answer(string answerString)
    {
        if (answerString == null || answerString == string.Empty)
        { return; }


        print("list Count:  " + raList.Count);

        if (MatchTargetWord(raList, answerString))//是要求的答案
        {
            print(talkIndex + "    talkJson.Count:  " + talkJson.Count);
            // With 5 nodes, talkIndex stops at 4 and a correct answer there fires no trigger.
            if (talkIndex != talkJson.Count - 1)
            {
                bingo = true;//回答得都正确
                print("bingo:  " + bingo);

                talkIndex++;

                // The trigger name comes from the node keyed by the current motion, not from the
                // node at talkIndex.
                animator.SetTrigger(talkJson[tempAniName]["nextIndex"]["bingo"].ToString());
            }
        }

        else
        {

            if (MatchTargetWord(waList, answerString))//是拒绝的答案
            {
                q_text.text = talkJson[talkIndex]["rpt"][0].ToString() + "(被拒绝)";

                string temp = talkJson[tempAniName]["nextIndex"]["wrony"].ToString();
                if (temp != string.Empty)
                {
                    animator.SetTrigger(temp);
                }



                print("被拒绝！！！");
            }
            else
            {
                //并不是拒绝而是没听明白
                print("听不懂！！！");
            }
        }
    }


    /// <summary>
    /// Substring match that stops at the first hit: list ["yes"] with input "yes please" returns
    /// true, and an empty list returns false.
    /// </summary>
    public bool MatchTargetWord(List<string> list, string str)
    {
        bool b = false;
        for (int i = 0; i < list.Count; i++)
        {
            if (str.Contains(list[i]))
            {
                print("str:  " + str + "list:  " + list[i]);
                b = true;
                break;
            }
        }
        print("isfind:  " + b);

        return b;
    }


    /// <summary>
    /// Clears the target first, then copies each element of the JSON array as a string.
    /// </summary>
    private void JsonToList(JsonData jd, List<string> disList)
    {
        disList.Clear();
        for (int i = 0; i < jd.Count; i++)
        {
            disList.Add(jd[i].ToString());
        }
    }


    /// <summary>
    /// Plays each clip listed in the node's audioIndex back to back, waiting each clip's length. It
    /// then clears "say" and loads the rptAudioIndex[0] clip without playing it, so a later Play()
    /// repeats the prompt.
    /// </summary>
    IEnumerator AudioPlay(int num)//num为第几个节点
    {
        animator.SetBool("say", true);
        animator.SetBool("listen", false);

        print("num:  " + num);
        bingo = false;


        for (int i = 0; i < talkJson[num]["audioIndex"].Count; i++)
        {
            //先判断当前声音播放完没有再适用于听着没动作的情况


            if (aniAudioSource.isPlaying)
            { aniAudioSource.Stop(); }


            // Entries are read with the keys "0", "1" and so on, and the stored value 3 selects
            // aniSounds[2].
            aniAudioSource.clip = aniSounds[int.Parse(talkJson[num]["audioIndex"][i.ToString()].ToString()) - 1];//数组下标从0开始
            aniAudioSource.Play();
            print((int.Parse(talkJson[num]["audioIndex"][i.ToString()].ToString()) - 1) + "  is playing");

            yield return new WaitForSeconds(aniAudioSource.clip.length);
        }

        yield return null;
        print("stop audioplay !!!!!!!!!");

        animator.SetBool("say", false);

        aniAudioSource.clip = aniSounds[int.Parse(talkJson[num]["rptAudioIndex"][0].ToString()) - 1];//数组下标从0开始

        print("start rec !!!!!!!!");
    }

    public void DDModelAnimatorControl()
    {

        // Shared with Result, StartRecIE and InputDectet, which read it between frames.
        gameAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);


        string temp1 = string.Empty;

        //防止一个动画用多个状态机
        if (tempAniStateInt == gameAniState.fullPathHash)//重复的动画短路
        {
            return;
        }

        // The last matching motion wins, and temp1 stays empty when none matches.
        for (int i = 0; i < aniMotions.Length; i++)
        {
            if (gameAniState.IsName(aniMotions[i]))
            {
                temp1 = aniMotions[i];
            }
        }






        if (!gameAniState.IsName("ting") && !gameAniState.IsName("deng"))//听者 || 蛋蛋登场等待动画不提前发声
        {
            // Entering a state plays every clip whose name equals the state's, for example state
            // "s3" plays the clip named "s3".
            for (int i = 0; i < aniSounds.Length; i++)
            {
                if (aniSounds[i] != null && gameAniState.IsName(aniSounds[i].name))
                {
                    aniAudioSource.clip = aniSounds[i];
                    aniAudioSource.Play();
                    print(aniSounds[i] + " anim audio found!!!!!!!!!");
                }
            }
        }




        #region 视频
        if (!gameAniState.IsName("deng_invideo") && !gameAniState.IsName("deng_s14"))//视频状态特殊处理，不处理节点
        {
            #region 人说话
            if (gameAniState.IsName("ting"))//人说话
            {
                // The lists are keyed by tempAniName, the motion of the last node whose question
                // was shown, and recognition starts at once.
                Listen(tempAniName);
                StartRec();
            }
            #endregion
            #region 出场
            else if (gameAniState.IsName("chuchang"))
            {
                // Entering "chuchang" moves straight on through the "s7" trigger.
                model.GetComponent<Animator>().SetTrigger("s7");
            }
            #endregion
            #region 节点语音
            else//else为蛋蛋开始语音说话状态机*****
            {
                // Every node whose AniName equals the current motion is visited, and the last one
                // sets tempAniName and the question text.
                for (int i = 0; i < talkJson.Count; i++)
                {
                    //计算动作对应节点值

                    if (talkJson[i]["AniName"].ToString() == temp1)
                    {


                        tempAniName = temp1;

                        q_text.text = talkJson[i]["q"].ToString();
                    }
                }




            }
            #endregion
        }
        #endregion






        // Recorded at the end so the next frame in the same state takes the early return.
        tempAniStateInt = gameAniState.fullPathHash;

    }



    /// <summary>
    /// Sends Url and this object's name joined by "*objname*" to the activity's "StartActivity0".
    /// BtnToAndroidVideoViwe2 does the same with "StartActivity2".
    /// </summary>
    public void BtnToAndroidVideoViwe(string Url)
    {
        string str = Url + "*objname*" + this.gameObject.name;

        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");

        AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

        currentActivity.Call("StartActivity0",

            str
        );
    }

    public void BtnToAndroidVideoViwe2(string Url)
    {
        string str = Url + "*objname*" + this.gameObject.name;

        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");

        AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

        currentActivity.Call("StartActivity2",

            str
        );
    }


    //视频播放回调函数

    public void GetVideoViewState(string message)
    {
        // Only logs the message passed to it.
        print("message:   " + message);
    }

}
