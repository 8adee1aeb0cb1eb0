/*
 * Runs an AR scene in Unity. It loads one model per request from asset bundles, plays particle
 * effects with their sounds, and steers the AR camera. Start waits briefly, then finds the AR
 * camera and builds a flat quad mesh, unless isUseInMain is set. It then fills parallel tables of
 * bundle names and download URLs for four categories. LoadTargetAsset turns a name in the category
 * chosen by selectType into a URL. LoadAssetBundle and Initialize prepare AssetBundleManager, and
 * InstantiateGameObjectAsync creates the prefab and caches it by name; callers poll curLoadModel
 * and loadCurModelFinished for the result. Update moves the blink effect and eases the camera
 * toward a preset pose, while ShowDifferentParticles spawns and destroys effect instances kept in
 * private fields.
 */
using UnityEngine;

using System.Collections;
using UnityEngine.UI;
using AssetBundles;
using System;
using System.Collections.Generic;
using DG.Tweening;

/// <summary>
/// When isUseInMain is false, Start needs an active scene object named ARCamera and a MeshFilter on
/// myTransform; if either is missing, the calls on them throw a NullReferenceException.
/// </summary>
public class ARManager : MonoBehaviour
{

    /// <summary>
    /// "noname" marks that no target is set. Update shifts the camera only when both names hold a
    /// real target, and ComparingTargetName treats any difference between the two as a target
    /// change.
    /// </summary>
    public string currentTargetName = "noname";
    public string targetNameTemp = "noname";

    /// <summary>
    /// SwapParticle indexes these arrays with 1 to 5 and StartMove uses particleExample[0], so
    /// particleExample needs at least six prefabs. particleExample_gallery is read only by
    /// SwapParticle, through the indexes it uses.
    /// </summary>
    public GameObject[] particleExample;
    public GameObject[] particleExample_gallery;

    /// <summary>
    /// When true, SwapParticle takes its prefabs from particleExample_gallery instead of
    /// particleExample. The blink effect in StartMove always comes from particleExample.
    /// </summary>
    public bool showInGallery = false;
    /// <summary>
    /// While true and both target names are set, Update calls ShiftCameraToLookAtModel every frame.
    /// InitARScene and ChangeModelInScene clear it.
    /// </summary>
    public bool shiftCameraTrigger = false;
    /// <summary>
    /// Static destination for the camera in ShiftCameraToLookAtModel, shared by every ARManager
    /// instance.
    /// </summary>
    private static Vector3 preSetPos = new Vector3(0, 1000, -1400);

    public Transform myTransform;

    public GameObject loadScreenPic;
    public GameObject soundShine;//闪闪光芒的声音
    public GameObject soundWall;//光环的声音
    public GameObject soundSmoke;//爆炸的声音

    private GameObject lightWall;
    private GameObject explosion;
    private GameObject blink;
    private GameObject hitRed;
    private GameObject groundExplosion;
    private GameObject explosionFire;


    /// <summary>
    /// State for MoveParticle. rotSpeed is in degrees per second around the world Y axis, and
    /// moveSpeed is in units per second along the effect's own forward axis.
    /// </summary>
    private Vector3 dirToOriPoint;
    private float disToOriPoint;
    private Vector3 currentPos;
    private bool startMoveTrigger = false;
    private float rotSpeed = 200;
    private float moveSpeed = 100;

    private static Quaternion preSetRot;
    /// <summary>
    /// Found by name in Start, and only when isUseInMain is false.
    /// </summary>
    private GameObject ARCameraIns;
    public Transform ARCameraInsTransform;

    private float screenWidth;
    private float screenHeight;

    /// <summary>
    /// makePlane sets both half-extents to the same size, so the quad is square whatever the
    /// screen's aspect. With size1 = 540, each side is 1080 units long.
    /// </summary>
    private float planeHalfWidth;
    private float planeHalfHeight;
    private const float size1 = 540;

    /// <summary>
    /// Mesh buffers kept as fields; makePlane rebuilds them on each call.
    /// </summary>
    private Vector3[] vertices;
    private Vector2[] uvs;
    private Vector3[] normals;
    private int[] triangles;

    /// <summary>
    /// Hidden whenever a previous target is deactivated in InitARScene or ChangeModelInScene.
    /// </summary>
    public GameObject Subtitle;

    private void Awake()
    {

    }

