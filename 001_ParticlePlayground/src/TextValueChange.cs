/*
 * Shows a 0 to 1 value as a rounded percent on this Text, so 0.456 reads 46%.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextValueChange : MonoBehaviour {

	public void ChangeValueInLoading (float value) 
    {
        Text t = GetComponent<Text>();
        t.text = Mathf.RoundToInt(value * 100) + "%";
	
	}
}
