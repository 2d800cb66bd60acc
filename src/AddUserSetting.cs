using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// The add user form. The first user made becomes the main user and the FirstUser; in the
/// CreateMainUser scene the menu follows.
/// </summary>
public class AddUserSetting : MonoBehaviour {

    public InputField NameField;

    public void ResetAll()
    {
        NameField.text = string.Empty;
    }

    public void AddUser()
    {
        User u = new User();
        u.name = NameField.text;
        u.main = GameManager.Instance.UserContainer.Users.Count == 0;
        foreach (User other in GameManager.Instance.UserContainer.Users)
        {
            if (other.idTag >= u.idTag)
                u.idTag = other.idTag + 1;
        }
        GameManager.Instance.UserContainer.Users.Add(u);
        if (u.main)
            GameManager.Instance.FirstUser = u;
        GameManager.Instance.UserContainer.Save();

        if (Application.loadedLevelName == "CreateMainUser")
            SceneManager.LoadScene("MainMenu");
    }
}