    // Use this for initialization
    IEnumerator Start()
    {
        // All the work below runs one tenth of a second after the object starts. Anything that
        // calls LoadTargetAsset before then matches against the arrays' serialized contents, not
        // the tables filled here.
        yield return new WaitForSeconds(0.1f);
        // With isUseInMain set, the camera lookup, the screen size capture and the plane are
        // skipped, and Update does nothing either. The bundle tables are still filled.
        if (!isUseInMain)
        {
            // GameObject.Find returns null if no active object has this exact name, and the next
            // line then throws.
            ARCameraIns = GameObject.Find("ARCamera");
            ARCameraInsTransform = ARCameraIns.transform;

            currentTargetName = "noname";
            targetNameTemp = "noname";

            // The screen size is read once. makePlane builds a mesh only when the width is greater
            // than the height, so in portrait no mesh is assigned.
            screenWidth = Screen.width;
            screenHeight = Screen.height;
            
            makePlane(size1);
        }


        // Each name table pairs by index with its URL table: entry i of the names is the bundle at
        // entry i of the URLs. LoadTargetAsset relies on this pairing, so an entry must be added,
        // removed or reordered in both arrays together. The names are matched case-sensitively
        // against assetName, and are lowercased to form the bundle name.
        assetBundleName_Animal_Single = new string[20] {
            "Rot_Wolf",
            "Rot_Mantis",
            "Rot_Frog",
            "Rot_Cat",
            "Rot_Leapard",
            "Rot_Gorilla",
            "Rot_Shark",
            "Rot_Deer",
            "Rot_Elephant",
            "Rot_Tiger",
            "Rot_Whale",
            "Rot_Fox",
            "Rot_Hippo",
            "Rot_Eagle",
            "Rot_Dragonfly",
            "Rot_Crocodile",
            "Rot_Horse",
            "Rot_Dog",
            "Rot_Snake",
            "Rot_Turtle"
        };

        // Download address for each animal bundle, in the same order as
        // assetBundleName_Animal_Single.
        url_Animals_Single = new string[20] {
            "http://cdn.example/2017/11/23/5d6f82394013306080f778628d59383e.unity3d",
            "http://cdn.example/2017/11/23/a1d74b8f4032ad2180929dbb69e5f1be.unity3d",
            "http://cdn.example/2017/11/23/810d8d3a40f85f978060f986ac0311c1.unity3d",
            "http://cdn.example/2017/11/23/e39f058840899d0180983de01f0a3722.unity3d",
            "http://cdn.example/2017/11/23/425419ac409f2cd280a1709376af6d1b.unity3d",
            "http://cdn.example/2017/11/23/21c462974090906c80ee78fe711a02bc.unity3d",
            "http://cdn.example/2017/11/23/bfdb5811403745f4805f022fbd7c50c6.unity3d",
            "http://cdn.example/2017/11/23/2287f80a40106a5f802f5b948ada61cf.unity3d",
            "http://cdn.example/2017/11/23/ea8ed8f940a1a9a980a876eff3f6bdb5.unity3d",
            "http://cdn.example/2017/11/23/6c5ea7134074df358000379afbd42729.unity3d",
            "http://cdn.example/2017/11/23/78706783407a23ec807a56f1f2ef3dbe.unity3d",
            "http://cdn.example/2017/11/23/eeb489254044ac67807f40327839bda2.unity3d",
            "http://cdn.example/2017/11/23/92510344405b38988029b4782c3934e8.unity3d",
            "http://cdn.example/2017/11/23/0dbe14384014fb2180ac348ab2801b1e.unity3d",
            "http://cdn.example/2017/11/23/0ae61dfc409ea6e08094ecde3160b85d.unity3d",
            "http://cdn.example/2017/11/23/775f227340ee22bd8066e0d14ad24a81.unity3d",
            "http://cdn.example/2017/11/23/83d510e3400f8bbf808b4c5fe11a3f24.unity3d",
            "http://cdn.example/2017/11/23/0b5fbaec40257612809764adb907ee14.unity3d",
            "http://cdn.example/2017/11/23/2c11d04c40ee4da6803a52f53362a386.unity3d",
            "http://cdn.example/2017/11/23/591d7e3540045f5580d3375281ab5477.unity3d",
        };

        // Vehicle names; their URLs are at the same indexes in url_Vehicles_Single.
        assetBundleName_Vehicle_Single = new string[20] {
            "Rot_Freighter",
            "Rot_Airship",
            "Rot_Kayaking",
            "Rot_Airliner",
            "Rot_MaglevTrain",
            "Rot_Rickshaw",
            "Rot_Car",
            "Rot_Woodboat",
            "Rot_Ambulance",
            "Rot_Moto",
            "Rot_Helicopter",
            "Rot_Train",
            "Rot_Bus",
            "Rot_Hovercraft",
            "Rot_Carriage",
            "Rot_Tramcar",
            "Rot_Sailboat",
            "Rot_Bicycle",
            "Rot_FireBalloon",
            "Rot_Truck"
        };

        // Download address for each vehicle bundle, in the same order as
        // assetBundleName_Vehicle_Single.
        url_Vehicles_Single = new string[20] {
           "http://cdn.example/2017/11/23/04b0e9ec40538f46808e248e082f56a9.unity3d",
            "http://cdn.example/2017/11/23/eb4bf2f14069f44f80414c6a0fb0b4e8.unity3d",
            "http://cdn.example/2017/11/23/c01512af403f1669805261ad0fb754de.unity3d",
            "http://cdn.example/2017/11/23/7f0c6871404bc11380c6074a312d58c6.unity3d",
            "http://cdn.example/2017/11/23/9390e431404b016580e6709115256aac.unity3d",
            "http://cdn.example/2017/11/23/9d74115d4009930480fb10e35c80302a.unity3d",
            "http://cdn.example/2017/11/23/40de2b6a409f23a78083d4fd387daf3b.unity3d",
            "http://cdn.example/2017/11/23/6cfc892940bfd56a80c721042b679391.unity3d",
            "http://cdn.example/2017/11/23/738e4d05402a97a38096e952a3beaecd.unity3d",
            "http://cdn.example/2017/11/23/048d76d740c0b97c80a32f1956565864.unity3d",
            "http://cdn.example/2017/11/23/368e265540dcf1e680c52106645b8da9.unity3d",
            "http://cdn.example/2017/11/23/a30b53fc403d01f080637a23ff83710d.unity3d",
            "http://cdn.example/2017/11/23/83aff86240994899804bf563ff74fc77.unity3d",
            "http://cdn.example/2017/11/23/1c34691a40beda3a8096f0932cd97dc5.unity3d",
            "http://cdn.example/2017/11/23/330876894011c34180e062ed6269ed2f.unity3d",
            "http://cdn.example/2017/11/23/af51f650407711b980c70db7a2534d3c.unity3d",
            "http://cdn.example/2017/11/23/7ef83f9140229fd4801d3744ecdf95cf.unity3d",
            "http://cdn.example/2017/11/23/a81747b040b5c35180737d1c2892d293.unity3d",
            "http://cdn.example/2017/11/23/0277f21a40e6586e80769b2ef5cf55b0.unity3d",
            "http://cdn.example/2017/11/23/8093c46b40b6bb488063a21cfa3d2195.unity3d",
        };

        // Dinosaur names; their URLs are at the same indexes in url_Dinosaurs_Single.
        assetBundleName_Dinosaur_Single = new string[20] {
            "Rot_Suchominus",
            "Rot_Cryolophosaurus",
            "Rot_Gigantoraptor",
            "Rot_Monolophosaurus",
            "Rot_Tarbosaurus",
            "Rot_Coelophysis",
            "Rot_Tyrannosaurus",
            "Rot_Parasaurolophus",
            "Rot_Quetzalcoatlus",
            "Rot_Pterosaur",
            "Rot_Stegosaurus",
            "Rot_Triceratops",
            "Rot_Spinosaurus",
            "Rot_Diplodocus",
            "Rot_Avacertops",
            "Rot_Plesiosaurus",
            "Rot_Liopleurodon",
            "Rot_Brachiosaurus",
            "Rot_Mosasaurs",
            "Rot_Microaptor"
        };
        // Download address for each dinosaur bundle, in the same order as
        // assetBundleName_Dinosaur_Single.
        url_Dinosaurs_Single = new string[20] {
            "http://cdn.example/2017/11/23/8ca808bf405179aa804923daeb393701.unity3d",
            "http://cdn.example/2017/11/23/d879e43540327f4e80526337db5a42ed.unity3d",
            "http://cdn.example/2017/11/23/5ecfefee407dc7058055b9c86c1b3828.unity3d",
            "http://cdn.example/2017/11/23/f29dfe134019f205804cb02a0671dbe9.unity3d",
            "http://cdn.example/2017/11/23/c02fade140c27127803ae44dc0b15b57.unity3d",
            "http://cdn.example/2017/11/23/19a6b6c840b84383801ee5a7961912cf.unity3d",
            "http://cdn.example/2017/11/23/a4e267b140a5d8e9807b350fe768f2f0.unity3d",
            "http://cdn.example/2017/11/23/01632a6640569d1180dfc343e027dfee.unity3d",
            "http://cdn.example/2017/11/23/2a58f82740290f4b808a42ab3e149a20.unity3d",
            "http://cdn.example/2017/11/23/4d64f35040869c4980aded674d20896b.unity3d",
            "http://cdn.example/2017/11/23/495b9eea40422ffc807d77f4cb9e71a8.unity3d",
            "http://cdn.example/2017/11/23/7fb100bb40a3f104808ffbef00639490.unity3d",
            "http://cdn.example/2017/11/23/6c76406f402dccb38001d3ec32401969.unity3d",
            "http://cdn.example/2017/11/23/8887309140bb7a73806462957f0816d4.unity3d",
            "http://cdn.example/2017/11/23/63324074405d5e3a805bc15d6a080fdf.unity3d",
            "http://cdn.example/2017/11/23/2b321e1e400909fe80a784b9311d8cc6.unity3d",
            "http://cdn.example/2017/11/23/58d2a67a40e9d7b98023eb09f99d888c.unity3d",
            "http://cdn.example/2017/11/23/6ce9102540a8440b801e270faae9b773.unity3d",
            "http://cdn.example/2017/11/23/d56ed6a440f367c9804709baafe4121d.unity3d",
            "http://cdn.example/2017/11/23/b98055da408cd530804377d4ebb3594c.unity3d",
        };

        // The weapon tables hold 30 entries each, unlike the 20 of the other categories; both
        // arrays must keep the same length.
        assetBundleName_Weapon_Single = new string[30] {
            "Rot_Warship",
            "Rot_AutomaticRifle",
            "Rot_Roer",
            "Rot_Crossbow",
            "Rot_Cannon",
            "Rot_Grenade",
            "Rot_Sword",
            "Rot_Semi-automaticPistol",
            "Rot_RocketLauncher",
            "Rot_Broadsword",
            "Rot_RocketGun",
            "Rot_AutomaticPistol",
            "Rot_Howitzer",
            "Rot_Gunship",
            "Rot_Stick",
            "Rot_Mortar",
            "Rot_Halberd",
            "Rot_Figher",
            "Rot_Bomber",
            "Rot_MachineGun",
            "Rot_Submarine",
            "Rot_Shotgun",
            "Rot_Tank",
            "Rot_Semi-automaticRifle",
            "Rot_Blunderbuss",
            "Rot_SniperRifle",
            "Rot_ArmoredCar",
            "Rot_TransportPlane",
            "Rot_Fiveshooter",
            "Rot_AircraftCarrier"
        };
        // Download address for each weapon bundle, in the same order as
        // assetBundleName_Weapon_Single.
        url_Weapons_Single = new string[30] {
            "http://cdn.example/2017/11/23/8a2f8185404dd1108016ea092c5d1cee.unity3d",
            "http://cdn.example/2017/11/23/8572566740b259f580a622b63a11c79e.unity3d",
            "http://cdn.example/2017/11/23/0f51cbfa40fe2fed80ebe90c20217062.unity3d",
            "http://cdn.example/2017/11/23/f85183c140109d1780622a99a16730a0.unity3d",
            "http://cdn.example/2017/11/23/8d12729940db8896803c42eacbd5bfac.unity3d",
            "http://cdn.example/2017/11/23/0b0b135140e224ae807922a5ce3185f3.unity3d",
            "http://cdn.example/2017/11/23/e9cfdbe940969e418000913d47d1ed7d.unity3d",
            "http://cdn.example/2017/11/23/3288e3734055f280804e845b807b9879.unity3d",
            "http://cdn.example/2017/11/23/9bc9e99840e07ef18060b2e27cc2ac56.unity3d",
            "http://cdn.example/2017/11/23/0815a6ca40133ff480ac062a2b0a41a5.unity3d",
            "http://cdn.example/2017/11/23/3902d10940447ff0809a87e233db550d.unity3d",
            "http://cdn.example/2017/11/23/9422d86f40f388ad80538755fb67f247.unity3d",
            "http://cdn.example/2017/11/23/6e80626a400c99a880f767ebc524a940.unity3d",
            "http://cdn.example/2017/11/23/1c0e47ac408c823a8045cb3f056aca72.unity3d",
            "http://cdn.example/2017/11/23/f4090f5740255e3980a29c32917c871b.unity3d",
            "http://cdn.example/2017/11/23/b1a361ed408d6e24807759aa40227c14.unity3d",
            "http://cdn.example/2017/11/23/ddc136a140ac21c980747508206c4daf.unity3d",
            "http://cdn.example/2017/11/23/5c4a7b77403dfacd80a4da37424c4bc2.unity3d",
            "http://cdn.example/2017/11/23/7012f34740011d1580ebdbe11179c7ec.unity3d",
            "http://cdn.example/2017/11/23/1013935d402dba51804ea598b2ee1456.unity3d",
            "http://cdn.example/2017/11/23/d1cabf6940a7abcb806c73cfe828b0e0.unity3d",
            "http://cdn.example/2017/11/23/595ad566402e3329804ff7a190f4c842.unity3d",
            "http://cdn.example/2017/11/23/63eacbff403b37e88098ee3429983c06.unity3d",
            "http://cdn.example/2017/11/23/43eb77a3401332a9809bd7dc7eb51109.unity3d",
            "http://cdn.example/2017/11/23/2421923f402ae2dc80ce1d60f7a0e8c5.unity3d",
            "http://cdn.example/2017/11/23/0df6b34a404525b980866f1d6a07cee0.unity3d",
            "http://cdn.example/2017/11/23/ee98e48d40aae113809b4232eeba19b1.unity3d",
            "http://cdn.example/2017/11/23/f1c088d840bb1e778017d76a9c9409b9.unity3d",
            "http://cdn.example/2017/11/23/eaafa10840b9c7c4802a516759272821.unity3d",
            "http://cdn.example/2017/11/23/1abefbff402889d780b4351949c85118.unity3d",
        };

    }

