using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A row of the change or edit user list. On the edit list the row also carries editUser; on the
/// change list its button makes the row's user the FirstUser.
/// </summary>
public class DropDownUser : MonoBehaviour {

    int idTag;

    public void SetUser(string name, int idTag)
    {
        this.idTag = idTag;
        transform.FindChild("Name").GetComponent<Text>().text = name;
        // The row's user is handed on only when it changes: editUser removes the main user's delete
        // button each time it is handed one.
        User user = GameManager.Instance.UserContainer.Users.Find(u => u.idTag == idTag);
        if (GetComponent<editUser>() != null && GetComponent<editUser>().MyUser != user)
            GetComponent<editUser>().MyUser = user;
    }

    public void ChangeUser()
    {
        GameManager.Instance.FirstUser = GameManager.Instance.UserContainer.Users.Find(u => u.idTag == idTag);
        GetComponentInParent<UserChange>().CheckForUserLoad();
    }
}
