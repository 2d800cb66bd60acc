/*
 * Binds one settings control to SoundScript.Instance. MyType picks a checkmark toggle or a Master
 * or SFX scrollbar. Start copies the stored value into the control and the Visual text, and the
 * change handlers write the control's value back.
 */
using UnityEngine;
using UnityEngine.UI;

public class soundMediator : MonoBehaviour {

    public Transform Visual;
    public enum mediatorType
    {
        Toggle,
        Master,
        SFX
    }
    public mediatorType MyType;
    /// <summary>
    /// Index 0 shows sound on and index 1 shows sound off, so both entries need to be set.
    /// </summary>
    public Sprite[] visualSprites = new Sprite[2];

	void Start () 
    {
        switch (MyType)
        {
            case mediatorType.Toggle:
                Debug.Log("set sound toggle: " + SoundScript.Instance.SoundToggle);
                SetCheckmarkImage();
                break;
            case mediatorType.Master:
                // Stored levels run from 0 to 100 and the scrollbar from 0 to 1, so a Master of 75
                // sets the scrollbar to 0.75 and the label to "75%".
                transform.GetComponent<Scrollbar>().value = ((float)SoundScript.Instance.Master) / 100;
                Visual.GetComponent<Text>().text = SoundScript.Instance.Master + "%";
                break;
            case mediatorType.SFX:
                transform.GetComponent<Scrollbar>().value = ((float)SoundScript.Instance.SFX) / 100;
                Visual.GetComponent<Text>().text = SoundScript.Instance.SFX + "%";
                break;
            default:
                break;
        }
	}
	
    
	void Update () {
	
	}

    #region inputFunctionc
    public void MasterChange()
    {
        // The cast truncates, so a scrollbar value of 0.756 stores 75, not 76.
        SoundScript.Instance.Master = ((int)(transform.GetComponent<Scrollbar>().value*100));
        Visual.GetComponent<Text>().text = SoundScript.Instance.Master + "%";
    }

    public void SFXChange()
    {
        SoundScript.Instance.SFX = ((int)(transform.GetComponent<Scrollbar>().value * 100));
        Visual.GetComponent<Text>().text = SoundScript.Instance.SFX + "%";
    }

    public void SoundToogle()
    {
        if (SoundScript.Instance.SoundToggle == true)
            SoundScript.Instance.SoundToggle = false;
        else
            SoundScript.Instance.SoundToggle = true;

        SetCheckmarkImage();
    }


    public void SetCheckmarkImage()
    {
        if (SoundScript.Instance.SoundToggle == true)
            transform.FindChild("Check").GetComponent<Image>().sprite = visualSprites[0];
        else
            transform.FindChild("Check").GetComponent<Image>().sprite = visualSprites[1];
    }
    #endregion
}
