using UnityEngine;

public class editWindow : MonoBehaviour {

    public Transform NameField;
    public User User;
    public Transform answer; //its a text on the bottom

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void InitWindow(User u)
    {
        User = u;
        NameField.GetComponent<UnityEngine.UI.InputField>().text = u.name;
        answer.GetComponent<UnityEngine.UI.Text>().text = string.Empty;
    }

    public void SaveChanges()
    {
        // Reads the field's own value: its child Text shows only what fits, or masked characters.
        User.name = NameField.GetComponent<UnityEngine.UI.InputField>().text;
        GameManager.Instance.UserContainer.Save();

        answer.GetComponent<UnityEngine.UI.Text>().text = "Changes were Saved";
    }

    public void Close()
    {

        // Asks the sibling "UserEdit" to reload before hiding, so renamed users show up in the
        // list.
        this.transform.parent.FindChild("UserEdit").GetComponent<UserEdit>().CheckForUserLoad();
        this.gameObject.SetActive(false);
    }
}
