using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class intogametest : MonoBehaviour
{
    private EventSystem es; 
    // Use this for initialization
    void Start()
    {
        es = EventSystem.current;
    }
	
    // Update is called once per frame
    void Update()
    {
        if(Input.GetKeyUp(KeyCode.JoystickButton0))
        {
            // Needs a selected object carrying a Button; the press fires on release.
            es.currentSelectedGameObject.GetComponent<Button>().onClick.Invoke();
        }
    }

    public void loading()
    {
        // Loads build index 1.
        SceneManager.LoadScene(1);
    }
}