    public List<GameObject> ScanModelList; //场景中扫码生成的模型列表
    /// <summary>
    /// Names of the models already instantiated. InstantiateGameObjectAsync adds each one together
    /// with its object in ScanModelList_Inst, and LoadTargetAsset checks this list to reuse an
    /// existing instance instead of downloading it again.
    /// </summary>
    public List<string> ScanModeNameList; //场景中扫码生成的模型列表
    /// <summary>
    /// Instances created by InstantiateGameObjectAsync. Each is renamed to its asset name, so
    /// LoadTargetAsset can find it again by comparing names.
    /// </summary>
    public List<GameObject> ScanModelList_Inst; //场景中扫码生成的模型列表

    string curURL;
    string curAssetBundleName;

    /// <summary>
    /// Category-wide bundle addresses, used only by the LoadAssetBundle_Vehicle, _Weapon, _Animal
    /// and _Dinosaur coroutines.
    /// </summary>
    private string url_Animal = "http://cdn.example/2017/07/03/edad20e04030e79580d4438be0e04271.unity3d";
    private string url_Dinosaur = "http://cdn.example/2017/07/03/29fa6f4c40523a708029117244e42d13.unity3d";
    private string url_Vehicle = "http://cdn.example/2017/07/04/71aae9f8400200d58036abb435001986.unity3d";
    private string url_Weapon = "http://cdn.example/2017/07/04/d0d9f9a2400ea5eb80437f1c29f8ce34.unity3d";


