/*
 * Button handlers for the user settings menu. One pair shows and hides the User_Sub sibling. Three
 * handlers open the Content panel under the grandparent with one child view plus Back_btn visible,
 * prepare that view, then hide the menu holding this object.
 */
using UnityEngine;
using UnityEngine.UI;

public class UserSettings : MonoBehaviour {
    #region Start&Update
    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
    #endregion 

    #region myFunctions
    public void OpenSubMenu()
    {
        // The activeSelf check makes a repeated press do nothing; CloseSubMenu mirrors it.
        if (transform.parent.FindChild("User_Sub").gameObject.activeSelf == false)
        {
            transform.parent.FindChild("User_Sub").gameObject.SetActive(true);
        }
    }

    public void CloseSubMenu()
    {
        if (transform.parent.FindChild("User_Sub").gameObject.activeSelf == true)
        {
            transform.parent.FindChild("User_Sub").gameObject.SetActive(false);
        }
    }

    public void OpenChangeContent()
    {
        Transform t = transform.parent.parent.FindChild("Content");
        t.gameObject.SetActive(true);

        // Example: with children UserChange, UserEdit and Back_btn, only UserChange and Back_btn
        // stay active, and any other child is hidden.
        foreach (Transform child in t)
        {
            if (child.name == "UserChange")
            {
                child.gameObject.SetActive(true);
                // The view is activated before CheckForUserLoad runs, so the call works on a
                // visible panel.
                child.GetComponent<UserChange>().CheckForUserLoad();
            }
            else if (child.name == "Back_btn")
            {
                child.gameObject.SetActive(true);
            }
            else
            {
                child.gameObject.SetActive(false);
            }
            
        }

        // The parent, which holds this button, is hidden once Content is set up, so the menu and
        // the content view are not shown together.
        transform.parent.gameObject.SetActive(false);
    }

    public void OpenAddContent()
    {
        Transform t = transform.parent.parent.FindChild("Content");
        t.gameObject.SetActive(true);

        foreach (Transform child in t)
        {
            if (child.name == "UserAdd")
            {
                child.gameObject.SetActive(true);
                // ResetAll is called each time the add view opens.
                child.GetComponent<AddUserSetting>().ResetAll();
            }
            else if (child.name == "Back_btn")
            {
                child.gameObject.SetActive(true);
            }
            else
            {
                child.gameObject.SetActive(false);
            }

        }

        transform.parent.gameObject.SetActive(false);
    }

    public void OpenEditContent()
    {
        Transform t = transform.parent.parent.FindChild("Content");
        t.gameObject.SetActive(true);

        foreach (Transform child in t)
        {
            if (child.name == "UserEdit")
            {
                child.gameObject.SetActive(true);
                // Same show-one-view pattern as OpenChangeContent, using UserEdit's load check.
                child.GetComponent<UserEdit>().CheckForUserLoad();
            }
            else if (child.name == "Back_btn")
            {
                child.gameObject.SetActive(true);
            }
            else
            {
                child.gameObject.SetActive(false);
            }
        }

        transform.parent.gameObject.SetActive(false);
    }
    #endregion
}
