/*
 * Runs a left/right chase scene. At start it clones the template model into a stretched background
 * copy and a mirrored right copy, both parented to the model camera. It then adds a xiaotou
 * behaviour to the left and right copies. After that, each release of the left or right arrow key
 * slides the main model toward x -0.3 or 0.3. It then plays "fanyin" and sends "BeFound" to one
 * copy. Each xiaotou copy loops on its own: it creeps toward a shared target, plays "taozou" if it
 * was found in time or "chenggong" if not, resets to its start position, then waits 0 to 4 seconds
 * before starting again.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;


using OpenCVForUnity;
using OpenCVForUnitySample;

public class GameControl1 : MonoBehaviour
{

    public GameObject modelCamera;

    public GameObject model;
    /// <summary>
    /// xtModel is the template. InitGameModel assigns it to xtModel_l, so the left copy is the
    /// scene object itself, and bgModel and xtModel_r are clones of it.
    /// </summary>
    public GameObject xtModel_l;
    public GameObject xtModel_r;
    public GameObject xtModel;

    public GameObject bgModel;

    public Material faceMaterial;
    public GameObject faceCube;

    /// <summary>
    /// The main model's start position. Its y and z become the y and z of every move target, so
    /// only x differs between the left and right targets.
    /// </summary>
    Vector3 modelPos;

    AnimatorStateInfo gameAniState;

    /// <summary>
    /// Hash of the last animator state seen. Comparing against it makes AniamtorCheck act only on
    /// the frame a new state begins.
    /// </summary>
    int tempAniStateInt;

    Component SGGameManager;

    bool inited;

    /// <summary>
    /// True while foundXiaotou is sliding the model. Arrow presses during that time start
    /// coroutines that exit at once.
    /// </summary>
    bool isModelMoving;

    Point center = new Point(0.5, 0.5);

    void Start()
    {
        // Keeps the display from dimming while the game runs.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        InitGameModel();
    }
    void Update()
    {
        if (!inited)
        {
            return;
        }
        inputDectect();
        AniamtorCheck();

    }

    void inputDectect()
    {
        // If both keys are released on the same frame, only the left branch runs.
        if (Input.GetKeyUp(KeyCode.LeftArrow) || Input.GetKeyUp(KeyCode.RightArrow))
        {
            if (Input.GetKeyUp(KeyCode.LeftArrow))
            {
                print("left enter !!!!!");
                StartCoroutine(foundXiaotou(new Vector3(-0.3f, modelPos.y, modelPos.z)));
            }
            else
            {
                print("right enter !!!!!");
                StartCoroutine(foundXiaotou(new Vector3(0.3f, modelPos.y, modelPos.z)));
            }

        }

    }

    /// <summary>
    /// The side is fixed before moving: a target x below the model's x gives -1, which later
    /// selects the left copy; any other target selects the right copy.
    /// </summary>
    IEnumerator foundXiaotou(Vector3 distPos)
    {
        if (isModelMoving)
        {
            yield break;
        }

        isModelMoving = true;

        int direct = 0;

        print("distPos: " + distPos);
        if (model.transform.localPosition.x > distPos.x)
        {
            direct = -1;
        }
        else
        {
            direct = 1;
        }
        // The distance is measured over all three axes. With steps of 0.005 and an x gap of 0.3,
        // it takes about 60 frames to get within 0.01.
        while (Vector3.Distance(model.transform.localPosition, distPos) > 0.01f)
        {
            yield return null;
            model.transform.Translate(new Vector3(-0.005f, 0, 0) * direct);
        }
        print("move over!!!");
        // The flag is cleared before the animation and the 0.1 s wait, so a new key press can
        // already start another move during that wait.
        isModelMoving = false;
        model.GetComponent<Animator>().SetBool("fanyin",true);

        yield return new WaitForSeconds(0.1f);

        if (direct == -1)
        {
            xtModel_l.SendMessage("BeFound");
        }
        else
        {
            xtModel_r.SendMessage("BeFound");
        }
    }

    /// <summary>
    /// Order matters: bgModel and xtModel_r are cloned before any xiaotou is added. That gives the
    /// background no xiaotou and each side copy exactly one.
    /// </summary>
    void InitGameModel()
    {
        modelPos = model.transform.localPosition;
        
        xtModel_l = xtModel;
        bgModel = Instantiate(xtModel_l);
        bgModel.transform.parent = modelCamera.transform;
        // The background copy is stretched and placed at local z 2.258. It is driven only by the
        // "bg" trigger.
        bgModel.transform.localScale = new Vector3(5.79f, 5.14f, 2f);
        bgModel.transform.localPosition = new Vector3(0, -0.09f, 2.258f);
        bgModel.SetActive(true);
        bgModel.GetComponent<Animator>().SetTrigger("bg");

        xtModel_r = Instantiate(xtModel_l);
        xtModel_r.transform.parent = modelCamera.transform;
        xtModel_r.transform.position = xtModel_l.transform.position;
        // The negative x scale mirrors the right copy. It is then put at local x 1, keeping the y
        // and z it got from the left copy's world position.
        xtModel_r.transform.localScale = new Vector3(-2, 2, 2);
        xtModel_r.transform.localPosition = new Vector3(1, xtModel_r.transform.localPosition.y, xtModel_r.transform.localPosition.z);

        inited = true;

        xtModel_l.AddComponent<xiaotou>();
        xtModel_r.AddComponent<xiaotou>();
    }

    void rModelMove()
    {
        if (xtModel_l.transform.localPosition.x > -0.38f)
        {
            return;
        }
        xtModel_l.transform.Translate(new Vector3(-0.001f, 0, 0));
    }

    void AniamtorCheck()
    {
        gameAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
        if (tempAniStateInt == gameAniState.fullPathHash)
        {
            return;
        }

        if (gameAniState.IsName("chenggong"))
        {
        }

        tempAniStateInt = gameAniState.fullPathHash;
    }

    /// <summary>
    /// Copies by reflection each public field of a component whose type name contains
    /// "SGGameManager" into this class's public field of the same name. The two path fields are
    /// copied only when their value's string is non-empty. If several components match, the last
    /// one found is used.
    /// </summary>
    void GetGameObjectFromManager()
    {
        foreach (Component comp in GetComponents<Component>())
        {
            if (comp.GetType().Name.Contains("SGGameManager"))
            {
                SGGameManager = comp;
            }
        }

        foreach (FieldInfo managerField in SGGameManager.GetType().GetFields())
        {
            foreach (FieldInfo ownField in GetType().GetFields())
            {
                if (managerField.Name == ownField.Name)
                {
                    if (managerField.Name == "ResDownLoadPath" || managerField.Name == "ddGuideModelPath")
                    {
                        if (managerField.GetValue(SGGameManager).ToString() != string.Empty)
                        {
                            ownField.SetValue(this, managerField.GetValue(SGGameManager));
                        }
                    }
                    else
                    {
                        ownField.SetValue(this, managerField.GetValue(SGGameManager));
                    }
                }
            }
        }
    }
    //-------------------------------------------------------------------------------------------↓↓↓↓
    public class xiaotou : MonoBehaviour
    {

        /// <summary>
        /// Set by BeFound and checked on every step of xtModelMove to break off into "taozou".
        /// </summary>
        bool beifaxian;
        Animator ani;
        AnimatorStateInfo gameAniState;
        int tempAniStateInt;
        /// <summary>
        /// The copy's start position, restored by RestPosition after each round.
        /// </summary>
        Vector3 modelPos;

        AudioSource modelAS;

        void Start()
        {
            ani = GetComponent<Animator>();
            modelPos = transform.localPosition;

            modelAS = gameObject.AddComponent<AudioSource>();

            TouDongxi();
        }

        void Update()
        {
            AniamtorCheck();
        }

        public void TouDongxi()
        {
            beifaxian = false;
            StartCoroutine(xtModelMove(new Vector3(0f, -0.3f, 1.97f)));
        }

        /// <summary>
        /// Starts RestPosition once when the animator enters either end state. The hash check stops
        /// it from restarting on every frame of that state.
        /// </summary>
        void AniamtorCheck()
        {
            gameAniState = ani.GetCurrentAnimatorStateInfo(0);
            if (tempAniStateInt == gameAniState.fullPathHash)
            {
                return;
            }

            if (gameAniState.IsName("xiaotouchenggong") || gameAniState.IsName("taozou"))
            {
                // Waits 0.1 s less than the state's length, so the copy jumps back just before
                // that clip ends.
                StartCoroutine(RestPosition(gameAniState.length - 0.1f,modelPos));
            }

            tempAniStateInt = gameAniState.fullPathHash;
        }

        /// <summary>
        /// Moves 0.001 units per frame until within 0.4 of distPos in 3D distance. It triggers
        /// "chenggong" one frame after arriving, unless beifaxian broke the loop first.
        /// </summary>
        IEnumerator xtModelMove(Vector3 distPos)
        {
            int direct = 0;
            if (transform.localPosition.x > distPos.x)
            {
                direct = -1;
            }
            else
            {
                direct = 1;
            }

            while (Vector3.Distance(transform.localPosition, distPos) > 0.4f)
            {
                yield return null;
                transform.Translate(new Vector3(-0.001f, 0, 0) * direct);
                if (beifaxian)
                {
                    ani.SetTrigger("taozou");
                    print("beifaxian!!");
                    break;
                }
            }
			
			yield return null;
            if (!beifaxian)
            {
                print("move over !!!!!!");
                GetComponent<Animator>().SetTrigger("chenggong");
            }
        }

        IEnumerator RestPosition(float sec,Vector3 resV3)
        {
            yield return new WaitForSeconds(sec);
            transform.localPosition = resV3;
            beifaxian = false;
            // Two ranges add up to a pause of 0 to 4 seconds. For example, 0.25 and 2.5 give 2.75
            // s before the next round.
            float waitTime = Random.Range(0f, 1f);
            float waitTime2 = Random.Range(0f, 3f);
            yield return new WaitForSeconds(waitTime+waitTime2);
            print("range:  " + (waitTime + waitTime2));
            TouDongxi();
        }

        void OnTriggerEnter(Collider collider)
        {
        }

        void BeFound()
        {
            print(this.gameObject.name + "  be found !!!!!");
			// Only a copy within 0.77 of local x 0 can be found. The right copy starts at x 1, so
			// a BeFound that arrives before it has moved inward past 0.77 has no effect.
			if(Mathf.Abs(this.gameObject.transform.localPosition.x)<0.77f) {
                beifaxian = true;
            }
            
        }
    }

}
