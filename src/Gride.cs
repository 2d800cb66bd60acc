/*
 * Holds the board's tile transforms in a 10 by 7 array, found at start by child name. Each Tile
 * gets the three shared materials and is made inactive. resetGrid makes every tile inactive again,
 * and a piece calls it when a move is cancelled.
 */
using UnityEngine;
using UnityEngine.UI;

public class Gride : MonoBehaviour
{
    /// <summary>
    /// Indexed [x, y] with x 0–9 and y 0–6; the child named "3x5" goes in [3, 5].
    /// </summary>
    public Transform[,] VisualGride = new Transform[10, 7];
    public Material[] TileMaterials = new Material[3];

    // Use this for initialization
    void Start()
    {
        for (int x = 0; x < 10; x++)
        {
            for (int y = 0; y < 7; y++)
            {
                VisualGride[x, y] = transform.FindChild(x.ToString() + "x" + y.ToString());
            }
        }

        // Every one of the 70 children must exist and carry a Tile component for this loop to run.
        foreach (Transform t in VisualGride)
        {
            t.GetComponent<Tile>().tileMaterials[0] = TileMaterials[0];
            t.GetComponent<Tile>().tileMaterials[1] = TileMaterials[1];
            t.GetComponent<Tile>().tileMaterials[2] = TileMaterials[2];

            t.GetComponent<Tile>().Active = false;
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void resetGrid()
    {
        foreach (Transform t in VisualGride)
        {
            t.GetComponent<Tile>().Active = false;
        }
    }
}