    /// <summary>
    /// Category-wide bundle names, passed with the addresses above to Initialize and
    /// InstantiateGameObjectAsync.
    /// </summary>
    public string assetBundleName_Vehicle = "yolkworld_vehicle";
    public string assetBundleName_Animal = "yolkworld_animal";
    public string assetBundleName_Dinosaur = "yolkworld_dinosaur";
    public string assetBundleName_Weapon = "yolkworld_weapon";


    public string[] assetBundleName_Animal_Single;
    public string[] url_Animals_Single;

    public string[] assetBundleName_Vehicle_Single;
    public string[] url_Vehicles_Single;

    public string[] assetBundleName_Dinosaur_Single;
    public string[] url_Dinosaurs_Single;

    public string[] assetBundleName_Weapon_Single;
    public string[] url_Weapons_Single;

    public bool weaponABReady;
    public bool vehicleABReady;
    public bool dinosaurABReady;

    /// <summary>
    /// Completion handshake with callers. LoadTargetAsset clears loadCurModelFinished, and it
    /// becomes true only once curLoadModel holds the matching instance. If the name matches no
    /// table entry, or the asset request comes back null, the flag stays false.
    /// </summary>
    public GameObject curLoadModel;
    public bool loadCurModelFinished = false;

    public GameObject LoadingPage;
    public GameObject Panel_Main;
    public GameObject modelActivedInARScene;
    /// <summary>
    /// In the switches in this class, 0 is weapon, 1 animal, 2 dinosaur and 3 vehicle. Any other
    /// value makes LoadTargetAsset and BackToMain do nothing.
    /// </summary>
    public int selectType; //type of yelk, weapon, vehicle, dinosaur
    /// <summary>
    /// Each flag chooses the loading UI: the full LoadingPage while it is false, the smaller
    /// loadingModel once a load has completed. The generic LoadAssetBundle reads and sets only
    /// firstLoad_Animal, whatever the category.
    /// </summary>
    bool firstLoad_Vehicle = false;
    bool firstLoad_Dinosaur = false;
    bool firstLoad_Weapon = false;
    public bool firstLoad_Animal = false;

    /// <summary>
    /// Shown instead of LoadingPage for loads after the first.
    /// </summary>
    public GameObject loadingModel;//点击蛋的时候的加载动画
    /// <summary>
    /// When true, Start skips its camera and plane setup and Update does nothing.
    /// </summary>
    public bool isUseInMain = false;




    /// <summary>
    /// Clears firstLoad_Animal, so the next load again shows the full LoadingPage. It then unloads
    /// every single-model bundle of the current category. ScanModeNameList and ScanModelList_Inst
    /// are left unchanged, so a later LoadTargetAsset for a name loaded before still takes the
    /// reuse branch.
    /// </summary>
    public void BackToMain()
    {
        print("unload ab~");
        firstLoad_Animal = false;
        //重置, 卸载下载内容
        switch (selectType)
        {
            case 0: //weapon
                for (int i = 0; i < assetBundleName_Weapon_Single.Length; i++)
                {
                    // Bundles are registered under the lowercased name that LoadTargetAsset passes
                    // to LoadAssetBundle, so the same lowercasing is needed here to unload them.
                    AssetBundleManager.UnloadAssetBundle(assetBundleName_Weapon_Single[i].ToLower());
                }
                break;

            case 1: //animal
                for (int i = 0; i < assetBundleName_Animal_Single.Length; i++)
                {
                    AssetBundleManager.UnloadAssetBundle(assetBundleName_Animal_Single[i].ToLower());
                }
                break;

            case 2: //dinosaur
                for (int i = 0; i < assetBundleName_Animal_Single.Length; i++)
                {
                    AssetBundleManager.UnloadAssetBundle(assetBundleName_Dinosaur_Single[i].ToLower());
                }
                break;

            case 3: //vehicle
                for (int i = 0; i < assetBundleName_Animal_Single.Length; i++)
                {
                    AssetBundleManager.UnloadAssetBundle(assetBundleName_Vehicle_Single[i].ToLower());
                }
                break;

            default:
                break;

        }


    }

    /// <summary>
    /// Category-wide loader: it shows a loading UI, waits for the whole category bundle to
    /// initialize, hides the UI, then starts instantiating assetName from that bundle. The other
    /// three category loaders below work the same way with their own URL, bundle name and
    /// first-load flag.
    /// </summary>
    private IEnumerator LoadAssetBundle_Vehicle(string assetName)
    {

        if (!firstLoad_Vehicle)
        {
            LoadingPage.SetActive(true);
        }
        else
        {
            loadingModel.SetActive(true);
        }


        // Yielding on the started coroutine keeps the loading UI up until Initialize has finished.
        yield return StartCoroutine(Initialize(url_Vehicle, assetBundleName_Vehicle));
        Debug.LogError("Vehicle ab ready now~");

        if (!firstLoad_Vehicle)
        {
            LoadingPage.SetActive(false);
            firstLoad_Vehicle = true;
        }
        else
        {
            loadingModel.SetActive(false);
        }

        // Started but not awaited, so this coroutine ends while the prefab is still loading;
        // callers learn of completion through loadCurModelFinished. The index 1 selects the branch
        // that caches the instance.
        StartCoroutine(InstantiateGameObjectAsync(assetBundleName_Vehicle, assetName, 1));

    }

