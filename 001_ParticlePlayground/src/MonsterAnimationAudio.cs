/*
 * Drives each spawned animal from its Animator state every frame. Update reads the base layer
 * state, picks speed1, speed2 or speed3 for the three known states, and switches per-animal extras
 * on or off: particles, child objects and material alpha. Each extra is chosen by testing the
 * GameObject's name, so a block runs only for the animal with that exact name. When IsMove is set,
 * MoveInPresetArea then walks the animal along its local x axis between bounds fixed in Start, at
 * the speed the state chose. playSound and StopSound drive one AudioSource shared through the
 * scene's SceneController object.
 */
using UnityEngine;

public class MonsterAnimationAudio : MonoBehaviour {

    /// <summary>
    /// Full-path hashes. They match nameHash only while the states are named default, firstAni and
    /// secAni inside the layer called Base Layer.
    /// </summary>
    private static int waunder = Animator.StringToHash("Base Layer.default");
    private static int interaction = Animator.StringToHash("Base Layer.firstAni");
    private static int interaction1 = Animator.StringToHash("Base Layer.secAni");

    public AudioClip Decription;

    /// <summary>
    /// Clips chosen by playSound's index, so with the default size only 0 and 1 are valid.
    /// </summary>
    public AudioClip[] AmAudio = new AudioClip[2];
    public string[] Text = new string[2];

    public AudioClip[] EnAudio = new AudioClip[2];
    public string[] subtitle = new string[3];

    /// <summary>
    /// The AudioSource on the object named SceneController. Every animal plays through this one
    /// source, so a new clip cuts off the previous one.
    /// </summary>
    AudioSource AS;

    //水平运动
    public bool IsMove;
    /// <summary>
    /// Sign of the step along x, either -1 or 1. MoveInPresetArea flips it at the bounds and
    /// mirrors the scale from it.
    /// </summary>
    public int direction = -1;
    [HideInInspector]
    public bool isMoving;
    /// <summary>
    /// Speed used by MoveInPresetArea. Update replaces it each frame from the state, while animals
    /// without an Animator or named SeaHorse keep speed1 from Start.
    /// </summary>
    float speed;
    public float speed1;
    public float speed2;
    public float speed3;
    /// <summary>
    /// Half the patrol width around the start x; e.g. a start x of 2 and moveRange 1 give bounds 1
    /// and 3.
    /// </summary>
    public float moveRange = 1;
    Vector3 originslScale;
    float MaxPosX;
    float MinPosX;


    AnimatorStateInfo currentBaseState;
    Animator _animator;

    /// <summary>
    /// Renderers whose material alpha fades toward 0 in the first two states and toward 1 in
    /// secAni.
    /// </summary>
    public GameObject[] chameleonChangeObj;

    public ParticleSystem elephantPS_R;
    public ParticleSystem elephantPS_L;
    public ParticleSystem elephantPS_AR;
    public ParticleSystem butterFlyPrettyPS;
    public ParticleSystem butterFlyPrettyPS_AR;

    //ocean
    public GameObject oceanEgg;
    public ParticleSystem cobraMCPS;
    public ParticleSystem cobraMCPS_AR;
    public GameObject squid_pen;
    public GameObject beeHive;

    void Awake()
    {
        // Find returns null when no active object named SceneController exists at this point, and
        // the GetComponent call then throws.
        AS = GameObject.Find("SceneController").GetComponent<AudioSource>();
    }

    void Start()
    {
        isMoving = IsMove;

        // Start runs after AnimalsInitController has set localPosition on the new copy, so the
        // bounds surround that placed position.
        MaxPosX = transform.localPosition.x + moveRange;
        MinPosX = transform.localPosition.x - moveRange;

        // Stored so MoveInPresetArea can rebuild the scale with a sign taken from direction,
        // without compounding earlier flips.
        originslScale = new Vector3(transform.localScale.x, transform.localScale.y, transform.localScale.z);

        _animator = transform.GetComponent<Animator>();
        // These animals never enter the state block in Update, so speed stays speed1 for their
        // whole life.
        if (_animator==null || transform.name == "SeaHorse")
        {
             speed = speed1;
        }
    }
    /// <summary>
    /// Swaps the shared source's clip, so whatever that source was playing stops; index must be
    /// within AmAudio.
    /// </summary>
    public void playSound(int index)
    {
        Debug.Log("play Animator Sound " + index);

        AS.clip = AmAudio[index];
        AS.Play();
    }

    /// <summary>
    /// Stops the shared source, which also silences a clip started by any other animal.
    /// </summary>
    public void StopSound()
    {
        AS.Stop();

    }

