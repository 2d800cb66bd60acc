using UnityEngine;

/// <summary>
/// One user profile: its name, the index of its piece skin in GameManager.PieceSkins, a tag that
/// tells users apart, and whether it is the main user (the one made first).
/// </summary>
public class User {

    public string name;
    public int skin;
    public int idTag;
    public bool main;
}
