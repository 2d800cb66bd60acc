/*
 * Plays a 24-frame sprite loop on a UI Image, one frame each time the level clock passes the next
 * deadline. StopAnimating freezes it on staticSprite.
 */
using UnityEngine;

public class animate : MonoBehaviour {

    public Sprite[] mySprites = new Sprite[24];
    public Sprite staticSprite;

    public float interval;

    private float time;
    private int index = 0;

    private bool animating = true;
         
    // Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {

        if (Time.timeSinceLevelLoad > time && animating)
        {
            transform.GetComponent<UnityEngine.UI.Image>().sprite = mySprites[index];

            // Wrapping at 23 assumes at least 24 sprites in mySprites.
            if (index == 23)
                index = 0;
            else
                index++;

            // The interval is in hundredths of a second: an interval of 5 gives 0.05 s per frame.
            time = Time.timeSinceLevelLoad + ((float)interval / 100);
        }

	}

    public void StopAnimating()
    {
        animating = false;

        this.transform.GetComponent<UnityEngine.UI.Image>().sprite = staticSprite;
    }
}
