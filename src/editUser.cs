using UnityEngine;

public class editUser : MonoBehaviour {

    public Transform Popup;

    private User myUser;
    public User MyUser
    {
        get {return myUser;}
        set
        { myUser = value;
            this.transform.FindChild("Name").GetComponent<UnityEngine.UI.Text>().text = myUser.name;

            // The main user gets no delete button, so Delete can only run for other users.
            if (myUser.main) // inpossible to delete main user
                GameObject.Destroy(this.transform.FindChild("Delete_btn").gameObject); 
            }
    }

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {

	}

    public void OpenEdit()
    {
        Debug.Log("Open Edit");
        Popup.gameObject.SetActive(true);

        Popup.GetComponent<editWindow>().InitWindow(myUser);

    }

    public void Delete()
    {
        Debug.Log("UserDeleted");
        // The user list is changed and saved before the settings screen is rebuilt, so CheckForUserLoad
        // sees the list without the removed user.
        GameManager.Instance.UserContainer.Users.Remove(myUser);
        GameManager.Instance.UserContainer.Save();

        // Walks two parents up and then searches ancestors for UserEdit, so this row must stay
        // nested at that depth.
        this.transform.parent.parent.GetComponentInParent<UserEdit>().CheckForUserLoad();
    }
}
