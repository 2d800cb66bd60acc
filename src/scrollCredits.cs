/*
 * Scrolls the credits down and returns to MainMenu once localPosition.y drops below -1000.
 */
using UnityEngine;

public class scrollCredits : MonoBehaviour {

    public float speed;

	// Use this for initialization
	void Start () {
	    
	}
	
	// Update is called once per frame
	void Update () {

        // The speed is divided by 100, so a speed of 30 moves 0.3 units per second.
        transform.Translate(0, -speed  * Time.deltaTime / 100, 0);

        if (transform.localPosition.y < -1000)
        {
            Debug.Log("main menu");
            UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu");
        }
	}


    /// <summary>
    /// Holding the left button over the collider raises the speed to 100.
    /// </summary>
    void OnMouseOver()
    {
        if (Input.GetMouseButton(0))
            speed = 100;
        else
            speed = 30;
    }
}
