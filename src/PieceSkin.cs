/*
 * Holds one skin's eight materials: white and black, each in a plain and a hover version, for
 * ordinary pieces and for hearts.
 */
using UnityEngine;

public class PieceSkin : MonoBehaviour 
{
    public string myName;

    public Material White_Piece;
    public Material White_Piece_Hover;
    public Material White_Heart;
    public Material White_Heart_Hover;

    public Material Black_Piece;
    public Material Black_Piece_Hover;
    public Material Black_Heart;
    public Material Black_Heart_Hover;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public Material[] GetWhite()
    {
        // Each call builds a new array ordered piece, piece hover, heart, heart hover; GetBlack
        // uses the same order.
        Material[] materials = { White_Piece, White_Piece_Hover, White_Heart, White_Heart_Hover };
        return materials;
    }

    public Material[] GetBlack()
    {
        Material[] materials = { Black_Piece, Black_Piece_Hover, Black_Heart, Black_Heart_Hover };
        return materials;
    }
}
