/*
 * Animates a UI Image by stepping through selectors in a loop.
 */
using UnityEngine;
using UnityEngine.UI;

public class RotateSelector : MonoBehaviour {
    public float interval;
    private float time;
    public int index;

    public Sprite[] selectors = new Sprite[24];
    
	// Use this for initialization
	void Start () {
        // interval is in hundredths of a second, so an interval of 5 gives a new sprite every 0.05
        // s.
        time = Time.timeSinceLevelLoad + (interval / 100);
	}
	
	// Update is called once per frame
	void Update () {
	    // At most one step happens per frame, and the next deadline counts from now, so slow
	    // frames slow the animation instead of skipping sprites.
	    if (time < Time.timeSinceLevelLoad)
        {
            // Wraps to 0 after the last sprite.
            if (index < selectors.Length - 1)
            {
                index = index + 1;
            }
            else
            {
                index = 0;
            }
            transform.GetComponent<Image>().sprite = selectors[index];

            time = Time.timeSinceLevelLoad + (interval / 100);
        }
	}
}
