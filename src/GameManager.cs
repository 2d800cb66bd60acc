using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Kept across scene loads. Holds the users and the piece skins; its children "Client" and
/// "Server" carry the quick match and tournament components.
/// </summary>
public class GameManager : MonoBehaviour {

    public static GameManager Instance;

    public User FirstUser;
    public GameObject[] PieceSkins;
    public UserContainer UserContainer;
    public Transform developmentDialog;

    void Awake()
    {
        Instance = this;
        DontDestroyOnLoad(gameObject);
        LoadUsers();
    }

    // After a reset has emptied "saveDoc" the users are read again, so none of them is saved back.
    void OnLevelWasLoaded(int level)
    {
        if (PlayerPrefs.GetString("saveDoc") == string.Empty)
            LoadUsers();
    }

    // The main user is the first user; with no user yet the main user is created first.
    void LoadUsers()
    {
        UserContainer = UserContainer.Load();
        FirstUser = UserContainer.GetMainUser();
        if (FirstUser == null && Application.loadedLevelName != "CreateMainUser")
            SceneManager.LoadScene("CreateMainUser");
    }
}
