using UnityEngine;

public class developmentDialog : MonoBehaviour {

    public Transform HeaderText;
    

	// Use this for initialization
	void Start () {
        // Registers itself before hiding, so the manager holds a reference to the dialog even
        // while it is inactive.
        GameManager.Instance.developmentDialog = this.transform;
        CloseDialog();
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void initDialog(string functionName)
    {
        HeaderText.GetComponent<UnityEngine.UI.Text>().text = functionName;
    }

    public void CloseDialog()
    {
        this.gameObject.SetActive(false);
    }
}
