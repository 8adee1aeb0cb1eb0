using UnityEngine;


public class ChangeTexture1 : MonoBehaviour
{
    Texture[] frames;
    float index;
    public int fileNum = 5394;
    public int maxSpeed = 30;
    float index2 = -1;
	// Use this for initialization
	void Start ()
	{
	    
	}
	
	// Update is called once per frame
	void Update ()
	{
        // Held axis gives up to maxSpeed frames per second, forward or backward.
        int ss = (int)(Input.GetAxis("Vertical") * maxSpeed);
	    index = index +ss* Time.deltaTime;
	    // Past either end the index wraps to the other end.
	    if (index < 0)
	    {
	        index = fileNum - 1;
	    }
        else if(index > fileNum - 1)
	    {
	        index = 0;
	    }

	    if ((int) index != (int) index2)
	    {
	        string s = string.Empty;
	        var aa = Mathf.RoundToInt(index);
	        // Builds a four-digit zero-padded name: 42 gives "0042" and 5393 gives "5393".
	        for (int i = 3; i >= 0; i--)
	        {
	            if (aa < Mathf.Pow(10, i))
	            {
	                s += "0";
	            }
	            else
	            {
	                s += (int) (aa/Mathf.Pow(10, i));
	            }
	            aa = (int)(aa % Mathf.Pow(10, i));
	        }
            Debug.Log(s);
	        // Frees the previous frame so only one is held at a time.
	        Resources.UnloadAsset(GetComponent<Renderer>().material.mainTexture);
	        GetComponent<Renderer>().material.mainTexture = Resources.Load<Texture>("texture/my_" + s);
	        index2 = index;
      }

	   
	}
}
