using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

/// <summary>
/// Has no fields and its Unity message methods are empty.
/// </summary>
public class ExtensionManager : MonoBehaviour
{
    public ExtensionManager() { }

    void Awake()
    {
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