    // Update is called once per frame
    void Update()
    {
        if (_animator != null && transform.name != "SeaHorse")
        {
            // Only layer 0 is read. A state other than the three hashes leaves speed and all
            // extras as they were.
            currentBaseState = _animator.GetCurrentAnimatorStateInfo(0);

            if (currentBaseState.nameHash == waunder)
            {
                // Default state: wander speed, with the extras switched off.
                speed = speed1;

                if (transform.name == "chameleon_ROBOT")
                {
                    for (int i = 0; i < chameleonChangeObj.Length; i++)
                    {
                        // Lerp with factor Time.deltaTime closes that fraction of the remaining
                        // gap each frame. E.g. at 60 fps it moves about 1/60 of the distance to
                        // alpha 0, so the fade slows as it nears the target.
                        chameleonChangeObj[i].GetComponent<Renderer>().material.color = Color.Lerp(chameleonChangeObj[i].GetComponent<Renderer>().material.color, new Color(chameleonChangeObj[i].GetComponent<Renderer>().material.color.r, chameleonChangeObj[i].GetComponent<Renderer>().material.color.g, chameleonChangeObj[i].GetComponent<Renderer>().material.color.b, 0), Time.deltaTime);
                    }
                }

                if (transform.name == "tiger_ROBOT" || transform.name == "tigerAR")
                {
                    // Children 1 to 3 of the first child are toggled together. Checking child 1
                    // alone makes the change happen once per state change rather than every frame,
                    // and the prefab hierarchy must keep these positions.
                    if (transform.GetChild(0).GetChild(1).gameObject.activeSelf)
                    {
                        transform.GetChild(0).GetChild(1).gameObject.SetActive(false);
                        transform.GetChild(0).GetChild(2).gameObject.SetActive(false);
                        transform.GetChild(0).GetChild(3).gameObject.SetActive(false);
                    }
                }

                if (transform.name == "elephant_ROBOT")
                {
                    // Stops the trunk system at child 0 of the first child along with both side
                    // emitters, guarded so it runs once.
                    if (transform.GetChild(0).GetChild(0).GetComponent<ParticleSystem>().isPlaying)
                    {
                        transform.GetChild(0).GetChild(0).GetComponent<ParticleSystem>().Stop();

                        elephantPS_R.Stop();
                        elephantPS_L.Stop();
                    }
                }

                if (transform.name == "elephantAR")
                {
                    if (transform.GetChild(0).GetChild(1).GetComponent<ParticleSystem>().isPlaying)
                    {
                        transform.GetChild(0).GetChild(1).GetComponent<ParticleSystem>().Stop();
                        elephantPS_AR.Stop();
                    }
                }

                if (transform.name == "dolphin_ROBOT")
                {
                    if (transform.GetChild(0).GetChild(7).gameObject.activeSelf)
                    {
                        transform.GetChild(0).GetChild(7).gameObject.SetActive(false);
                    }
                }
                if (transform.name == "butterfly_ROBOT")
                {
                    if (butterFlyPrettyPS.isPlaying)
                    {
                        butterFlyPrettyPS.Stop();
                    }
                }

                if (transform.name == "butterflyAR")
                {
                    if (butterFlyPrettyPS_AR.isPlaying)
                    {
                        butterFlyPrettyPS_AR.Stop();
                    }
                }

                if (transform.name == "ladybug_ROBOT")
                {
                    if (transform.GetChild(0).GetChild(0).GetChild(0).gameObject.activeSelf)
                    {
                        transform.GetChild(0).GetChild(0).GetChild(0).gameObject.SetActive(false);
                    }
                }

                // Only this state touches beeHive, and only to switch it off.
                if (transform.name == "bee_ROBOT")
                {
                    if (beeHive.activeSelf)
                    {
                        beeHive.SetActive(false);
                    }
                }

                if (transform.name == "squid_ROBOT")
                {
                    if (squid_pen.activeSelf)
                    {
                        squid_pen.SetActive(false);
                    }
                }

                // Set every frame without a check. flatfishAR has no firstAni block, so its child
                // keeps its state there.
                if (transform.name == "flatfishAR")
                {
                    transform.GetChild(0).GetChild(3).gameObject.SetActive(false);
                } 

                if (transform.name == "tigerAR")
                {
                    transform.GetChild(0).GetChild(1).gameObject.SetActive(false);
                    transform.GetChild(0).GetChild(2).gameObject.SetActive(false);
                    transform.GetChild(0).GetChild(3).gameObject.SetActive(false);
                }

                if (transform.name == "cobra_ROBOT")
                {
                    if (cobraMCPS.isPlaying)
                    { 
                        cobraMCPS.Stop();
                    }
                }
                if (transform.name == "cobraAR")
                {
                    if (cobraMCPS_AR.isPlaying)
                    { 
                        cobraMCPS_AR.Stop();
                    }
                }
            }
            else if (currentBaseState.nameHash == interaction)
            {
                // firstAni uses speed2. Extras stay mostly off, but the tiger children and dolphin
                // child 7 are switched on.
                speed = speed2;

                if (transform.name == "chameleon_ROBOT")
                {
                    for (int i = 0; i < chameleonChangeObj.Length; i++)
                    {
                        chameleonChangeObj[i].GetComponent<Renderer>().material.color = Color.Lerp(chameleonChangeObj[i].GetComponent<Renderer>().material.color, new Color(chameleonChangeObj[i].GetComponent<Renderer>().material.color.r, chameleonChangeObj[i].GetComponent<Renderer>().material.color.g, chameleonChangeObj[i].GetComponent<Renderer>().material.color.b, 0), Time.deltaTime);
                    }
                }

                if (transform.name == "tiger_ROBOT" || transform.name == "tigerAR")
                {
                    if (!transform.GetChild(0).GetChild(1).gameObject.activeSelf)
                    {
                        transform.GetChild(0).GetChild(1).gameObject.SetActive(true);
                        transform.GetChild(0).GetChild(2).gameObject.SetActive(true);
                        transform.GetChild(0).GetChild(3).gameObject.SetActive(true);
                    }
                }

                if (transform.name == "elephant_ROBOT")
                {
                    if (transform.GetChild(0).GetChild(0).GetComponent<ParticleSystem>().isPlaying)
                    {
                        transform.GetChild(0).GetChild(0).GetComponent<ParticleSystem>().Stop();

                        elephantPS_R.Stop();
                        elephantPS_L.Stop();
                    }
                }

                if (transform.name == "elephantAR")
                {
                    if (transform.GetChild(0).GetChild(1).GetComponent<ParticleSystem>().isPlaying)
                    {
                        transform.GetChild(0).GetChild(1).GetComponent<ParticleSystem>().Stop();
                        elephantPS_AR.Stop();
                    }
                }

                if (transform.name == "dolphin_ROBOT")
                {
                    // Child 7 of the dolphin's first child is shown only during firstAni.
                    if (!transform.GetChild(0).GetChild(7).gameObject.activeSelf)
                    {
                        transform.GetChild(0).GetChild(7).gameObject.SetActive(true);
                    }
                }
                if (transform.name == "butterfly_ROBOT")
                {
                    if (butterFlyPrettyPS.isPlaying)
                    {
                        butterFlyPrettyPS.Stop();
                    }
                }
                if (transform.name == "butterflyAR")
                {
                    if (butterFlyPrettyPS_AR.isPlaying)
                    {
                        butterFlyPrettyPS_AR.Stop();
                    }
                }
                if (transform.name == "ladybug_ROBOT")
                {
                    if (transform.GetChild(0).GetChild(0).GetChild(0).gameObject.activeSelf)
                    {
                        transform.GetChild(0).GetChild(0).GetChild(0).gameObject.SetActive(false);
                    }
                }
                if (transform.name == "squid_ROBOT")
                {
                    if (squid_pen.activeSelf)
                    {
                        squid_pen.SetActive(false);
                    }
                }
                if (transform.name == "cobra_ROBOT")
                {
                    if (cobraMCPS.isPlaying)
                    {
                        cobraMCPS.Stop();
                    }
                }
                if (transform.name == "cobraAR")
                {
                    if (cobraMCPS_AR.isPlaying)
                    {
                        cobraMCPS_AR.Stop();
                    }
                }
            }
            else if (currentBaseState.nameHash == interaction1)
            {
                // secAni uses speed3. Chameleon alpha goes toward 1, most extras start, and the
                // tiger children and dolphin child 7 are hidden.
                speed = speed3;

                if (transform.name == "chameleon_ROBOT")
                {
                    for (int i = 0; i < chameleonChangeObj.Length; i++)
                    {
                        chameleonChangeObj[i].GetComponent<Renderer>().material.color = Color.Lerp(chameleonChangeObj[i].GetComponent<Renderer>().material.color, new Color(chameleonChangeObj[i].GetComponent<Renderer>().material.color.r, chameleonChangeObj[i].GetComponent<Renderer>().material.color.g, chameleonChangeObj[i].GetComponent<Renderer>().material.color.b, 1), Time.deltaTime);
                    }
                }

                if (transform.name == "tiger_ROBOT" || transform.name == "tigerAR")
                {
                    if (transform.GetChild(0).GetChild(1).gameObject.activeSelf)
                    {
                        transform.GetChild(0).GetChild(1).gameObject.SetActive(false);
                        transform.GetChild(0).GetChild(2).gameObject.SetActive(false);
                        transform.GetChild(0).GetChild(3).gameObject.SetActive(false);
                    }
                }

                // Starts the trunk system once, guarded by isPlaying, then one side emitter.
                if (transform.name == "elephant_ROBOT")
                {
                    if (!transform.GetChild(0).GetChild(0).GetComponent<ParticleSystem>().isPlaying)
                    {
                        transform.GetChild(0).GetChild(0).GetComponent<ParticleSystem>().Play();

                        // Picks the emitter by facing: a positive x scale, which MoveInPresetArea
                        // sets while direction is -1, plays the right one.
                        if (transform.localScale.x > 0)
                        {
                            elephantPS_R.Play();
                            elephantPS_L.Stop();
                        }
                        else
                        {
                            elephantPS_R.Stop();
                            elephantPS_L.Play();
                        }
                    }
                }

                if (transform.name == "elephantAR")
                {
                    if (!transform.GetChild(0).GetChild(1).GetComponent<ParticleSystem>().isPlaying)
                    {
                        transform.GetChild(0).GetChild(1).GetComponent<ParticleSystem>().Play();
                        elephantPS_AR.Play();
                    }
                }

                if (transform.name == "dolphin_ROBOT")
                {
                    if (transform.GetChild(0).GetChild(7).gameObject.activeSelf)
                    {
                        transform.GetChild(0).GetChild(7).gameObject.SetActive(false);
                    }
                }

                // Butterfly particles play only in secAni and are stopped in both other states.
                if (transform.name == "butterfly_ROBOT")
                {
                    if (!butterFlyPrettyPS.isPlaying)
                    {
                        butterFlyPrettyPS.Play();
                    }
                }

                if (transform.name == "butterflyAR")
                {
                    if (!butterFlyPrettyPS_AR.isPlaying)
                    {
                        butterFlyPrettyPS_AR.Play();
                    }
                }

                // The ladybug child is shown only in secAni.
                if (transform.name == "ladybug_ROBOT")
                {
                    if (!transform.GetChild(0).GetChild(0).GetChild(0).gameObject.activeSelf)
                    {
                        transform.GetChild(0).GetChild(0).GetChild(0).gameObject.SetActive(true);
                    }
                }

                if (transform.name == "squid_ROBOT")
                {
                    if (!squid_pen.activeSelf)
                    {
                        squid_pen.SetActive(true);
                    }
                }

                if (transform.name == "flatfishAR")
                {
                    transform.GetChild(0).GetChild(3).gameObject.SetActive(true);
                }
                // Cobra particles play only in secAni.
                if (transform.name == "cobra_ROBOT")
                {
                    if (!cobraMCPS.isPlaying)
                    {
                        cobraMCPS.Play();
                    }
                }
                if (transform.name == "cobraAR")
                {
                    if (!cobraMCPS_AR.isPlaying)
                    {
                        cobraMCPS_AR.Play();
                    }
                }
            }

        }

        // Runs in every state, even when the animator block above is skipped, at whatever speed
        // was last chosen.
        if (IsMove)
        {
            MoveInPresetArea();
        }

    } 
 

