/*
 * After the first frame ends, plays the logo sound, then starts the main background music four
 * seconds later.
 */
using UnityEngine;
using System.Collections;

public class MainMenuUICtrl : MonoBehaviour
{
    public GameObject star;
    public GameObject danDanHand;

    public AudioSource logoAudio;
    public AudioSource mainBGM;

    void Awake()
    {
    }

    // Use this for initialization
    void Start()
    {
        StartCoroutine("startDelay");
    }

    IEnumerator startDelay()
    {
        yield return new WaitForEndOfFrame();
        logoAudio.Play();
        yield return new WaitForSeconds(4);
        mainBGM.Play();
    }

    // Update is called once per frame
    void Update()
    {

    }
}
