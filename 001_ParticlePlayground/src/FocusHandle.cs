/*
 * Keeps a back stack of UI panels together with their EventSystem selection. Each SetFocusObj
 * overload pushes the current panel and selection and makes the given panel current. If that panel
 * was inactive, it is shown and one of its buttons is selected. Back pops the newest entry and
 * restores both. An already active panel is pushed and made current without any change to
 * visibility or selection.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class FocusHandle : MonoBehaviour
{

	private KeyCode DPAD_CENTER = (KeyCode)10;

	private KeyCode SharpDPAD_CENTER=KeyCode.A;


	public EventSystem es;

	public GameObject currentFocusObj;

	public GameObject tempFocusObj;
	
	public GameObject tempSelectObj;

	public GameObject currentFocusObjToSelect;

    public GameObject popupFocusObj;

	/// <summary>
	/// Each entry holds the previous panel and the previously selected object, and either may be
	/// null.
	/// </summary>
	private List<List<GameObject>> tempFocusList;

	private List<GameObject> tempFocusObjAndSelect;



	float buttonUpTime;

	void Start ()
	{
		tempFocusList = new List<List<GameObject>> ();
	}

	void Update ()
	{

	}

	void InputDetect ()
	{
		if (Input.GetKeyUp (KeyCode.Escape) && null != currentFocusObj && null != tempFocusObj) {
			Back ();

		}

	}

	/// <summary>
	/// Sets the focus object.
	/// </summary>
	/// <param name="setObj">Set object.</param>
	/// <param name="currentFocusActive">temp focusObj is active.</param>
	/// <param name="selectBtnNum">Select button number.</param>
    public void SetFocusObj(GameObject setObj,bool currentFocusActive, int selectBtnNum)
	{

		tempFocusObj = currentFocusObj;

		tempSelectObj = es.currentSelectedGameObject;

		// Building a new list for each push keeps earlier stack entries from being overwritten
		// through the shared field.
		tempFocusObjAndSelect = new List<GameObject> ();

		tempFocusObjAndSelect.Add (tempFocusObj);
		tempFocusObjAndSelect.Add (tempSelectObj);

		tempFocusList.Add (tempFocusObjAndSelect);
		currentFocusObj = setObj;

		if (false == setObj.activeSelf) {

            // With currentFocusActive true, the previous panel stays visible, and Back later hides
            // only the new one.
            if (!currentFocusActive)
            {
                tempFocusObj.SetActive(false);
            }

			setObj.SetActive (true);
			if (setObj.GetComponentsInChildren<Button> ().Length > 0) {

				// Buttons are counted after activation and without inactive children, so hidden
				// buttons shift the indices. An index past the count throws.
				es.SetSelectedGameObject (setObj.GetComponentsInChildren<Button> () [selectBtnNum].gameObject);
			}
		}

	}
	/// <summary>
	/// Sets the focus object.
	/// </summary>
	/// <param name="setObj">Set object.</param>
	/// <param name="currentFocusActive">temp focusObj is active.</param>
	/// <param name="selectBtnName">Select button name.</param>
	public void SetFocusObj(GameObject setObj,bool currentFocusActive, string selectBtnName)
	{
		
		tempFocusObj = currentFocusObj;
		
		tempSelectObj = es.currentSelectedGameObject;
		
		tempFocusObjAndSelect = new List<GameObject> ();
		
		tempFocusObjAndSelect.Add (tempFocusObj);
		tempFocusObjAndSelect.Add (tempSelectObj);
		
		tempFocusList.Add (tempFocusObjAndSelect);
		currentFocusObj = setObj;
		
		if (false == setObj.activeSelf) {
			
			if (!currentFocusActive) {
				tempFocusObj.SetActive (false);
			}
			
			setObj.SetActive (true);
			if (setObj.GetComponentsInChildren<Button> ().Length > 0) {
				
				// Selects the first button whose object name matches. With no match, the old
				// selection stays.
				foreach(Button btn in setObj.GetComponentsInChildren<Button> ())
				{
					if(selectBtnName==btn.gameObject.name)
					{
						es.SetSelectedGameObject (btn.gameObject );
						break;
					}
				
				}
			}
		}
		
	}


	public void SetFocusObj (GameObject setObj)
	{

		tempFocusObj = currentFocusObj;

		tempSelectObj = es.currentSelectedGameObject;

		tempFocusObjAndSelect = new List<GameObject> ();

		tempFocusObjAndSelect.Add (tempFocusObj);
		tempFocusObjAndSelect.Add (tempSelectObj);

		tempFocusList.Add (tempFocusObjAndSelect);
		currentFocusObj = setObj;

		if (false == setObj.activeSelf) {
			// Always hides the previous panel, so this overload needs a current panel whenever
			// setObj starts inactive.
			tempFocusObj.SetActive (false);
			setObj.SetActive (true);
			if (setObj.GetComponentsInChildren<Button> ().Length > 0) {
				es.SetSelectedGameObject (setObj.GetComponentsInChildren<Button> () [0].gameObject);
			}
		}

	}

	/// <summary>
	/// Needs at least one entry. Hides the current panel, restores the newest entry's panel and
	/// selection, and removes that entry.
	/// </summary>
	public void Back ()
	{
        List<GameObject> lastEntry = tempFocusList[tempFocusList.Count - 1];

        // The entry is read before it is removed. Hiding the current panel first means a restored
        // panel that equals it still ends up active.
        currentFocusObj.SetActive(false);
        
	    tempFocusList.RemoveAt (tempFocusList.Count - 1);

		lastEntry [0].SetActive (true);

		// A null stored selection clears the EventSystem selection.
		es.SetSelectedGameObject (lastEntry [1]);

		currentFocusObj = lastEntry [0];

		// Once more than 1000 entries remain, the oldest one is dropped to cap growth.
		if (tempFocusList.Count > 1000) {
			tempFocusList.RemoveRange (0, 1);
		}

	}
}
