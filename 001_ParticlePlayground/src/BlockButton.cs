/*
 * On click, sends CloseButton to the assigned block's BlockScreen component.
 */
using UnityEngine;

public class BlockButton : MonoBehaviour
{
    public GameObject block;
    void OnClick()
    { 
         block.GetComponent<BlockScreen>().SendMessage("CloseButton");
    }
}
