/*
 * Loads the ocean scene and its animal prefabs from asset bundles at startup, and places one copy
 * of each animal under this object. Start is one long coroutine. It reads the bundle URLs from
 * PlayerPrefs, then for each bundle calls Initialize to point AssetBundleManager at that URL and
 * InstantiateGameObjectAsync to load the named asset, waiting for each pair before starting the
 * next. The index passed along decides where a loaded prefab goes: a slot of AnimalsInit for an
 * animal, the scene root for -1, or the help tip panel for -2. The preloaded animals appear before
 * the loading page is hidden, and the rest load afterwards, one per frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using AssetBundles;
using Object = UnityEngine.Object;

public class AnimalsInitController : MonoBehaviour
{
    /// <summary>
    /// Set in Start, so it stays null until this component's Start has run.
    /// </summary>
    public static AnimalsInitController Instance;
    public GameObject AR_Texture_Unity;
    /// <summary>
    /// Holds the prefab for each animal, indexed like animalNames, animalURL, AnimalsPos and
    /// AnimalsScale. Start replaces it with a new array of 15 slots.
    /// </summary>
    public GameObject[] AnimalsInit;
    public string url = "http://assets.example/bundles/animals.unity3d";
    public string[] animalNames;
    /// <summary>
    /// Built in Start as fifteen URLs read from PlayerPrefs; position i must match animalNames[i].
    /// </summary>
    private string[] animalURL;
    public string assetBundleName = "yolkparkforestanimalprefab";
    public string assetBundleName_Scene = "yolkparkforestsceneprefab";
    public Vector3[] AnimalsPos;
    public Vector3[] AnimalsScale;
    [SerializeField]
    public GameObject FBX;
    [SerializeField]
    public GameObject FBXINAR;

    public Texture2D ScreenShotFromAR;
    public Texture2D CurrentTexture2D;

    public string assetName;
    public string assetName_Scene = "forestScene";
    public string currentARName;
    public string CurrentCreateARName;
    public string url_Scene;
    public bool isCreateinAR;
    /// <summary>
    /// Indices of the animals shown before the loading page closes. The later loop reads entries 0
    /// and 1, so it needs at least two entries.
    /// </summary>
    public int[] preLoadAnimIndex;
    private GameObject obj;

    public GameObject LoadingPage;
    public GameObject SceneMenu;
    public AudioSource bgm;

    // Use this for initialization
    IEnumerator Start ()
    {
        Instance = this;
        url_Scene=   PlayerPrefs.GetString("YolkParkOcean_ABUrl_SceneBG");

        // Index i here is the bundle URL for animal i, so animalNames must list the same animals
        // in the same order.
        animalURL = new string[] { PlayerPrefs.GetString("YolkParkOcean_ABUrl_whale"), PlayerPrefs.GetString("YolkParkOcean_ABUrl_tuna"), PlayerPrefs.GetString("YolkParkOcean_ABUrl_tridacna"),
            PlayerPrefs.GetString("YolkParkOcean_ABUrl_squid"), PlayerPrefs.GetString("YolkParkOcean_ABUrl_Shark"), PlayerPrefs.GetString("YolkParkOcean_ABUrl_seaturtle"),
            PlayerPrefs.GetString("YolkParkOcean_ABUrl_puffer"), PlayerPrefs.GetString("YolkParkOcean_ABUrl_moonfish"), PlayerPrefs.GetString("YolkParkOcean_ABUrl_lobster"),
            PlayerPrefs.GetString("YolkParkOcean_ABUrl_jellyfish"), PlayerPrefs.GetString("YolkParkOcean_ABUrl_seahorse"), PlayerPrefs.GetString("YolkParkOcean_ABUrl_flatfish"),
            PlayerPrefs.GetString("YolkParkOcean_ABUrl_dolphin"), PlayerPrefs.GetString("YolkParkOcean_ABUrl_crab"), PlayerPrefs.GetString("YolkParkOcean_ABUrl_coralfish") };
        AnimalsInit = new GameObject[15];

        //Load Scene file
        yield return StartCoroutine(Initialize(url_Scene, assetBundleName_Scene)); 
        // -1 makes InstantiateGameObjectAsync create the scene directly under this object's parent
        // instead of storing it in a slot.
        yield return StartCoroutine(InstantiateGameObjectAsync(assetBundleName_Scene,assetName_Scene,-1));

        //Load Animal that will be shown firstly during game started
        for (int i = 0; i < preLoadAnimIndex.Length; i++)
        {
            // The bundle name is the animal name in lowercase, while the asset name keeps its
            // case; e.g. an entry "Crab" loads asset "Crab" from bundle "crab".
            yield return StartCoroutine(Initialize(animalURL[preLoadAnimIndex[i]], animalNames[preLoadAnimIndex[i]].ToLower()));
            yield return StartCoroutine(InstantiateGameObjectAsync(animalNames[preLoadAnimIndex[i]].ToLower(),
                animalNames[preLoadAnimIndex[i]], preLoadAnimIndex[i]));
        }
        yield return new WaitForEndOfFrame ();

        Debug.Log ("1111111");

        for (int i = 0; i < preLoadAnimIndex.Length; i++)
        {
            // A slot is only filled when the asset loaded and its prefab was not null, so a failed
            // download leaves it null and that slot is skipped here.
            if (preLoadAnimIndex[i] >= 0 && AnimalsInit[preLoadAnimIndex[i]] != null)
            {
                GameObject obj = Instantiate(AnimalsInit[preLoadAnimIndex[i]]);
                // The copy is named after the prefab in lowercase plus "_ROBOT", which is the form
                // MonsterAnimationAudio.Update tests for; e.g. prefab "Dolphin" becomes
                // "dolphin_ROBOT".
                obj.name = AnimalsInit[preLoadAnimIndex[i]].name.ToLower() + "_ROBOT";
                obj.transform.SetParent(transform);
                obj.transform.localPosition = AnimalsPos[preLoadAnimIndex[i]];
                obj.transform.localScale = AnimalsScale[preLoadAnimIndex[i]];
                // Position and scale come from the per-index tables, while rotation is copied from
                // the prefab.
                obj.transform.localEulerAngles = AnimalsInit[preLoadAnimIndex[i]].transform.localEulerAngles;
            }
        }
        yield return new WaitForEndOfFrame();

        // The loading page is hidden before the start movie, and the music and the FBX effect
        // start only after the movie call returns and one more frame passes.
        LoadingPage.SetActive (false);
        Handheld.PlayFullScreenMovie(PlayerPrefs.GetString("YolkParkStartMovieUrl"), Color.black, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.AspectFit);

        yield return new WaitForEndOfFrame (); 

        bgm.Play(); 
        // Not awaited, so the help tip and the remaining animals load while the effect runs.
        StartCoroutine(CreateFX ()); 

        yield return StartCoroutine(Initialize(PlayerPrefs.GetString("YolkParkHelpTipURL"), "yolkpark_helptip"));
        // -2 makes the loaded panel a hidden child of SceneMenu and hands it to
        // ScenesCameraMoveControler.Instance.helpTip.
        yield return StartCoroutine(InstantiateGameObjectAsync("yolkpark_helptip", "Panel_HelpTip", -2));

        //Load other animals in advance and disable them
        for (int i = 0; i < animalNames.Length; i++)
        { 
            // Skips only the first two preloaded indices; e.g. with preLoadAnimIndex {3, 7} this
            // loads 0, 1, 2, 4, 5, 6, 8 and onward. animalNames must be no longer than the 15 URLs
            // and slots.
            if (preLoadAnimIndex[0] != i && i != preLoadAnimIndex[1])
            {
                yield return StartCoroutine(Initialize(animalURL[i], animalNames[i].ToLower()));
                // A failed load leaves the slot null, so that animal is skipped.
                yield return StartCoroutine(InstantiateGameObjectAsync(animalNames[i].ToLower(), animalNames[i], i));
                if (AnimalsInit[i] == null) continue;


                GameObject obj = Instantiate(AnimalsInit[i]);
                obj.name = AnimalsInit[i].name.ToLower() + "_ROBOT";
                obj.transform.SetParent(transform);
                obj.transform.localPosition = AnimalsPos[i];
                obj.transform.localScale = AnimalsScale[i];
                obj.transform.localEulerAngles = AnimalsInit[i].transform.localEulerAngles; 
                 
                // Waits one frame after each copy, so the loading and placing are spread across
                // frames.
                yield return 0;
            }
        }
        yield return new WaitForEndOfFrame (); 
    }

    /// <summary>
    /// Points AssetBundleManager at url, then starts its initialisation for the given bundle name,
    /// waiting only when a request comes back. The source URL is global to the manager, so this
    /// must run just before InstantiateGameObjectAsync for the same bundle.
    /// </summary>
    protected IEnumerator Initialize (string url, string curAssetBundleName)
    {
        AssetBundleManager.SetSourceAssetBundleURL (url);
        var request = AssetBundleManager.Initialize (curAssetBundleName);
        if (request != null)
            yield return StartCoroutine (request);
    }

    //Instantiate monster from AssetBundle
    protected IEnumerator InstantiateGameObjectAsync (string assetBundleName, string assetName, int animalIndex)
    {
        // Loads assetName from the bundle as a GameObject. An animalIndex of 0 or more stores the
        // prefab in that AnimalsInit slot without instantiating it; -1 and -2 instantiate it; any
        // other negative value drops it. A null request or a null asset leaves everything
        // unchanged.
        var startTime = Time.realtimeSinceStartup;
        // Load asset from assetBundle.
        AssetBundleLoadAssetOperation request = AssetBundleManager.LoadAssetAsync (assetBundleName, assetName, typeof(GameObject));
        if (request == null)
        {
            yield break; 
        }
        yield return StartCoroutine (request);
        // Get the asset.
        GameObject prefab = request.GetAsset<GameObject> ();

        if (prefab != null)
        { 
            if (animalIndex >= 0)
            {
                AnimalsInit[animalIndex] = prefab;
            }
            else
            {
                if (animalIndex == -1)
                {
                    GameObject obj = GameObject.Instantiate(prefab);
                    // The scene becomes a sibling of this object rather than a child.
                    obj.transform.parent = transform.parent;
                }
                if (animalIndex == -2)
                {
                    GameObject obj = GameObject.Instantiate(prefab);
                    obj.name = "Panel_HelpTip";
                    obj.transform.parent = SceneMenu.transform;
                    // Setting transform.parent keeps the world position, so the panel's anchored
                    // position and scale are reset to sit at the origin of SceneMenu at unit size.
                    obj.GetComponent<RectTransform> ().anchoredPosition3D = new Vector3(0, 0, 0);
                    obj.GetComponent<RectTransform> ().localScale = new Vector3(1, 1, 1);
                    obj.SetActive(false);
                    ScenesCameraMoveControler.Instance.helpTip = obj;
                }
            }
        }

        var elapsedTime = Time.realtimeSinceStartup - startTime;   
    }

    // Update is called once per frame
    void Update ()
    { 
    }

    //敬请期待中的方式
    public void CreateMonsterInAR(string MonsterTarget,GameObject parent, Transform target)
    {
    } 
     
    /// <summary>
    /// Runs as a coroutine. It plays FBXINAR's particles, child systems included, together with its
    /// sound, then stops the particles after 2 seconds.
    /// </summary>
    public IEnumerator ShowAREffect()
    {
        FBXINAR.GetComponent<ParticleSystem>().Play(true);
        FBXINAR.GetComponent<AudioSource>().Play();

        yield return new WaitForSeconds(2f);
        FBXINAR.GetComponent<ParticleSystem>().Stop(true);
    }

    public void DestoryMonsterInAR(bool flag)
    {
    } 
     
    /// <summary>
    /// Instantiates a copy for every AnimalsInit slot except the first two preloaded indices, one
    /// per frame, with the same naming and placement as Start. Every slot it visits must already
    /// hold a prefab.
    /// </summary>
    IEnumerator CreatMonsterFromList()
    {
        for (int i = 0; i < AnimalsInit.Length; i++)
        {
            if (preLoadAnimIndex[0] != i && i != preLoadAnimIndex[1])
            { 
                GameObject obj = Instantiate(AnimalsInit[i]);
                obj.name = AnimalsInit[i].name.ToLower() + "_ROBOT";
                obj.transform.SetParent(transform);
                obj.transform.localPosition = AnimalsPos[i];
                obj.transform.localScale = AnimalsScale[i];
                obj.transform.localEulerAngles = AnimalsInit[i].transform.localEulerAngles;
                yield return 0;
            }
        } 
        yield return 0;
    }

    /// <summary>
    /// Waits for the end of the frame, plays FBX's particles with their children and its sound for
    /// 4 seconds, then stops both.
    /// </summary>
    IEnumerator CreateFX()
    {
        yield return new WaitForEndOfFrame();
        FBX.GetComponent<ParticleSystem>().Play(true);
        FBX.GetComponent<AudioSource>().Play();

        yield return new WaitForSeconds(4f);
        FBX.GetComponent<ParticleSystem>().Stop(true);
        FBX.GetComponent<AudioSource>().Stop();
    }


    public void SetScreenShotToCurrentMonster()
    {
    }
}
