/*
 * Scrolls the main texture offset along X at speed per second, subtracting 4 whenever it reaches 4
 * so the value stays small.
 */
using UnityEngine;

public class TextureMove : MonoBehaviour {

    Vector2 _offset;
    public float speed;

    void Start()
    {
        _offset = new Vector2();
        _offset.y = 0;
    }

	void Update () {

        _offset.x += speed * Time.deltaTime;

        if (_offset.x >= 4)
        {
            _offset.x -= 4;
        }

        transform.GetComponent<Renderer>().material.mainTextureOffset = _offset;
	}
}
