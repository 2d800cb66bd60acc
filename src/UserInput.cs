using UnityEngine;

public class UserInput : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {

        // Comparing first means the text is only reassigned when the first user's name has
        // changed, not on every frame.
        if (this.transform.FindChild("Headline").GetComponent<TextMesh>().text != GameManager.Instance.FirstUser.name)
            this.transform.FindChild("Headline").GetComponent<TextMesh>().text = GameManager.Instance.FirstUser.name;

	}
}
