/*
 * Handles the settings reset popup. Reset empties the "saveDoc" preference, restores default
 * sound, and loads the CreateMainUser scene.
 */
using UnityEngine;

public class resetSettings : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {

	}

    public void OpenPopup()
    {
        // The ancestor three levels up must have a child named "Content". Every child of it except
        // ResetPopup is hidden.
        Transform t = this.transform.parent.parent.parent.FindChild("Content");
        t.gameObject.SetActive(true);

        foreach (Transform tr in t)
        {
            if (tr.name == "ResetPopup")
                tr.gameObject.SetActive(true);
            else
                tr.gameObject.SetActive(false);
        }
    }

    public void ClosePopup()
    {
        this.transform.parent.gameObject.SetActive(false);

    }

    public void Reset()
    {
        Debug.Log("Call Reset");
        PlayerPrefs.SetString("saveDoc", string.Empty);
        SoundScript.Instance.DefaultSound();
        UnityEngine.SceneManagement.SceneManager.LoadScene("CreateMainUser");
    }
}
