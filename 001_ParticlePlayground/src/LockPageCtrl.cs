/*
 * Locks the app behind a code tied to the device until the PlayerPrefs flag Actived is 1, showing
 * the device's unique identifier meanwhile. Submitting by button or by the Menu or A key compares
 * the start of the typed text with a code derived from the shown identifier. A match hides the
 * page and sets the flag for later launches; a mismatch shows a warning and clears the input.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;
using System.Text;

public class LockPageCtrl : MonoBehaviour
{

    public GameObject lockPage;
    public Text curDeviceUid;
    public Text inputPassWard;
    public GameObject wornning;
    public GameObject inputField;

    public UnityEngine.EventSystems.EventSystem eventSystem;

    // Use this for initialization
    void Awake()
    {
        if (PlayerPrefs.GetInt("Actived") == 0)
        {
            lockPage.SetActive(true);
            curDeviceUid.text = SystemInfo.deviceUniqueIdentifier;
            eventSystem.SetSelectedGameObject(inputField);
        }
        else
        {
            lockPage.SetActive(false);
        }

        inputPassWard.text = Encryption(curDeviceUid.text);

        // Keeps the screen from dimming while the app runs.
        Screen.sleepTimeout = (int)SleepTimeout.NeverSleep;
    }

    public void passWordSet()
    {
        // Only as many leading characters as the code has are compared, so extra text after a
        // correct code is still accepted.
        if (inputPassWard.text.Length >= Encryption(curDeviceUid.text).Length)
        {
            if (Encryption(curDeviceUid.text) == inputPassWard.text.Substring(0, Encryption(curDeviceUid.text).Length))
            {
                lockPage.SetActive(false);
                PlayerPrefs.SetInt("Actived", 1);
            }
            else
            {
                wornning.SetActive(true);
                inputPassWard.text = string.Empty;
            }
        }
        else
        {
            wornning.SetActive(true);
            inputPassWard.text = string.Empty;
        }
    }

    IEnumerator HideWornning()
    {
        yield return new WaitForSeconds(5);
        wornning.SetActive(false);
    }

    /// <summary>
    /// Takes the ASCII bytes of the first four characters, reads them as one Int32 in the machine's
    /// byte order and returns its decimal text; on a little-endian device "ABCD" gives 1145258561.
    /// </summary>
    string Encryption(string source)
    {
        byte[] result = Encoding.ASCII.GetBytes(source);
        Int32 resultValue = BitConverter.ToInt32(result, 0);
        return resultValue.ToString();
    }

    void Update()
    {
        // Works the same as submitBtn: with the warning up, a press only hides it and refocuses
        // the input; otherwise focus moves to the warning before the check.
        if (Input.GetKeyDown(KeyCode.Menu) || Input.GetKeyDown(KeyCode.A))
        {
            if (PlayerPrefs.GetInt("Actived") == 0)
            {
                if (wornning.activeSelf)
                {
                    wornning.SetActive(false);
                    eventSystem.SetSelectedGameObject(inputField);
                }
                else
                {
                    eventSystem.SetSelectedGameObject(wornning);
                    passWordSet();
                }
            }
        }
    }

    public void submitBtn()
    {
        if (PlayerPrefs.GetInt("Actived") == 0)
        {
            if (wornning.activeSelf)
            {
                wornning.SetActive(false);
                eventSystem.SetSelectedGameObject(inputField);
            }
            else
            {
                eventSystem.SetSelectedGameObject(wornning);
                passWordSet();
            }
        }
    }
}