    private IEnumerator LoadAssetBundle_Weapon(string assetName)
    {

        if (!firstLoad_Weapon)
        {
            LoadingPage.SetActive(true);
        }
        else
        {
            loadingModel.SetActive(true);
        }

        // Yields until Initialize has finished for the weapon bundle, so the loading UI stays
        // visible during that time.
        yield return StartCoroutine(Initialize(url_Weapon, assetBundleName_Weapon));
        Debug.LogError("Weapon ab ready now~");

        if (!firstLoad_Weapon)
        {
            LoadingPage.SetActive(false);
            firstLoad_Weapon = true;
        }
        else
        {
            loadingModel.SetActive(false);
        }

        // Not awaited, like the vehicle loader; the index 1 caches the new instance by name.
        StartCoroutine(InstantiateGameObjectAsync(assetBundleName_Weapon, assetName, 1));
    }


    private IEnumerator LoadAssetBundle_Animal(string assetName)
    {

        if (!firstLoad_Animal)
        {
            LoadingPage.SetActive(true);
        }
        else
        {
            loadingModel.SetActive(true);
        }

        // Yields until Initialize has finished for the animal bundle, so the loading UI stays
        // visible during that time.
        yield return StartCoroutine(Initialize(url_Animal, assetBundleName_Animal));
        Debug.LogError("Animal ab ready now~");

        if (!firstLoad_Animal)
        {
            // 之前没下载过
            LoadingPage.SetActive(false);
            firstLoad_Animal = true;
        }
        else
        {
            loadingModel.SetActive(false);
        }

        // Not awaited; completion is reported through curLoadModel and loadCurModelFinished.
        StartCoroutine(InstantiateGameObjectAsync(assetBundleName_Animal, assetName, 1));

    }

    private IEnumerator LoadAssetBundle_Dinosaur(string assetName)
    {

        if (!firstLoad_Dinosaur)
        {
            LoadingPage.SetActive(true);
        }
        else
        {
            loadingModel.SetActive(true);
        }

        // Yields until Initialize has finished for the dinosaur bundle, so the loading UI stays
        // visible during that time.
        yield return StartCoroutine(Initialize(url_Dinosaur, assetBundleName_Dinosaur));
        Debug.LogError("Dinosaur ab ready now~");

        if (!firstLoad_Dinosaur)
        {
            LoadingPage.SetActive(false);
            firstLoad_Dinosaur = true;
        }
        else
        {
            loadingModel.SetActive(false);
        }

        // Not awaited; the index 1 caches the new instance by name.
        StartCoroutine(InstantiateGameObjectAsync(assetBundleName_Dinosaur, assetName, 1));
    }

    /// <summary>
    /// The loader LoadTargetAsset uses for every category. It takes the bundle's URL and its
    /// lowercase name explicitly, and assetName keeps the table's original case for the asset
    /// lookup. Its first-load flag is firstLoad_Animal for all categories, so after any first load,
    /// later loads show loadingModel until BackToMain clears the flag.
    /// </summary>
    private IEnumerator LoadAssetBundle(string url, string assetBundleName, string assetName)
    {

        if (!firstLoad_Animal)
        {
            LoadingPage.SetActive(true);
        }
        else
        {
            loadingModel.SetActive(true);
        }

        // Waits for Initialize to finish before hiding the loading UI and starting instantiation.
        yield return StartCoroutine(Initialize(url, assetBundleName));
        Debug.LogError("Animal ab ready now~");

        if (!firstLoad_Animal)
        {
            LoadingPage.SetActive(false);
            firstLoad_Animal = true;
        }
        else
        {
            loadingModel.SetActive(false);
        }

        // Not awaited; InstantiateGameObjectAsync sets curLoadModel and loadCurModelFinished when
        // the instance exists.
        StartCoroutine(InstantiateGameObjectAsync(assetBundleName, assetName, 1));

    }


    /// <summary>
    /// The base URL goes to AssetBundleManager through a static call, not with the request, so it
    /// must be set before Initialize for the request to use it. A null request means there is
    /// nothing to wait for, and the coroutine ends at once.
    /// </summary>
    protected IEnumerator Initialize(string url, string curAssetBundleName)
    {
        AssetBundleManager.SetSourceAssetBundleURL(url);
        var request = AssetBundleManager.Initialize(curAssetBundleName);
        if (request != null)
            yield return StartCoroutine(request);

    }

