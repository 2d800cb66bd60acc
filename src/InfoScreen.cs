using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The lobby's info line: its text is shown on the Info object's Text.
/// </summary>
public class InfoScreen : MonoBehaviour {

    public string text
    {
        get { return GetComponent<Text>().text; }
        set { GetComponent<Text>().text = value; }
    }
}
