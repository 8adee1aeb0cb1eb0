/*
 * Walks this object back and forth along local x with Mathf.PingPong while its Animator is in the
 * "default" state, mirroring the scale at each end. In "firstAni" or "secAni" it stands still and
 * the walk clock is frozen, so walking resumes from the same point. E.g. WorkRange 1 and
 * MonsterWorkSpeed 0.2 take 5 seconds to cross from one end to the other.
 */
using UnityEngine;

public class MonsterMoveControler : MonoBehaviour
{

    private Animator MonsterAnimator;
    private AnimatorStateInfo info;
    private Transform Monster;

    private float Initx;
    private float InitScaleX;
    private float InitScaleY;
    private float InitScaleZ;

    private float timer;
    private float locktime;
    public float WorkRange = 1.0f;
    public float MonsterWorkSpeed = 0.2f;
    public bool LeftOrRight = true;


    // Use this for initialization
    void Start()
    {
        // GetComponentInChildren also searches this object itself. An Animator must exist here,
        // since Update reads it every frame.
        MonsterAnimator = GetComponentInChildren<Animator>();
        info = MonsterAnimator.GetCurrentAnimatorStateInfo(0);

        Monster = transform;
        Initx = Monster.localPosition.x;

        InitScaleX = Monster.localScale.x;
        InitScaleY = Monster.localScale.y;
        InitScaleZ = Monster.localScale.z;
    }

    // Update is called once per frame
    void Update()
    {
        info = MonsterAnimator.GetCurrentAnimatorStateInfo(0);

        if (info.IsName("firstAni") || info.IsName("secAni"))
        {
            // locktime holds the timer from the last walking frame, so this keeps the timer
            // unchanged while an animation plays.
            timer = locktime;
            return;
        }
        else if (info.IsName("default"))
        {
            MonsterMove(WorkRange);
        }

    }

    void MonsterMove(float range)
    {
        timer += Time.deltaTime;
        locktime = timer;

        if (LeftOrRight)
        {
            // This branch walks between Initx - range and Initx; the else branch walks between
            // Initx and Initx + range.
            Monster.localPosition = new Vector3((Initx - Mathf.PingPong(timer * MonsterWorkSpeed, range)), Monster.localPosition.y, Monster.localPosition.z);

            // Scale flips only within 0.01 of an end (0.005 in the other branch), so between the
            // ends it keeps the last facing.
            if (Monster.localPosition.x <= (Initx - WorkRange) + 0.01f)
            {
                transform.localScale = new Vector3(InitScaleX, InitScaleY, InitScaleZ);
            }
            else if (Monster.localPosition.x >= Initx - 0.01f)
            {
                transform.localScale = new Vector3(-InitScaleX, InitScaleY, InitScaleZ);
            }
        }
        else
        {
            Monster.localPosition = new Vector3((Initx + Mathf.PingPong(timer * MonsterWorkSpeed, range)), Monster.localPosition.y, Monster.localPosition.z);
            if (Monster.localPosition.x >= (Initx + WorkRange) - 0.005f)
            {
                transform.localScale = new Vector3(-InitScaleX, InitScaleY, InitScaleZ);

            }
            else if (Monster.localPosition.x <= Initx + 0.005f)
            {
                transform.localScale = new Vector3(InitScaleX, InitScaleY, InitScaleZ);
            }
        }
    }
}
