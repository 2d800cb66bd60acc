/*
 * Runs the local two-player game. Awake publishes the instance, Start picks the first player, and
 * SwitchPlayer activates one Player, deactivates the other and resets the Gride. Whose turn it is
 * lives only in the players' Active flags, which GetPlayer reads.
 */
using UnityEngine;

/// <summary>
/// Keeper of the local hot-seat game, the offline twin of OnlineBoard.
/// </summary>
public class Game : MonoBehaviour
{
    public enum GamePhases
    {
        StartTurn,
        ChoosePiece,
        Move,
        TakeOver,
        Attack,
        EndTurn
    }

    public static Game Instance;

    public GamePhases currentGamePhase;
    public Transform BoardGrid;
    public Transform Player1;
    public Transform Player2;

    void Awake()
    {
        Instance = this;
    }

    // The first player is chosen at random, as OnlineBoard.StartPlayer does.
    void Start()
    {
        Debug.Log("Randomly Choose Player");
        // Random.Range with integers excludes 100, so it yields 0 to 99. Only 51 to 99 pass the
        // test, 49 values of 100, so Player1 starts slightly less often.
        if (Random.Range(0, 100) > 50)
            SwitchPlayer(Player1);
        else
            SwitchPlayer(Player2);
    }

    public void SwitchPlayer(Transform p)
    {
        Debug.Log("Switching To: " + p.GetComponent<Player>().myName);
        p.GetComponent<Player>().Activate();
        GetEnemy(p).GetComponent<Player>().Deactivate();
        BoardGrid.GetComponent<Gride>().resetGrid();
    }

    public void WinGame(Transform p)
    {
        Player1.GetComponent<Player>().Deactivate();
        Player2.GetComponent<Player>().Deactivate();
        Debug.Log("Winner : " + p.GetComponent<Player>().myName);
    }

    public Transform GetEnemy(Transform p)
    {
        // Any transform other than Player1 gets Player1 back.
        return p == Player1 ? Player2 : Player1;
    }

    public Transform GetPlayer()
    {
        // When neither player is active, Player2 is returned.
        return Player1.GetComponent<Player>().Active ? Player1 : Player2;
    }

    public void DeactivateOrccupiedTiles()
    {
        //Deactivates Tiles that have pieces on them
        foreach (Transform p in Player1.GetComponent<Player>().Pieces)
            BoardGrid.GetComponent<Gride>().VisualGride[(int)p.GetComponent<GamePiece>().myPosition.x, (int)p.GetComponent<GamePiece>().myPosition.y].GetComponent<Tile>().Active = false;
        foreach (Transform p in Player2.GetComponent<Player>().Pieces)
            BoardGrid.GetComponent<Gride>().VisualGride[(int)p.GetComponent<GamePiece>().myPosition.x, (int)p.GetComponent<GamePiece>().myPosition.y].GetComponent<Tile>().Active = false;
    }
}
