using UnityEngine;
using System.Collections;

/// <summary>
/// The component on each image target (tag "ImgTarget"), named by the models' ScanModelInfo: its
/// model, its sounds and the effects ARManager shows on it. Its model is its first child until
/// SetCurModel names the showroom's copy.
/// </summary>
public class TargetHandler : MonoBehaviour
{
    /// <summary>Sound objects by number: 1 when the model shows, 2 with its action (3 and 4 are the guides).</summary>
    public GameObject[] sounds = new GameObject[0];
    public GameObject soundGuideCN;
    public GameObject soundGuideEN;
    /// <summary>Where the action's effect starts (the model's "FirePos"); the model itself when unset.</summary>
    public GameObject firePos;
    /// <summary>Models whose action moves them away: each press puts them back at their place first.</summary>
    public string[] specialModels = new string[0];

    private GameObject curModel;

    private ARManager arManager
    {
        get { return GameObject.Find("ARManager").GetComponent<ARManager>(); }
    }

    void Awake()
    {
        if (transform.childCount > 0)
        {
            curModel = transform.GetChild(0).gameObject;
        }
    }

    public void SetCurModel(GameObject model)
    {
        curModel = model;
    }

    /// <summary>
    /// Plays sound i; 0, or a number this target has no sound for (ARManager sends 10 to every
    /// target), stops them all.
    /// </summary>
    public void PlaySound(int i)
    {
        GameObject sound = i == 3 ? soundGuideCN : i == 4 ? soundGuideEN : i > 0 && i < sounds.Length ? sounds[i] : null;
        if (sound != null)
        {
            sound.GetComponent<AudioSource>().Play();
            return;
        }
        foreach (GameObject s in sounds)
        {
            if (s != null) s.GetComponent<AudioSource>().Stop();
        }
        soundGuideCN.GetComponent<AudioSource>().Stop();
        soundGuideEN.GetComponent<AudioSource>().Stop();
    }

    /// <summary>
    /// The target is found: its model shows and becomes the one the AR view scales and turns; a
    /// newly found target (true) also gets the rising light ring.
    /// </summary>
    public void PlayOnActive(bool newTarget)
    {
        curModel.SetActive(true);
        arManager.modelActivedInARScene = curModel;
        PlaySound(1);
        if (newTarget)
        {
            arManager.ShowDifferentParticles(1, true, transform.position);
        }
    }

    /// <summary>The target is lost: its effects end and its model hides.</summary>
    public void OnDeactive()
    {
        StopAllCoroutines();
        arManager.ShowDifferentParticles(3, false, Vector3.zero);
        curModel.SetActive(false);
        if (arManager.modelActivedInARScene == curModel)
        {
            arManager.modelActivedInARScene = null;
        }
    }

    /// <summary>
    /// Plays the model's action clip; when it ends, ARManager's effect of that number (2 smoke,
    /// 4 a hit) shows at the fire position.
    /// </summary>
    public void PlayModelAni(int effect)
    {
        StartCoroutine(ModelAni(effect));
    }

    IEnumerator ModelAni(int effect)
    {
        Animation anim = curModel.GetComponent<Animation>();
        if (anim != null)
        {
            anim.Play("Take 0010");
            yield return new WaitForSeconds(anim.GetClip("Take 0010").length);
            anim.Play("Take 001");
        }
        arManager.ShowDifferentParticles(effect, true, (firePos != null ? firePos : curModel).transform.position);
    }

    public void AdjustSpecialModel(string modelName, int press)
    {
        if (curModel != null && System.Array.IndexOf(specialModels, modelName) >= 0)
        {
            curModel.transform.localPosition = Vector3.zero;
            curModel.transform.localRotation = Quaternion.identity;
        }
    }

    /// <summary>Back to the idle clip, with no action or effect still to come.</summary>
    public void InitAnimState()
    {
        StopAllCoroutines();
        if (curModel != null && curModel.GetComponent<Animation>() != null)
        {
            curModel.GetComponent<Animation>().Play("Take 001");
        }
    }
}