    /// <summary>
    /// Finds assetName in the name table of the category selected by selectType. For example, with
    /// selectType 1 and "Rot_Cat" the match is index 3, which starts
    /// LoadAssetBundle(url_Animals_Single[3], "rot_cat", "Rot_Cat"). A name that has already been
    /// instantiated is reused without a download unless onlyLoadAB is set.
    /// </summary>
    public void LoadTargetAsset(string assetName, bool onlyLoadAB = false)
    {

        // Cleared first, so a caller polling the flag cannot mistake the previous model's
        // completion for this one.
        loadCurModelFinished = false;

        // This branch skips the reuse check, so a model already in the scene is downloaded and
        // instantiated again, adding a second entry with the same name to both lists.
        if (onlyLoadAB)
        {
            print("only load model from ab ~ " + assetName + " " + selectType);


            switch (selectType)
            {
                case 0: //weapon
                    // The loop has no break and keeps scanning after a match; the name tables
                    // filled in Start hold each name once.
                    for (int i = 0; i < assetBundleName_Weapon_Single.Length; i++)
                    {
                        if (assetBundleName_Weapon_Single[i] == assetName)
                        {
                            StartCoroutine(LoadAssetBundle(url_Weapons_Single[i], assetBundleName_Weapon_Single[i].ToLower(), assetBundleName_Weapon_Single[i]));
                        }
                    }
                    break;

                case 1: //animal
                    for (int i = 0; i < assetBundleName_Animal_Single.Length; i++)
                    {
                        if (assetBundleName_Animal_Single[i] == assetName)
                        {
                            StartCoroutine(LoadAssetBundle(url_Animals_Single[i], assetBundleName_Animal_Single[i].ToLower(), assetBundleName_Animal_Single[i]));
                        }
                    }
                    break;

                case 2: //dinosaur
                    for (int i = 0; i < assetBundleName_Dinosaur_Single.Length; i++)
                    {
                        if (assetBundleName_Dinosaur_Single[i] == assetName)
                        {
                            StartCoroutine(LoadAssetBundle(url_Dinosaurs_Single[i], assetBundleName_Dinosaur_Single[i].ToLower(), assetBundleName_Dinosaur_Single[i]));
                        }
                    }
                    break;

                case 3: //vehicle
                    for (int i = 0; i < assetBundleName_Vehicle_Single.Length; i++)
                    {
                        if (assetBundleName_Vehicle_Single[i] == assetName)
                        {
                            StartCoroutine(LoadAssetBundle(url_Vehicles_Single[i], assetBundleName_Vehicle_Single[i].ToLower(), assetBundleName_Vehicle_Single[i]));
                        }
                    }
                    break;

                default:
                    break;

            }

        }

        else if (ScanModeNameList.Contains(assetName))
        {
            // Reuse branch: the result is available as soon as this method returns, with no
            // coroutine involved.
            print("model is exist~");

            // The loop does not stop at a match, so if several instances share the name, the last
            // one in the list becomes curLoadModel.
            for (int i = 0; i < ScanModelList_Inst.Count; i++)
            {
                if (ScanModelList_Inst[i].name == assetName)
                {
                    curLoadModel = ScanModelList_Inst[i];
                    loadCurModelFinished = true;
                }
            }

        }

        else
        {
            // First request for this name: the same lookup as the onlyLoadAB branch, and the
            // instance is cached when it is created.
            print("load model from ab ~ " + assetName);

            switch (selectType)
            {
                case 0: //weapon
                    for (int i = 0; i < assetBundleName_Weapon_Single.Length; i++)
                    {
                        if (assetBundleName_Weapon_Single[i] == assetName)
                        {
                            StartCoroutine(LoadAssetBundle(url_Weapons_Single[i], assetBundleName_Weapon_Single[i].ToLower(), assetBundleName_Weapon_Single[i]));
                        }
                    }
                    break;

                case 1: //animal
                    for (int i = 0; i < assetBundleName_Animal_Single.Length; i++)
                    {
                        if (assetBundleName_Animal_Single[i] == assetName)
                        {
                            StartCoroutine(LoadAssetBundle(url_Animals_Single[i], assetBundleName_Animal_Single[i].ToLower(), assetBundleName_Animal_Single[i]));
                        }
                    }
                    break;

                case 2: //dinosaur
                    for (int i = 0; i < assetBundleName_Dinosaur_Single.Length; i++)
                    {
                        if (assetBundleName_Dinosaur_Single[i] == assetName)
                        {
                            StartCoroutine(LoadAssetBundle(url_Dinosaurs_Single[i], assetBundleName_Dinosaur_Single[i].ToLower(), assetBundleName_Dinosaur_Single[i]));
                        }
                    }
                    break;

                case 3: //vehicle
                    for (int i = 0; i < assetBundleName_Vehicle_Single.Length; i++)
                    {
                        if (assetBundleName_Vehicle_Single[i] == assetName)
                        {
                            StartCoroutine(LoadAssetBundle(url_Vehicles_Single[i], assetBundleName_Vehicle_Single[i].ToLower(), assetBundleName_Vehicle_Single[i]));
                        }
                    }
                    break;

                default:
                    break;

            }

        }


    }


    /// <summary>
    /// Waits for AssetBundleManager to load the prefab. A null request ends the coroutine and
    /// leaves loadCurModelFinished false. A non-negative animalIndex creates a named, cached
    /// instance and publishes it as curLoadModel; a negative one creates an uncached instance under
    /// this object's parent.
    /// </summary>
    protected IEnumerator InstantiateGameObjectAsync(string assetBundleName, string assetName, int animalIndex)
    {

        float startTime = Time.realtimeSinceStartup;

        var request = AssetBundleManager.LoadAssetAsync(assetBundleName, assetName, typeof(GameObject));
        if (request == null)
            yield break;
        yield return StartCoroutine(request);

        // Get the asset.
        GameObject prefab = request.GetAsset<GameObject>();
        print("712 + " + prefab.name);
        if (prefab != null)
        {
            if (animalIndex >= 0)
            {
                GameObject go = (GameObject)Instantiate(prefab);
                // Instantiate names the copy "<prefab>(Clone)". Renaming it to assetName lets
                // LoadTargetAsset's name comparison find it again.
                go.name = assetName;

                // Both lists are appended together, so a name in ScanModeNameList has a matching
                // instance at the same position.
                ScanModeNameList.Add(assetName);
                ScanModelList_Inst.Add(go);

                // curLoadModel is assigned before the flag, so a caller that sees the flag true
                // reads the new instance.
                curLoadModel = go;
                loadCurModelFinished = true;

            }
            else
            {
                //其他

                GameObject go = (GameObject)Instantiate(prefab);
                // Uncached instances are placed under this object's parent and are not recorded in
                // either list.
                go.transform.parent = transform.parent;

            }

        }
        float elapsedTime = Time.realtimeSinceStartup - startTime;

    }



    /// <summary>
    /// Builds a horizontal square quad at local height 5, only in landscape. With size 540 the
    /// corners are (±540, 5, ±540), the UVs map the corners to the corners of the texture, and all
    /// normals point up. The two triangles, 0-1-2 and 3-2-1, share the diagonal between vertices 1
    /// and 2. The mesh goes to the MeshFilter on myTransform.
    /// </summary>
    private void makePlane(float size)
    {

        //平面

        //屏幕的长宽
        if (screenWidth > screenHeight)
        {

            planeHalfHeight = size;
            planeHalfWidth = size;

            vertices = new Vector3[4] {
                    new Vector3(-planeHalfWidth,5,-planeHalfHeight),
                    new Vector3(-planeHalfWidth,5,planeHalfHeight),
                    new Vector3(planeHalfWidth, 5, -planeHalfHeight),
                    new Vector3(planeHalfWidth, 5, planeHalfHeight)
            };

            uvs = new Vector2[4] {
                    new Vector2(0,0),
                    new Vector2(0,1),
                    new Vector2(1,0),
                    new Vector2(1,1)
            };

            normals = new Vector3[4] {
                    new Vector3(0.0f,1.0f,0.0f),
                    new Vector3(0.0f,1.0f,0.0f),
                    new Vector3(0.0f,1.0f,0.0f),
                    new Vector3(0.0f,1.0f,0.0f)
            };

            // The two triangles use opposite vertex orders around the shared edge 1-2, which keeps
            // the same winding on both halves of the square.
            triangles = new int[6] { 0, 1, 2, 3, 2, 1 };

            Mesh mesh = new Mesh();
            mesh.vertices = vertices;
            mesh.uv = uvs;
            mesh.normals = normals;
            mesh.triangles = triangles;
            myTransform.GetComponent<MeshFilter>().mesh = mesh;

        }



    }