    /// <summary>
    /// The bound test adds speed*direction*deltaTime, the same step as the move below.
    /// So the turn happens when the next frame's step would reach the edge.
    /// </summary>
    void MoveInPresetArea()
    {
        // Both bounds test the position after the coming step. E.g. x 2.95, MaxPosX 3, speed 3,
        // direction 1 and deltaTime 0.02 give 3.01 ≥ 3, so direction becomes -1 and this frame's
        // translate already moves back to 2.89.
        if ((transform.localPosition.x) + (speed * direction * Time.deltaTime) >= MaxPosX)
        {
            ChangeDirectionDuringMove();
        }
        else if ((transform.localPosition.x) + (speed * direction * Time.deltaTime) <= MinPosX)
        { 
            ChangeDirectionDuringMove();
        }
        else
        {
            // The mirror updates only on frames with no turn, so after a flip the new facing shows
            // one frame later. Direction -1 gives a positive x scale, and 1 gives a negative one.
            transform.localScale = new Vector3(-direction * originslScale.x, originslScale.y, originslScale.z);
        }
       
        // Translate moves along the object's own axes, using the direction that may have just been
        // flipped.
        transform.Translate((new Vector3(direction , 0, 0))* speed * Time.deltaTime);
 
    }

    void ChangeDirectionDuringMove()
    {
        // Only the sign changes; speed and bounds stay the same.
        direction = -direction;
    }
}
