/*
 * Scrolls texture coordinates every frame, on a RawImage uvRect when isUGUITexure is set, or else
 * on the renderer's material offset.
 */
using UnityEngine;

public class UVMove : MonoBehaviour {
	//在Inspecto窗口修改移动速度
	public float moveSpeed_Hori;
	public float moveSpeed_Vert;
	public bool  Horizontal ;
	public bool Vertical;
	public bool inSeaScene;
	void Start () {
		
	}
	float offset_s;
	float offset_t;
	public  bool isUGUITexure;
	// Update is called once per frame

	void Update () {
		//材质贴图偏移
		if(Horizontal)
		{
			// Limits are checked before adding, so the offset can pass them for one frame. In the
			// sea scene, leaving ±5 resets it to 0; elsewhere, going above 1 or below -2 resets it
			// to 0.4. The vertical offset is never wrapped.
			if (inSeaScene)
			{
				if(offset_s>5||offset_s<-5)
				{
					offset_s=0f;
				}
				
			}
			else
			{ if(offset_s>1||offset_s<-2)
				{
					offset_s=0.4f;
				}
			}
			
		offset_s += Time.deltaTime * moveSpeed_Hori;
				
		}
		if(Vertical)
		{
		
			offset_t += Time.deltaTime * moveSpeed_Vert;
				
		}
		if (isUGUITexure)
		{
			transform.GetComponent<UnityEngine.UI.RawImage>().uvRect = new Rect(offset_s, offset_t, 1f, 1f);
		}
		else 
		{
	transform.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(offset_s, offset_t);
		}
	}
}
