/*
 * Spawns one egg under this object half a second after Start and moves it in one of two modes.
 * With IsMove, the egg slides every frame and jumps back to startMovePos once it passes local x
 * -14. Otherwise it sits at a random EggPos point, and ChangePos moves it to a new random point
 * every ActiveTime seconds. In the fixed mode, Update polls close until the egg's animator reaches
 * "ClickEgg", then hides the egg 8 seconds later.
 */
using UnityEngine;
using System.Collections;

public class EggRandomControl : MonoBehaviour {

  
    public GameObject Egg;
    public Vector3[] EggPos;

    /// <summary>
    /// Seconds between ChangePos calls, and also the delay before the first call.
    /// </summary>
    public float ActiveTime = 25f;

    private bool IsClose;
    private GameObject CloneEgg;
     
    public bool IsMove = false;
    public Vector3 startMovePos;
    private bool startMove = false;

	// Use this for initialization
	void Start () {
        Invoke("CreatEgg", 0.5f);
        if (!IsMove)
        {
            InvokeRepeating("ChangePos", ActiveTime, ActiveTime);
        }
    }
	
	// Update is called once per frame
	void Update () {
        
        if (IsClose)
        {
            close();
        }
        if (IsMove)
        {
            if (startMove)
            {
                // Translate uses the egg's own axes at 0.6 units per second, while the -14 wrap
                // test reads local x in the parent's space.
                CloneEgg.transform.Translate((new Vector3(-1, 0, 0)) * 0.6f * Time.deltaTime);
                if (CloneEgg.transform.localPosition.x < -14)
                {
                    CloneEgg.transform.localPosition = startMovePos;
                }
            }
        }  
	}

    void CreatEgg()
    {
        if (IsMove)
        {
            CloneEgg = Instantiate(Egg, Vector3.zero, new Quaternion(0, 180, 0, 0)) as GameObject;
            CloneEgg.transform.parent = this.transform;
            CloneEgg.transform.localPosition = startMovePos;
            startMove = true;
        }
        else
        { 
            // Random.Range with ints excludes the upper bound, so a is a valid index; EggPos needs
            // at least one entry.
            int a = Random.Range(0, EggPos.Length);
            CloneEgg = Instantiate(Egg, EggPos[a], new Quaternion(0, 180, 0, 0)) as GameObject;
            CloneEgg.transform.parent = this.transform;
            IsClose = true;
        }
    }

    void ChangePos()
    {
        // Stopping by name works because close starts setActive by name.
        StopCoroutine("setActive");
        int a = Random.Range(0, EggPos.Length);
        CloneEgg.transform.position = EggPos[a];
        CloneEgg.SetActive(true);
        CloneEgg.GetComponent<Animator>().Play("Idle");
        IsClose = true;
    }

    void close()
    {
        if(CloneEgg)
        {
            if (CloneEgg.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("ClickEgg"))
            {
                // ChangePos stops this wait if it is still pending, so the delayed
                // SetActive(false) does not hide the new egg.
                StartCoroutine("setActive");
                // Cleared so the hide timer starts only once per click; ChangePos sets it again.
                IsClose = false;
            }
        }    
    }

    IEnumerator setActive()
    {
        yield return new WaitForSeconds(8);
        CloneEgg.SetActive(false);
    }
}
