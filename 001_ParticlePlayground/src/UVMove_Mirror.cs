/*
 * Animates a renderer's material in LateUpdate: the public flags, set from outside, pick scrolling
 * of the main texture offset or rotation through a matrix passed to the shader. Scrolling
 * accumulates in offset_s and offset_t, while rotation is computed from Time.time alone.
 * InitUVAnimState zeroes the offset and clears the scroll flags.
 */
using UnityEngine;
public class UVMove_Mirror : MonoBehaviour
{
    private float offset_s = 0;
    private float offset_t = 0;
    public bool Horizontal;
    public bool Vertical;
    public bool left;
    public bool right;
    public bool leftdown;
    public bool rotateUv;
    private float moveSpeed_Hori = 0.1f;
    private float moveSpeed_Vert = 0.1f;
    public float rotateSpeed = 30;

    /// <summary>
    /// (0.5, 0.5) is the centre of UV space, so the rotation below turns the texture about its
    /// middle.
    /// </summary>
    private Vector3 offset = new Vector3(0.5f, 0.5f, 0f); //uv偏移向量
    private Vector3 tiling = new Vector3(1f, 1f, 1f);
    // Use this for initialization
    void Start()
    {
    }
    /// <summary>
    /// 初始化UV动画状态
    /// </summary>
    public void InitUVAnimState()
    {
        transform.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(0, 0);
        Vertical = false;
        Horizontal = false;
        left = false;
        right = false;
        leftdown = false;
        offset_s = 0;
        offset_t = 0;
    }
    // Update is called once per frame
    void LateUpdate()
    {
        if (Horizontal)
        {
            if (left)
            {
                // Each scroll wraps back to 0 once it passes 1 or -1; at 0.1 per second, that is
                // every 10 seconds.
                offset_s += Time.deltaTime * moveSpeed_Hori;
                if (offset_s > 1) { offset_s = 0; }
                transform.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(offset_s, offset_t);
            }
            if (right)
            {
                offset_s -= Time.deltaTime * moveSpeed_Hori;
                if (offset_s < -1) { offset_s = 0; }
                transform.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(offset_s, offset_t);

            }
            if (leftdown)
            {
                offset_s += Time.deltaTime * moveSpeed_Hori;
                if (offset_s > 1) { offset_s = 0; }
                // Left-down moves both axes at the same rate, giving a diagonal scroll.
                offset_t += Time.deltaTime * moveSpeed_Vert;
                if (offset_t > 1) { offset_t = 0; }
                transform.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(offset_s, offset_t);

            }
        }
        if (Vertical)
        {
            offset_t += Time.deltaTime * moveSpeed_Vert;
            if (offset_t > 1) { offset_t = 0; }
            transform.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(offset_s, offset_t);
        }
        if (rotateUv)
        {
            // The angle follows Time.time, so at 30 degrees per second a full turn takes 12
            // seconds, and the angle does not restart at 0 when rotateUv is switched on.
            Quaternion deltaRotation = Quaternion.Euler(0f, 0f, (Time.time) * rotateSpeed);
            // The product t3 * t2 * t1 reads right to left: shift the centre to the origin,
            // rotate, then shift back, so UVs turn about (0.5, 0.5) rather than the corner.
            Matrix4x4 t3 = Matrix4x4.TRS(offset, Quaternion.identity, tiling);
            Matrix4x4 t2 = Matrix4x4.TRS(Vector3.zero, deltaRotation, tiling);
            Matrix4x4 t1 = Matrix4x4.TRS(-offset, Quaternion.identity, tiling);
            //临时材质修改名字TextureRotation对应shader中的滚动UV名字
            GetComponent<Renderer>().material.SetMatrix("_TextureRotation", t3 * t2 * t1);
        }
    }
}
