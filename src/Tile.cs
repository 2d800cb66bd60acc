using UnityEngine;

/// <summary>
/// A square of the local board, the offline twin of OnlineTile.
/// </summary>
public class Tile : MonoBehaviour
{
    public Material[] tileMaterials = new Material[3];
    bool active;
    /// <summary>
    /// Setting this also toggles the collider, so closed tiles get no mouse events.
    /// </summary>
    public bool Active
    {
        get { return active; }
        set
        {
            active = value;
            GetComponent<Renderer>().material = tileMaterials[active ? 1 : 0];
            GetComponent<BoxCollider>().enabled = active;
        }
    }

    void OnMouseEnter()
    {
        if (Active)
            GetComponent<Renderer>().material = tileMaterials[2];
    }

    void OnMouseExit()
    {
        if (Active)
            GetComponent<Renderer>().material = tileMaterials[1];
    }

    void OnMouseOver()
    {
        // Clicks only move a piece during the Move phase.
        if (Active && Input.GetMouseButtonDown(0) && Game.Instance.currentGamePhase == Game.GamePhases.Move)
        {
            SoundScript.Instance.Play(2);
            Debug.Log("Move Piece");
            Game.Instance.GetPlayer().GetComponent<Player>().MovePiece(transform);
        }
    }
}
