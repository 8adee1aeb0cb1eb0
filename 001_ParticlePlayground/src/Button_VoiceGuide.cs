/*
 * Toggles an audio guide for the AR target that ARManager currently reports, through that target's
 * TargetHandler. A click records whether the soundGuideCN and soundGuideEN sources are playing.
 * startVoiceGuide then starts or pauses whichever source CNorEN selects. Only the soundGuideEN
 * path shows Subtitle, sends readJson to its first child, and hides it by timer after the clip's
 * length.
 */
using UnityEngine;
using System.Collections;

public class Button_VoiceGuide : MonoBehaviour {
    /// <summary>
    /// While false, its default and the value RestDefault restores, OnClick takes the toggle path.
    /// </summary>
    private bool clickTrigger;
    private GameObject _soundGuideCN, _soundGuideEN;

    /// <summary>
    /// True routes clicks to soundGuideCN, false to soundGuideEN; the two checks in startVoiceGuide
    /// exclude each other.
    /// </summary>
    public bool CNorEN = true;
    public GameObject Subtitle;

    private float duration;
    /// <summary>
    /// Sampled before startVoiceGuide runs, so the toggle acts on the state at the moment of the
    /// click.
    /// </summary>
    private bool isCNPlaying, isENPlaying;
    public string targetName;

    // Use this for initialization
    void Start ()
    {        
        Subtitle.SetActive(false);
    }

    void OnClick()
    {
        Debug.Log(transform.name + " Clicked~");
        targetName = GameObject.Find("ARManager").GetComponent<ARManager>().currentTargetName;
        // A current target name of noname means no target, so the click does nothing.
        if (targetName != "noname")
        {
            _soundGuideCN = GameObject.Find(targetName).GetComponent<TargetHandler>().soundGuideCN;
            _soundGuideEN = GameObject.Find(targetName).GetComponent<TargetHandler>().soundGuideEN;
            if (_soundGuideCN.GetComponent<AudioSource>().isPlaying)
            {
                isCNPlaying = true;
            }
            else
            {
                isCNPlaying = false;
            }
            if (_soundGuideEN.GetComponent<AudioSource>().isPlaying)
            {
                isENPlaying = true;
            }
            else
            {
                isENPlaying = false;
            }

            duration = GameObject.Find(targetName).GetComponent<TargetHandler>().soundGuideEN.GetComponent<AudioSource>().clip.length;
            if (!clickTrigger)
            {
                startVoiceGuide(true);
                isCNPlaying = !isCNPlaying;
                isENPlaying = !isENPlaying;
            }
            else
            {
                startVoiceGuide(false);

            }
        }
    }

    void RestDefault()
    {
        clickTrigger = false;
    }

    void SetClicked()
    {

    }

    /// <summary>
    /// Hides the subtitle once the given seconds have passed, e.g. 12.5 seconds after start for a
    /// 12.5-second clip.
    /// </summary>
    IEnumerator WaitForAudiosEnding(float duration)
    {
        yield return new WaitForSeconds(duration);
        Subtitle.SetActive(false);
    }

    void startVoiceGuide(bool trigger)
    {
        // PlaySound(0) is sent on every call, before any branch and before the subtitle is hidden;
        // with trigger false nothing else happens.
        GameObject.Find(targetName).GetComponent<TargetHandler>().PlaySound(0);
        Subtitle.SetActive(false);

        if (trigger)
        {
            if (CNorEN) {
                if (!isCNPlaying)
                {
                    GameObject.Find(targetName).GetComponent<TargetHandler>().PlaySound(3);
                    SetClicked();
                }
                else
                {
                   
                    _soundGuideCN.GetComponent<AudioSource>().Pause();                  
                }

            }

            if (!CNorEN)
            {
                if (!isENPlaying)
                {
                    GameObject.Find(targetName).GetComponent<TargetHandler>().PlaySound(4);
                    duration = GameObject.Find(targetName).GetComponent<TargetHandler>().soundGuideEN.GetComponent<AudioSource>().clip.length;

                    Subtitle.SetActive(true);
                    Subtitle.transform.GetChild(0).gameObject.SetActive(true);

                    Subtitle.transform.GetChild(0).SendMessage("readJson");
                    // Stopping earlier timers keeps an older WaitForAudiosEnding from hiding this
                    // newly shown subtitle early.
                    StopAllCoroutines();
                    StartCoroutine(WaitForAudiosEnding(duration));
                    SetClicked();
                }
                else
                {
                    _soundGuideEN.GetComponent<AudioSource>().Pause();
                    Subtitle.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Shows the subtitle for the length of the current target's soundGuideEN clip without stopping
    /// earlier timers, so whichever WaitForAudiosEnding ends first hides it.
    /// </summary>
    void showSubtitle()
    {
        if (!(Subtitle.activeSelf))
        {
            Subtitle.SetActive(true);
        }
        targetName = GameObject.Find("ARManager").GetComponent<ARManager>().currentTargetName;
        duration = GameObject.Find(targetName).GetComponent<TargetHandler>().soundGuideEN.GetComponent<AudioSource>().clip.length;

        Subtitle.transform.GetChild(0).gameObject.SetActive(true);
        Subtitle.transform.GetChild(0).SendMessage("readJson");
        StartCoroutine(WaitForAudiosEnding(duration));
        SetClicked();
    }
}
