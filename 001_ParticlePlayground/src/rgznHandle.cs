/*
 * Runs a spoken question-and-answer dialogue read from the JSON resource "dandanrgzn/rgzn". Start
 * loads the entries, attaches ModelAction to the model and asks entry 0. ModelAction plays that
 * entry's audio clips, fires animator triggers and then calls StartRec. Speech results arrive
 * through Result and typed text through Send, and both go to Answer, which checks the current
 * entry's "ra" keywords to move on, or its "wa" keywords to show the "rpt" text. The
 * continueRecord flag gates Result: StartRec sets it, while StopRec clears it and cancels any
 * pending delayed restart.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using System;
using System.Linq;
using UnityEngine.UI;
using ZXing.QrCode;
using ZXing;
using BarcodeScanner;
using BarcodeScanner.Scanner;
using DG.Tweening;

public class rgznHandle : MonoBehaviour
{
    public Text outputTex;
    private string scanModeStr = "ScanMode";
    private string scanMode;
    private string showResult = string.Empty;
    /// <summary>
    /// Previous recognizer result, compared with "onEndOfSpeech" on the next call to decide whether
    /// to schedule a restart.
    /// </summary>
    private string tempResultStr = string.Empty;
    public float buttonUpTime;
    private const int timeLimit = 3600;
    private bool reRecord;
    /// <summary>
    /// While false, Result drops incoming results; StartRec sets it and StopRec clears it.
    /// </summary>
    public bool continueRecord;
    public GameObject model;
    public ModelAction modelAction;
    public Text q_text;
    public Button send;
    public InputField iptfield;
    public AudioClip[] questionSounds;
    /// <summary>
    /// Array of dialogue entries, each read for its "q", "ra", "wa" and "rpt" keys.
    /// </summary>
    JsonData talkJson;
    /// <summary>
    /// Current entry index; it starts at 0, advances only on a matched "ra" keyword and never
    /// passes the last entry.
    /// </summary>
    int talkIndex;

    /// <summary>
    /// Keyword lists for the current entry only, rebuilt by each DDsay call.
    /// </summary>
    List<string> raList;
    List<string> waList;
    /// <summary>
    /// Handle to the pending StartRecIE coroutine, kept so StopRec can cancel it.
    /// </summary>
    Coroutine restartRec;
    void FixedUpdate()
    {

    }

    // Use this for initialization
    void Start()
    {
        reRecord = true;
        // A missing resource makes Resources.Load return null, and this line then throws.
        talkJson = JsonMapper.ToObject(Resources.Load("dandanrgzn/rgzn").ToString());
        // AddComponent runs ModelAction.Awake at once on an active object, so its JSON, Animator
        // and AudioSource are set before DDsay(0) calls say.
        modelAction = model.AddComponent<ModelAction>();
        modelAction.sounds = questionSounds;
        modelAction.rhandle = this;
        DDsay(talkIndex);
    }

    void OnEnable()
    {

    }

    public void StartRec()
    {
        continueRecord = true;
        reRecord = false;
        print("1识别中。。。。。。。。。。");


    }
    public void StopRec()
    {
        print("stop rec !!!!!!!!");
        continueRecord = false;
        if (restartRec != null)
        {
            StopCoroutine(restartRec);
            restartRec = null;
        }
    }



    /// <summary>
    /// 录音结果回调函数
    /// </summary>
    /// <param name="recognizerResult"></param>
    public void Result(string recognizerResult)
    {
        print("11recognizerResult: " + recognizerResult);

        // Results that arrive while recording is off never reach Answer or the on-screen text.
        if (!continueRecord)
        {
            print("Result  return!!!!");
            return;
        }

        if ((recognizerResult.Contains("我") && (recognizerResult.Contains("好了") || recognizerResult.Contains("好啦")) || recognizerResult.Contains("画好了") || recognizerResult.Contains("画好啦")) && !recognizerResult.Contains("吗"))
        {

        }
        else
        {
            // A restart is scheduled only when the previous result was the "onEndOfSpeech" marker
            // and this one contains "。", "？", "onError" or "result==null".
            if (tempResultStr == "onEndOfSpeech")
            {
                if (recognizerResult.Contains("。") || recognizerResult.Contains("？") || recognizerResult.Contains("onError") || recognizerResult.Contains("result==null"))
                {
                    print("StartCoroutine(StartRecIE(1))!!!!!!!!!");
                    if (continueRecord)
                    {
                        // StartRecIE waits 1 second and then calls StartRec; each scheduling
                        // overwrites the stored handle.
                        restartRec = StartCoroutine(StartRecIE(1f));
                    }
                }
            }
        }
        // Answer runs for every result that passed the gate, whether or not a restart was
        // scheduled.
        Answer(recognizerResult);
        tempResultStr = recognizerResult;
        print("22recognizerResult: " + recognizerResult);
        // Results are concatenated with no separator, so the text shows the whole history; for
        // example "ab" then "cd" displays "abcd".
        showResult += recognizerResult;
        outputTex.text = showResult;
    }
    IEnumerator StartRecIE(float sec)
    {
        yield return new WaitForSeconds(sec);
        this.StartRec();
    }

    /// <summary>
    /// Fresh lists mean the previous entry's keywords cannot match; say then starts the audio and
    /// animation that end by calling StartRec.
    /// </summary>
    void DDsay(int index)
    {
        raList = new List<string>();
        waList = new List<string>();
        q_text.text = talkJson[index]["q"].ToString();
        JsonToList(talkJson[index]["ra"], raList);
        JsonToList(talkJson[index]["wa"], waList);
        modelAction.say(index);
    }
    /// <summary>
    /// Appends each element's string form in order; jd must be a JSON array.
    /// </summary>
    void JsonToList(JsonData jd, List<string> disList)
    {
        for (int i = 0; i < jd.Count; i++)
        {
            disList.Add(jd[i].ToString());
        }
    }
    public void Send()
    {
        if (iptfield.text == null)
        {
            return;
        }

        // An empty field passes the null check, but Answer returns at once on an empty string.
        Answer(iptfield.text);
        iptfield.text = string.Empty;

    }

    /// <summary>
    /// With three entries, a match at talkIndex 2 stops recording without advancing (2 == 3 - 1),
    /// so the dialogue ends with recognition off.
    /// </summary>
    public void Answer(string answerString)
    {
        if (answerString == null || answerString == string.Empty)
        {
            return;
        }
        print("list Count:  " + raList.Count);
        if (MatchTargetWord(raList, answerString))
        {
            StopRec();
            print(talkIndex + "    talkJson.Count:  " + talkJson.Count);
            if (talkIndex != talkJson.Count - 1)
            {
                talkIndex = talkIndex + 1;
                DDsay(talkIndex);
            }
        }
        else
        {
            if (MatchTargetWord(waList, answerString))
            {
                // The entry stays the same and recording continues, so the user can answer again.
                q_text.text = talkJson[talkIndex]["rpt"][0].ToString() + "(被拒绝)";
                print("被拒绝！！！");
            }
            else
            {
                print("听不懂！！！");

            }
        }
    }
    /// <summary>
    /// Plain substring test where the first keyword found wins; an empty list gives false, and an
    /// empty keyword matches any input.
    /// </summary>
    public bool MatchTargetWord(List<string> list, string str)
    {
        bool isfind = false;
        for (int i = 0; i < list.Count; i++)
        {
            if (str.Contains(list[i]))
            {
                print("str:  " + str + "list:  " + list[i]);
                isfind = true;
                break;
            }
        }
        print("isfind:  " + isfind);
        return isfind;
    }

    /// <summary>
    /// Needs an Animator and an AudioSource on the same object, because GetComponent returns null
    /// without them.
    /// </summary>
    public class ModelAction : MonoBehaviour
    {
        public Animator animator;
        public AudioClip[] sounds;
        public string sayString;
        public AudioSource audioSource;

        public JsonData talkJson;
        public rgznHandle rhandle;
        void Awake()
        {
            talkJson = JsonMapper.ToObject(Resources.Load("dandanrgzn/rgzn").ToString());
            // This reads entry 2, so Awake needs the resource to have at least three entries.
            print(talkJson[2]["audioIndex"].Count);
            animator = GetComponent<Animator>();
            audioSource = GetComponent<AudioSource>();

        }
        void Update()
        {

        }

        /// <summary>
        /// After 1 second, it brings the model back out if it is in the "tiaoxiaqu" state, then
        /// fires "tiaoxiaqu" for entry 1 and "6s" for any other entry.
        /// </summary>
        IEnumerator AudioControl(int num)
        {
            print("AudioControl:  " + num);
            yield return new WaitForSeconds(1);
            if (animator.GetCurrentAnimatorStateInfo(0).IsName("tiaoxiaqu"))
            {
                animator.SetTrigger("tiaochulai");
            }
            if (num == 1)
            {
                animator.SetTrigger("tiaoxiaqu");
            }
            else
            {
                animator.SetTrigger("6s");
            }
        }
        public void say(int num)
        {
            print("num:  " + num);
            // Both coroutines start in the same frame and run side by side.
            StartCoroutine(AudioPlay(num));
            StartCoroutine(AudioControl(num));
        }
        IEnumerator AudioPlay(int num)
        {
            for (int i = 0; i < talkJson[num]["audioIndex"].Count; i++)
            {
                if (audioSource.isPlaying)
                {
                    audioSource.Stop();
                }
                // audioIndex is keyed "0", "1", … and holds 1-based clip numbers; for example,
                // {"0":"3"} plays sounds[2].
                audioSource.clip = sounds[int.Parse(talkJson[num]["audioIndex"][i.ToString()].ToString()) - 1];
                audioSource.Play();
                print(int.Parse(talkJson[num]["audioIndex"][i.ToString()].ToString()) - 1 + "  is playing");
                // Waiting the clip's length lets each clip play through before the next replaces
                // it.
                yield return new WaitForSeconds(audioSource.clip.length);

            }

            yield return null;
            print("stop audioplay !!!!!!!!!");
            if (!animator.GetCurrentAnimatorStateInfo(0).IsName("tiaoxiaqu"))
            {
                animator.SetTrigger("deng");
                animator.SetTrigger("ting");
            }
            // Opening recognition only after every clip has played means the model's own voice is
            // not taken as an answer.
            rhandle.StartRec();
            print("start rec !!!!!!!!");
        }
    }
}