    // Update is called once per frame
    void Update()
    {
        if (!isUseInMain)
        {
            // MoveParticle reads blink's transform, so it runs only while the effect exists and
            // startMoveTrigger is set.
            if (startMoveTrigger == true && blink != null)
            {
                MoveParticle();
            }

            // Both names must hold a real target, so the camera is not pulled away before a target
            // has been recognized.
            if (shiftCameraTrigger == true && currentTargetName != "noname" && targetNameTemp != "noname")
            {
                ShiftCameraToLookAtModel();
            }
        }

    }


    /// <summary>
    /// If the current target differs from the last one handled, ChangeModelInScene swaps them.
    /// Otherwise the current target, if active, receives PlayOnActive with false.
    /// </summary>
    private void ComparingTargetName()
    {
        if (currentTargetName != targetNameTemp)
        {
            //A - Change
            ChangeModelInScene();

            // This must come after ChangeModelInScene, which still reads targetNameTemp as the
            // previous target to deactivate.
            targetNameTemp = currentTargetName;

        }

        else if (GameObject.Find(currentTargetName) != null)
        {
            GameObject.Find(currentTargetName).GetComponent<TargetHandler>().SendMessage("PlayOnActive", false);
        }

    }

    /// <summary>
    /// Sends PlaySound(10) to every object tagged ImgTarget and stops the camera shift. If the last
    /// target is still active in the scene, it plays sound 0 on that target, deactivates it and
    /// hides the subtitle. The target names are left unchanged.
    /// </summary>
    public void InitARScene()
    {
        GameObject[] imgs = GameObject.FindGameObjectsWithTag("ImgTarget");
        foreach (GameObject go in imgs)
        {
            // SendMessage with the default options logs an error if the object has no PlaySound
            // method.
            go.SendMessage("PlaySound", 10);
        }

        shiftCameraTrigger = false;

        // GameObject.Find sees only active objects, so a previous target that is already inactive
        // is skipped.
        if (targetNameTemp != "noname" && GameObject.Find(targetNameTemp) != null)
        {
            GameObject.Find(targetNameTemp).GetComponent<TargetHandler>().PlaySound(0);
            GameObject.Find(targetNameTemp).GetComponent<TargetHandler>().SendMessage("OnDeactive");

            Subtitle.SetActive(false);
        }

    }

    /// <summary>
    /// The same teardown as InitARScene, followed by PlayOnActive(true) on the new target. The new
    /// target must be active and carry a TargetHandler, or the last line throws.
    /// </summary>
    private void ChangeModelInScene()
    {
        GameObject[] imgs = GameObject.FindGameObjectsWithTag("ImgTarget");
        foreach (GameObject go in imgs)
        {
            go.SendMessage("PlaySound", 10);
        }

        shiftCameraTrigger = false;

        if (targetNameTemp != "noname" && GameObject.Find(targetNameTemp) != null)
        {

            GameObject.Find(targetNameTemp).GetComponent<TargetHandler>().PlaySound(0);
            GameObject.Find(targetNameTemp).GetComponent<TargetHandler>().SendMessage("OnDeactive");

            Subtitle.SetActive(false);
        }

        GameObject.Find(currentTargetName).GetComponent<TargetHandler>().SendMessage("PlayOnActive", true);


    }


    /// <summary>
    /// Each frame the camera moves toward preSetPos at 800 units per second; when the remaining
    /// distance is less than one frame's step it snaps there, so it never overshoots. At a
    /// deltaTime of 0.02 the step is 16 units, so a camera 10 units away snaps. The local variables
    /// shadow the fields of the same names, so the state MoveParticle keeps is not touched.
    /// </summary>
    private void ShiftCameraToLookAtModel()
    {

        Vector3 dirToOriPoint = preSetPos - ARCameraInsTransform.transform.position;
        float disToOriPoint = Vector3.Distance(preSetPos, ARCameraInsTransform.transform.position);

        dirToOriPoint = dirToOriPoint.normalized;

        if (disToOriPoint >= 800 * Time.deltaTime)
        {

            ARCameraInsTransform.transform.position += dirToOriPoint * 800 * Time.deltaTime;
        }
        else
        {
            ARCameraInsTransform.transform.position = preSetPos;
        }

        //旋转
        Vector3 dirToOriRot = new Vector3(0, 350, 0) - ARCameraInsTransform.transform.position;
        dirToOriRot = dirToOriRot.normalized;
        ARCameraInsTransform.transform.rotation = Quaternion.Slerp(ARCameraInsTransform.transform.rotation,
            Quaternion.LookRotation(dirToOriRot), 10 * Time.deltaTime);



    }


    /// <summary>
    /// Chooses an effect by index. 0 to 2 play their sound and start or stop an effect according to
    /// trigger. 3 stops every sound and destroys every effect. 4 to 6 spawn an effect at pos
    /// without a sound and ignore trigger. Any other index does nothing.
    /// </summary>
    public void ShowDifferentParticles(int index, bool trigger, Vector3 pos)
    {
        switch (index)
        {
            case 0://点击icon，粒子特效

                // GetComponent on each call; the sound objects must have an AudioSource, or this
                // throws.
                soundShine.GetComponent<AudioSource>().Play();

                StartMove(trigger);
                break;

            case 1://光环旋转上升的特效
                soundWall.GetComponent<AudioSource>().Play();

                LightWall(trigger);
                break;


            case 2://灰尘，有碎片那种
                soundSmoke.GetComponent<AudioSource>().Play();

                Explosion(trigger);
                break;

            case 3://关闭认识的时候，所有的特效（认读过程中没有叠加出现）

                //声音
                soundShine.GetComponent<AudioSource>().Stop();
                soundWall.GetComponent<AudioSource>().Stop();
                soundSmoke.GetComponent<AudioSource>().Stop();
                //特效
                StartMove(false);
                LightWall(false);
                Explosion(false);
                HitARed(false, new Vector3(0, 0, 0));
                GroundExplosion(false, new Vector3(0, 0, 0));
                ExplosionFire(false, new Vector3(0, 0, 0));

                break;

            case 4://击中的特效
                    //点击发生位置的平面，如果是场景平面再进行添加
                HitARed(true, pos);
                break;

            case 5://地雷的特效
                GroundExplosion(true, pos);
                break;

            case 6://爆炸
                ExplosionFire(true, pos);
                break;

            default:
                break;
        }
    }



