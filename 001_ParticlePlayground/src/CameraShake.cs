using UnityEngine;

/// <summary>
/// The camera-shake component GameObjMagSG holds a slot for; nothing calls into it.
/// </summary>
public class CameraShake : MonoBehaviour
{
}
