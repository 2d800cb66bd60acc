/*
 * Keeps every user profile as one XML string in PlayerPrefs under "saveDoc": Save serializes the
 * whole container and overwrites that key, and Load rebuilds it, giving an empty container while
 * the key is empty.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

/// <summary>
/// All users, kept as an XML document in PlayerPrefs "saveDoc" (the key resetSettings clears).
/// </summary>
public class UserContainer {

    public List<User> Users = new List<User>();

    public User GetMainUser()
    {
        // Gives the first user whose main flag is set, or null when there is none.
        return Users.Find(u => u.main);
    }

    public void Save()
    {
        StringWriter writer = new StringWriter();
        new XmlSerializer(typeof(UserContainer)).Serialize(writer, this);
        PlayerPrefs.SetString("saveDoc", writer.ToString());
    }

    public static UserContainer Load()
    {
        if (PlayerPrefs.GetString("saveDoc") == string.Empty)
            return new UserContainer();
        return (UserContainer)new XmlSerializer(typeof(UserContainer)).Deserialize(new StringReader(PlayerPrefs.GetString("saveDoc")));
    }
}