    /// <summary>
    /// Spawning stores the new instance; stopping destroys the stored one. Unity's null comparison
    /// treats a destroyed object as null, so a second stop call does nothing.
    /// </summary>
    private void LightWall(bool trigger)
    {

        if (trigger == true)
        {
            lightWall = SwapParticle(1);

        }
        else if (lightWall != null)
        {
            Destroy(lightWall);
        }

    }
    /// <summary>
    /// The same start and stop pattern as LightWall, using prefab index 2.
    /// </summary>
    private void Explosion(bool trigger)
    {

        if (trigger == true)
        {
            explosion = SwapParticle(2);

        }
        else if (explosion != null)
        {
            Destroy(explosion);
        }

    }


    /// <summary>
    /// SwapParticle places the instance at (0, 0.4, 0); the position is then overridden with pos.
    /// </summary>
    private void HitARed(bool trigger, Vector3 pos)
    {

        if (trigger == true)
        {
            hitRed = SwapParticle(3);
            hitRed.transform.position = pos;

        }
        else if (hitRed != null)
        {
            Destroy(hitRed);
        }

    }

    /// <summary>
    /// The same as HitARed, using prefab index 4 and the groundExplosion field.
    /// </summary>
    private void GroundExplosion(bool trigger, Vector3 pos)
    {

        if (trigger == true)
        {
            groundExplosion = SwapParticle(4);
            groundExplosion.transform.position = pos;

        }
        else if (groundExplosion != null)
        {
            Destroy(groundExplosion);
        }

    }

    /// <summary>
    /// The same as HitARed, using prefab index 5 and the explosionFire field.
    /// </summary>
    private void ExplosionFire(bool trigger, Vector3 pos)
    {

        if (trigger == true)
        {
            explosionFire = SwapParticle(5);
            explosionFire.transform.position = pos;

        }
        else if (explosionFire != null)
        {
            Destroy(explosionFire);
        }

    }




    /// <summary>
    /// Instantiates the prefab at this index at (0, 0.4, 0) and activates the root and each of its
    /// direct children, so prefabs stored inactive become visible. Deeper descendants keep their
    /// own active state. The caller owns the returned instance and destroys it. An index past the
    /// array's end throws.
    /// </summary>
    private GameObject SwapParticle(int index)
    {
        if (showInGallery == true)
        {
            GameObject temp = particleExample_gallery[index];
            GameObject temp_Ins = (GameObject)Instantiate(temp);
            temp_Ins.transform.position = new Vector3(0, 0.4f, 0);
            temp_Ins.SetActive(true);

            for (int i = 0; i < temp_Ins.transform.childCount; i++)
            {
                temp_Ins.transform.GetChild(i).gameObject.SetActive(true);
            }

            return temp_Ins;
        }
        else
        {
            GameObject temp = particleExample[index];
            GameObject temp_Ins = (GameObject)Instantiate(temp);
            temp_Ins.transform.position = new Vector3(0, 0.4f, 0);
            temp_Ins.SetActive(true);

            for (int i = 0; i < temp_Ins.transform.childCount; i++)
            {
                temp_Ins.transform.GetChild(i).gameObject.SetActive(true);
            }

            return temp_Ins;
        }

    }


    /// <summary>
    /// Starting creates a blink effect at (0, 200, -400) and sets startMoveTrigger, so Update
    /// drives it through MoveParticle. Stopping clears the trigger before destroying the instance,
    /// so Update stops calling MoveParticle.
    /// </summary>
    private void StartMove(bool trigger)
    {
        if (trigger == true)
        {
            blink = (GameObject)Instantiate(particleExample[0]);
            blink.transform.position = new Vector3(0, 200, -400);
            blink.SetActive(true);

            startMoveTrigger = true;
        }
        else
        {
            startMoveTrigger = false;

            if (blink != null)
            { Destroy(blink); }

        }

    }


    /// <summary>
    /// Each frame the effect orbits the world origin around the Y axis at rotSpeed degrees per
    /// second, then moves along its own forward axis at moveSpeed units per second and upward at a
    /// tenth of that speed. At 60 frames per second one frame turns it about 3.3 degrees, moves it
    /// 1.67 units forward and lifts it 0.17 units. Once it is within 10 units of the Y axis, it is
    /// destroyed.
    /// </summary>
    private void MoveParticle()
    {
        currentPos = blink.transform.position;
        dirToOriPoint = new Vector3(0, 200, 0) - currentPos;
        dirToOriPoint = Vector3.Normalize(dirToOriPoint);
        // Both points share the same y, so only the horizontal distance to the Y axis counts. For
        // example, (30, 250, -40) gives 50.
        disToOriPoint = Vector3.Distance(currentPos, new Vector3(0, currentPos.y, 0));

        if (disToOriPoint > 10)
        {
            blink.transform.RotateAround(new Vector3(0, 0, 0), Vector3.up, Time.deltaTime * rotSpeed);
            blink.transform.Translate(Vector3.forward * moveSpeed * Time.deltaTime);
            blink.transform.Translate(Vector3.up * moveSpeed * Time.deltaTime * 0.1f);
        }
        else
        {
            StartMove(false);
        }



    }

    /// <summary>
    /// Puts an existing blink effect back at its start position without changing startMoveTrigger.
    /// </summary>
    private void Restore()
    {
        if (blink != null)
        {
            blink.transform.position = new Vector3(0, 200, -400);
        }

    }


    /// <summary>
    /// Shows loadScreenPic; Hide turns it off again.
    /// </summary>
    private void Show()
    {
        loadScreenPic.SetActive(true);
    }

    private void Hide()
    {
        loadScreenPic.SetActive(false);

    }



}
