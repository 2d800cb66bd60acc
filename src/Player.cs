using UnityEngine;
using System.Collections.Generic;

public class Player : MonoBehaviour
{
    //“Player1” or “Player2” depending on the player the script is attached to.
    //Used during setup currently but possibly could be useful in the future
    public string myName;


    //-------------------------------Pieces----------------------

    //List of the pieces that you currently have access to
    public List<Transform> Pieces = new List<Transform>();
    //Attackables was for use in a network game where it would store the last
    //piece that has been attacked in the last round
    //Currently only stores that last attacked place
    public List<Transform> Attackables = new List<Transform>();
    //Used to store the friendly pieces next to the chosen piece that are not
    //white:Used in the beginning of a turn, when activating or deactivating 
    //the friendly pieces and the dragon when they are far away:

    //Note:Right now it only works for activating the tiles surrounding pieces 
    //when the chosen piece is dragon behind:This is an unintended side effect 
    //of the way the script checks for "end pieces" and it should be fixed in 
    //the future... 
    public List<Transform> DragonChildrenPieces = new List<Transform>();

    //----------------------------------------------------------

    //The colors to be used for the pieces
    public Material[] PieceColor = new Material[4];

    //Are you moving this turn
    public bool Active;
    //Which piece did you choose
    public Transform target;

    public bool NoMove;

    void Start()
    {
        //Setup Pieces
        SetupPieces();
    }


    void Update()
    {
    }

    //Sets up the colors of the pieces
    void SetupPieces()
    {
        // Index 0 and 1 colour "Heart" pieces, 2 and 3 all others; PieceColor must hold at least
        // four materials.
        foreach (Transform t in Pieces) {
            if (t.tag == "Heart") {
                t.GetComponent<GamePiece>().SetUpColor(PieceColor[0], PieceColor[1]);
            } else {
                t.GetComponent<GamePiece>().SetUpColor(PieceColor[2], PieceColor[3]);
            }
        }
    }

    //This calls when you become the active player and do the turn steps
    public void Activate()
    {
        Debug.Log("Player: activate");
        if (target != null) {
            target.GetComponent<GamePiece>().Selected = false;
            target = null;
        }
        this.Active = true;
        DragonChildrenPieces.Clear();
        Attackables.Clear();
        // Active flags from the last turn are cleared and DecideDragon runs for each piece before
        // ActivateMoveables recomputes them.
        foreach (Transform t in Pieces) {
            t.GetComponent<GamePiece>().Active = false;
            t.GetComponent<GamePiece>().DecideDragon();
        }
        Game.Instance.currentGamePhase = Game.GamePhases.StartTurn;
        Debug.Log("Game Phase: Start Turn");
        ActivateMoveables();
    }

    //When your turn is over you deactivate the game logic to the default:
    public void Deactivate()
    {
        if (target != null) {
            target.GetComponent<GamePiece>().Selected = false;
            target = null;
        }
        this.Active = false;
        DragonChildrenPieces.Clear();
        Attackables.Clear();
        foreach (Transform t in Pieces) {
            t.GetComponent<GamePiece>().Active = false;
            // Dragon lists are emptied at turn end so a piece's count from this turn cannot carry
            // over; Activate rebuilds them through DecideDragon.
            t.GetComponent<GamePiece>().Dragon.Clear();
        }
    }

    //Activates the pieces you can choose after check
    public void ActivateMoveables()
    {
        // Every piece has to run CheckForDragonChild before any CheckForMoveAble, since the Dragon
        // counts read in the next loop are set here.
        foreach (Transform t in Pieces) {
            t.GetComponent<GamePiece>().CheckForDragonChild();
        }
        for (int i = 0; i < Pieces.Count; i++) {
            // Pieces with exactly one Dragon entry skip the normal move check; this count of 1 is
            // the same test MovePiece uses for the special capture move.
            if (Pieces[i].GetComponent<GamePiece>().Dragon.Count != 1) {
                Pieces[i].GetComponent<GamePiece>().CheckForMoveAble();
            }
        }
        // NoMove stays true only when no piece became Active; only then do the remaining
        // non-dragon pieces get the looser CheckAgain pass, so that a turn is not left with
        // nothing to choose.
        NoMove = true;
        for (int i = 0; i < Pieces.Count; i++) {
            if (Pieces[i].GetComponent<GamePiece>().Active == true) {
                NoMove = false;
            }
        }
        if (NoMove) {
            for (int i = 0; i < Pieces.Count; i++) {
                if (Pieces[i].GetComponent<GamePiece>().Dragon.Count != 1 && Pieces[i].GetComponent<GamePiece>().Active == false) {
                    Pieces[i].GetComponent<GamePiece>().CheckAgain();
                }
            }
        }
        Debug.Log("Game Phase: Choose Piece");
        Game.Instance.currentGamePhase = Game.GamePhases.ChoosePiece;
    }

    //Activates the placeable-to tiles on the Grid
    public void ActivatePlaceables()
    {
        Debug.Log("Activate Placeable Tiles");

        //If you are in the case: Dragondead:
        if (DragonChildrenPieces.Contains(target)) {
            //Choose either a floating piece or the dragonchilds (which all became 
            //"endpieces")
            ActivateSurroundingTiles(target);
            Game.Instance.DeactivateOrccupiedTiles();
        } else {
            //And you have a usual case activate surrounding Tiles of the active "endpieces"
            //AND activate the tiles of every piece which is able to be attacked by the 
            //choosed "endpiece" by using the ActivateSurroundingTiles and CheckForGrows method
            foreach (Transform t in target.GetComponent<GamePiece>().EndPiece) {
                // The chosen piece itself is skipped; only its other active end pieces open tiles.
                // Occupied tiles are switched off again after each end piece, so a square another
                // piece stands on is never left open.
                if (t.GetComponent<GamePiece>().Active && t != target) {
                    ActivateSurroundingTiles(t);
                    CheckForGrows(t);
                    Game.Instance.DeactivateOrccupiedTiles();
                }
            }
        }
    }

    //What happens when you choose the Tile to move or attack to:
    public void MovePiece(Transform t)
    {
        // Tile names are read by character: position 0 is the column and position 2 the row, so
        // "3_5" gives (3, 5). Only single-digit coordinates fit, which the 10×7 grid keeps to
        // (columns 0–9, rows 0–6); a shorter name throws here.
        char[] charArray = t.gameObject.name.ToCharArray(0, 3);

        string x = charArray[0].ToString();
        string y = charArray[2].ToString();
        Vector2 pos = new Vector2(float.Parse(x), float.Parse(y));
        
        //If you are dragondead do the special interaction.
        //because you have to be the last piece to attack
        if (target.GetComponent<GamePiece>().Dragon.Count == 1) {
            //Calculate the position you will take over
            Vector2 enemyPosition = new Vector2(0f, 0f);
            // The captured square is one step from the piece's old position toward the clicked
            // tile on each axis. From (4, 2) clicking (6, 2) gives (5, 2); clicking (4, 2) itself
            // leaves (4, 2).
            if (pos.x > target.GetComponent<GamePiece>().myPosition.x) {
                enemyPosition.x = target.GetComponent<GamePiece>().myPosition.x + 1;
            } else if (pos.x < target.GetComponent<GamePiece>().myPosition.x) {
                enemyPosition.x = target.GetComponent<GamePiece>().myPosition.x - 1;
            } else {
                enemyPosition.x = target.GetComponent<GamePiece>().myPosition.x;
            }
            if (pos.y > target.GetComponent<GamePiece>().myPosition.y) {
                enemyPosition.y = target.GetComponent<GamePiece>().myPosition.y + 1;
            } else if (pos.y < target.GetComponent<GamePiece>().myPosition.y) {
                enemyPosition.y = target.GetComponent<GamePiece>().myPosition.y - 1;
            } else {
                enemyPosition.y = target.GetComponent<GamePiece>().myPosition.y;
            }
            //If there is a piece on this tile you take it over later..
            Transform toTakeOverPiece = null;
            // Scans the whole enemy list without breaking, so if two enemy pieces shared the
            // square the last one listed would be taken.
            foreach (Transform a in Game.Instance.GetEnemy(transform).GetComponent<Player>().Pieces) {
                if (a.GetComponent<GamePiece>().myPosition == enemyPosition) {
                    toTakeOverPiece = a;
                }
            }

            //And then move the piece to the new position
            target.GetComponent<GamePiece>().myPosition = pos;
            // Only x and z come from the tile so the piece keeps its own height above the board.
            target.position = new Vector3(t.position.x, target.position.y, t.position.z);

            SoundScript.Instance.Play(0);

            Debug.Log("Game Phase: Take Over");
            //If there is a piece to take over call the takeover method directely
            //else check for takeovers
            if(toTakeOverPiece != null)
            {
                //REset the grid and call the take over method
                Game.Instance.BoardGrid.GetComponent<Gride>().resetGrid();
                TakeOverPiece(toTakeOverPiece);
            }
            else {
                //Call for take tvers
                Game.Instance.currentGamePhase = Game.GamePhases.TakeOver;
                // With no piece on the stepped-over square this falls back to the same adjacency
                // check as an ordinary move.
                CheckForTakeovers(target);
            }
        } else {
            //If the piece is not dragondead you can just move and check for takeovers
            target.GetComponent<GamePiece>().myPosition = pos;
            target.position = new Vector3(t.position.x, target.position.y, t.position.z);

            SoundScript.Instance.Play(0);

            Debug.Log("Game Phase: Take Over");
            Game.Instance.currentGamePhase = Game.GamePhases.TakeOver;
            CheckForTakeovers(target);
        }
    }

    //Take over another piece by enemy:
    public void TakeOverPiece(Transform p)
    {
        //Add it to own list
        Pieces.Add(p);
        //Remove it from the other list
        p.GetComponentInParent<Player>().Pieces.Remove(p);
        //Change the parent to the new owner
        p.transform.parent = transform;
        //Change colors
        if (p.tag == "Heart") {
            p.GetComponent<GamePiece>().SetUpColor(PieceColor[0], PieceColor[1]);
        } else {
            p.GetComponent<GamePiece>().SetUpColor(PieceColor[2], PieceColor[3]);
        }
        Debug.Log("PIECE TAKE OVER");
        SoundScript.Instance.Play(3);
        //After take over: Check if convertion into Wither has to be done (lose all pieces)
        CheckForHeartWithering();
    }

    //Is the own army in formation:
    bool IsTwisted()
    {
        // Counts pieces with at least two orthogonal or at least two diagonal friendly neighbours;
        // four such pieces make the army count as twisted.
        bool isTwisted = false;
        int count = 0;
        foreach (Transform t in Pieces) {
            // The two counts are tested separately, so one orthogonal plus one diagonal neighbour
            // does not count.
            if (CheckPieceForTouchesVH(t) >= 2 || CheckPieceForTouchesD(t) >= 2) {
                count++;
            }
        }
        if (count >= 4)
            isTwisted = true;
        return isTwisted;
    }

    //This method is not used anymore since the take over rules changed
    //It will stay here because maybe it can be used for another rule changing:
    //(Or you know how to port this fast to the connected take over rules :) )
    int CheckPieceForTouches(Transform p)
    {
        int count = 0;

        Debug.Log("CHECK PIECES FOR TOUCHES: COUNT 0: POS: " + p.GetComponent<GamePiece>().myPosition);

        bool left = false;
        bool QuadLeft = false;
        bool DoubleQuadLeft = false;
        bool right = false;
        bool QuadRight = false;
        bool DoubleQuadRight = false;
        bool down = false;
        bool up = false;

        foreach (Transform t in Pieces) {
            Debug.Log("PIECE: Count : " + count);
            if (t != p) {
                if (p.GetComponent<GamePiece>().myPosition.x - 1 == t.GetComponent<GamePiece>().myPosition.x && p.GetComponent<GamePiece>().myPosition.y == t.GetComponent<GamePiece>().myPosition.y) {
                    count++;
                    left = true;
                    Debug.Log("Left:+");
                }
                if (p.GetComponent<GamePiece>().myPosition.x + 1 == t.GetComponent<GamePiece>().myPosition.x && p.GetComponent<GamePiece>().myPosition.y == t.GetComponent<GamePiece>().myPosition.y) {
                    count++;
                    right = true;
                    Debug.Log("Right:+");
                }
                if (p.GetComponent<GamePiece>().myPosition.x - 1 == t.GetComponent<GamePiece>().myPosition.x && p.GetComponent<GamePiece>().myPosition.y - 1 == t.GetComponent<GamePiece>().myPosition.y) {
                    count++;
                    QuadLeft = true;
                    Debug.Log("UpperLeft:+");
                }
                if (p.GetComponent<GamePiece>().myPosition.x - 1 == t.GetComponent<GamePiece>().myPosition.x && p.GetComponent<GamePiece>().myPosition.y + 1 == t.GetComponent<GamePiece>().myPosition.y) {
                    count++;
                    DoubleQuadLeft = true;
                    Debug.Log("LowerLeft:+");
                }
                if (p.GetComponent<GamePiece>().myPosition.x + 1 == t.GetComponent<GamePiece>().myPosition.x && p.GetComponent<GamePiece>().myPosition.y - 1 == t.GetComponent<GamePiece>().myPosition.y) {
                    count++;
                    QuadRight = true;
                    Debug.Log("UpperRight:+");
                }
                if (p.GetComponent<GamePiece>().myPosition.x + 1 == t.GetComponent<GamePiece>().myPosition.x && p.GetComponent<GamePiece>().myPosition.y + 1 == t.GetComponent<GamePiece>().myPosition.y) {
                    count++;
                    DoubleQuadRight = true;
                    Debug.Log("LowerRight:+");
                }
                if (p.GetComponent<GamePiece>().myPosition.x == t.GetComponent<GamePiece>().myPosition.x && p.GetComponent<GamePiece>().myPosition.y - 1 == t.GetComponent<GamePiece>().myPosition.y) {
                    count++;
                    up = true;
                    Debug.Log("Up:+");
                }
                if (p.GetComponent<GamePiece>().myPosition.x == t.GetComponent<GamePiece>().myPosition.x && p.GetComponent<GamePiece>().myPosition.y + 1 == t.GetComponent<GamePiece>().myPosition.y) {
                    count++;
                    down = true;
                    Debug.Log("Down:+");
                }
            }
        }

        // Each adjacent pair of orthogonal and diagonal neighbours counts once, so an L-shaped
        // pair adds 1, not 2. A full ring of eight neighbours gives 8 − 8 = 0.
        if (right && QuadRight) {
            count--;
            Debug.Log("Right UpperRight:-");
        }
        if (right && DoubleQuadRight) {
            count--;
            Debug.Log("Right LowerRight:-");
        }
        if (left && QuadLeft) {
            count--;
            Debug.Log("Left UpperLeft:-");
        }
        if (left && DoubleQuadLeft) {
            count--;
            Debug.Log("Left LowerLeft:-");
        }
        if (down && DoubleQuadLeft) {
            count--;
            Debug.Log("Down LowerLeft:-");
        }
        if (down && DoubleQuadRight) {
            count--;
            Debug.Log("Down LowerRight:-");
        }
        if (up && QuadLeft) {
            count--;
            Debug.Log("Up UpperLeft:-");
        }
        if (up && QuadRight) {
            count--;
            Debug.Log("Up UpperRight:-");
        }
        Debug.Log("COUNT : " + count);
        return count;
    }

    //Return number of vertical or horizontal neighbours
    int CheckPieceForTouchesVH(Transform p)
    {
        int count = 0;

        foreach (Transform t in Pieces) {
            // p itself is not excluded, but its own position never matches an offset of one, so it
            // adds nothing.
            if (p.GetComponent<GamePiece>().myPosition.x - 1 == t.GetComponent<GamePiece>().myPosition.x && p.GetComponent<GamePiece>().myPosition.y == t.GetComponent<GamePiece>().myPosition.y) {
                count++;
            }
            if (p.GetComponent<GamePiece>().myPosition.x + 1 == t.GetComponent<GamePiece>().myPosition.x && p.GetComponent<GamePiece>().myPosition.y == t.GetComponent<GamePiece>().myPosition.y) {
                count++;
            }
            if (p.GetComponent<GamePiece>().myPosition.x == t.GetComponent<GamePiece>().myPosition.x && p.GetComponent<GamePiece>().myPosition.y - 1 == t.GetComponent<GamePiece>().myPosition.y) {
                count++;
            }
            if (p.GetComponent<GamePiece>().myPosition.x == t.GetComponent<GamePiece>().myPosition.x && p.GetComponent<GamePiece>().myPosition.y + 1 == t.GetComponent<GamePiece>().myPosition.y) {
                count++;
            }
        }
        return count;
    }

    //Return number of diagonal neighbours
    int CheckPieceForTouchesD(Transform p)
    {
        int count = 0;

        foreach (Transform t in Pieces) {
            if (p.GetComponent<GamePiece>().myPosition.x - 1 == t.GetComponent<GamePiece>().myPosition.x && p.GetComponent<GamePiece>().myPosition.y - 1 == t.GetComponent<GamePiece>().myPosition.y) {
                count++;
            }
            if (p.GetComponent<GamePiece>().myPosition.x - 1 == t.GetComponent<GamePiece>().myPosition.x && p.GetComponent<GamePiece>().myPosition.y + 1 == t.GetComponent<GamePiece>().myPosition.y) {
                count++;
            }
            if (p.GetComponent<GamePiece>().myPosition.x + 1 == t.GetComponent<GamePiece>().myPosition.x && p.GetComponent<GamePiece>().myPosition.y - 1 == t.GetComponent<GamePiece>().myPosition.y) {
                count++;
            }
            if (p.GetComponent<GamePiece>().myPosition.x + 1 == t.GetComponent<GamePiece>().myPosition.x && p.GetComponent<GamePiece>().myPosition.y + 1 == t.GetComponent<GamePiece>().myPosition.y) {
                count++;
            }
        }
        return count;
    }

    //Check for Tileset after the move and Piececonstellation
    //Is actually one of the main logic
    //What is this tile in relation to meine Pieces
    //Move Offensive when converging and take over only the connected group
    void CheckForTakeovers(Transform p)
    {
        Debug.Log("Checking For Takerover");
        Transform check = null;
        int count = 0;

        // Attackables only holds what CheckForGrows filled during this turn, so a plain move with
        // no grow targets finds nothing and the turn ends.
        foreach (Transform t in Attackables) {

            // A neighbour is taken only if it already touches at least two pieces of its own side
            // orthogonally; CheckPieceForTouchesVH counts inside this player's own Pieces, so the
            // enemy piece in Attackables is measured against the pieces that moved.
            if (p.GetComponent<GamePiece>().myPosition.x - 1 == t.GetComponent<GamePiece>().myPosition.x && p.GetComponent<GamePiece>().myPosition.y == t.GetComponent<GamePiece>().myPosition.y && CheckPieceForTouchesVH(t) >= 2) {
                Debug.Log("Take Over Option: Left");
                t.GetComponent<GamePiece>().Active = true;
                check = t;
                count++;
            }
            if (p.GetComponent<GamePiece>().myPosition.x + 1 == t.GetComponent<GamePiece>().myPosition.x && p.GetComponent<GamePiece>().myPosition.y == t.GetComponent<GamePiece>().myPosition.y && CheckPieceForTouchesVH(t) >= 2) {
                Debug.Log("Take Over Option: Right");
                t.GetComponent<GamePiece>().Active = true;
                check = t;
                count++;
            }
            if (p.GetComponent<GamePiece>().myPosition.x == t.GetComponent<GamePiece>().myPosition.x && p.GetComponent<GamePiece>().myPosition.y - 1 == t.GetComponent<GamePiece>().myPosition.y && CheckPieceForTouchesVH(t) >= 2) {
                Debug.Log("Take Over Option: Up");
                t.GetComponent<GamePiece>().Active = true;
                check = t;
                count++;
            }
            if (p.GetComponent<GamePiece>().myPosition.x == t.GetComponent<GamePiece>().myPosition.x && p.GetComponent<GamePiece>().myPosition.y + 1 == t.GetComponent<GamePiece>().myPosition.y && CheckPieceForTouchesVH(t) >= 2) {
                Debug.Log("Take Over Option: Down");
                t.GetComponent<GamePiece>().Active = true;
                check = t;
                count++;
            }                
        }

        // With exactly one option the capture is done at once. With two or more, each option stays
        // Active and the phase switches to Attack so the player picks one; the turn does not end
        // here.
        if (count > 0) {
            if (count == 1) {
                Game.Instance.BoardGrid.GetComponent<Gride>().resetGrid();
                TakeOverPiece(check);
            } else {
                Game.Instance.currentGamePhase = Game.GamePhases.Attack;
                Game.Instance.BoardGrid.GetComponent<Gride>().resetGrid();
            }
        } else {
            Debug.Log("No TakeOver");
            Debug.Log("Game Phase: End Turn");
            Game.Instance.currentGamePhase = Game.GamePhases.EndTurn;
            CheckForWin();
        }
    }

    //Activate the surronding 8 tiles with powertiles
    void ActivateSurroundingTiles(Transform p)
    {
        // Covers the 3×3 block around the piece, the piece's own square included; bounds 0–9 and
        // 0–6 clip it to the 10×7 grid, so a corner piece opens four tiles.
        for (int i = (int)p.GetComponent<GamePiece>().myPosition.x - 1; i <= (int)p.GetComponent<GamePiece>().myPosition.x + 1; i++) {
            if (i >= 0 && i <= 9) {
                for (int j = (int)p.GetComponent<GamePiece>().myPosition.y - 1; j <= (int)p.GetComponent<GamePiece>().myPosition.y + 1; j++) {
                    if (j >= 0 && j <= 6) {
                        Game.Instance.BoardGrid.GetComponent<Gride>().VisualGride[i, j].GetComponent<Tile>().Active = true;
                    }
                }
            }
        }
    }

    //Check for any piece w ith which the chosen piece intersects at his attacking moves
    void CheckForGrows(Transform p)
    {
        foreach (Transform t in Game.Instance.GetEnemy(transform).GetComponent<Player>().Pieces) {

            // For each orthogonally adjacent enemy piece, its four orthogonal neighbours are
            // opened and it is recorded once in Attackables. The edge checks on p and t keep every
            // index within 0–9 by 0–6.
            if (p.GetComponent<GamePiece>().myPosition.x != 0 && p.GetComponent<GamePiece>().myPosition.x - 1 == t.GetComponent<GamePiece>().myPosition.x && p.GetComponent<GamePiece>().myPosition.y == t.GetComponent<GamePiece>().myPosition.y) {
                if (t.GetComponent<GamePiece>().myPosition.x != 9) {
                    Game.Instance.BoardGrid.GetComponent<Gride>().VisualGride[(int)t.GetComponent<GamePiece>().myPosition.x + 1, (int)t.GetComponent<GamePiece>().myPosition.y].GetComponent<Tile>().Active = true;
                    if (!Attackables.Contains(t))
                        Attackables.Add(t);
                }
                if (t.GetComponent<GamePiece>().myPosition.x != 0) {
                    Game.Instance.BoardGrid.GetComponent<Gride>().VisualGride[(int)t.GetComponent<GamePiece>().myPosition.x - 1, (int)t.GetComponent<GamePiece>().myPosition.y].GetComponent<Tile>().Active = true;
                    if (!Attackables.Contains(t))
                        Attackables.Add(t);
                }
                if (t.GetComponent<GamePiece>().myPosition.y != 6) {
                    Game.Instance.BoardGrid.GetComponent<Gride>().VisualGride[(int)t.GetComponent<GamePiece>().myPosition.x, (int)t.GetComponent<GamePiece>().myPosition.y + 1].GetComponent<Tile>().Active = true;
                    if (!Attackables.Contains(t))
                        Attackables.Add(t);
                }
                if (t.GetComponent<GamePiece>().myPosition.y != 0) {
                    Game.Instance.BoardGrid.GetComponent<Gride>().VisualGride[(int)t.GetComponent<GamePiece>().myPosition.x, (int)t.GetComponent<GamePiece>().myPosition.y - 1].GetComponent<Tile>().Active = true;
                    if (!Attackables.Contains(t))
                        Attackables.Add(t);
                }

            }
            if (p.GetComponent<GamePiece>().myPosition.x != 9 && p.GetComponent<GamePiece>().myPosition.x + 1 == t.GetComponent<GamePiece>().myPosition.x && p.GetComponent<GamePiece>().myPosition.y == t.GetComponent<GamePiece>().myPosition.y) {
                if (t.GetComponent<GamePiece>().myPosition.x != 9) {
                    Game.Instance.BoardGrid.GetComponent<Gride>().VisualGride[(int)t.GetComponent<GamePiece>().myPosition.x + 1, (int)t.GetComponent<GamePiece>().myPosition.y].GetComponent<Tile>().Active = true;
                    if (!Attackables.Contains(t))
                        Attackables.Add(t);
                }
                if (t.GetComponent<GamePiece>().myPosition.x != 0) {
                    Game.Instance.BoardGrid.GetComponent<Gride>().VisualGride[(int)t.GetComponent<GamePiece>().myPosition.x - 1, (int)t.GetComponent<GamePiece>().myPosition.y].GetComponent<Tile>().Active = true;
                    if (!Attackables.Contains(t))
                        Attackables.Add(t);
                }
                if (t.GetComponent<GamePiece>().myPosition.y != 6) {
                    Game.Instance.BoardGrid.GetComponent<Gride>().VisualGride[(int)t.GetComponent<GamePiece>().myPosition.x, (int)t.GetComponent<GamePiece>().myPosition.y + 1].GetComponent<Tile>().Active = true;
                    if (!Attackables.Contains(t))
                        Attackables.Add(t);
                }
                if (t.GetComponent<GamePiece>().myPosition.y != 0) {
                    Game.Instance.BoardGrid.GetComponent<Gride>().VisualGride[(int)t.GetComponent<GamePiece>().myPosition.x, (int)t.GetComponent<GamePiece>().myPosition.y - 1].GetComponent<Tile>().Active = true;
                    if (!Attackables.Contains(t))
                        Attackables.Add(t);
                }
            }
            if (p.GetComponent<GamePiece>().myPosition.y != 0 && p.GetComponent<GamePiece>().myPosition.x == t.GetComponent<GamePiece>().myPosition.x && p.GetComponent<GamePiece>().myPosition.y - 1 == t.GetComponent<GamePiece>().myPosition.y) {
                if (t.GetComponent<GamePiece>().myPosition.x != 9) {
                    Game.Instance.BoardGrid.GetComponent<Gride>().VisualGride[(int)t.GetComponent<GamePiece>().myPosition.x + 1, (int)t.GetComponent<GamePiece>().myPosition.y].GetComponent<Tile>().Active = true;
                    if (!Attackables.Contains(t))
                        Attackables.Add(t);
                }
                if (t.GetComponent<GamePiece>().myPosition.x != 0) {
                    Game.Instance.BoardGrid.GetComponent<Gride>().VisualGride[(int)t.GetComponent<GamePiece>().myPosition.x - 1, (int)t.GetComponent<GamePiece>().myPosition.y].GetComponent<Tile>().Active = true;
                    if (!Attackables.Contains(t))
                        Attackables.Add(t);
                }
                if (t.GetComponent<GamePiece>().myPosition.y != 6) {
                    Game.Instance.BoardGrid.GetComponent<Gride>().VisualGride[(int)t.GetComponent<GamePiece>().myPosition.x, (int)t.GetComponent<GamePiece>().myPosition.y + 1].GetComponent<Tile>().Active = true;
                    if (!Attackables.Contains(t))
                        Attackables.Add(t);
                }
                if (t.GetComponent<GamePiece>().myPosition.y != 0) {
                    Game.Instance.BoardGrid.GetComponent<Gride>().VisualGride[(int)t.GetComponent<GamePiece>().myPosition.x, (int)t.GetComponent<GamePiece>().myPosition.y - 1].GetComponent<Tile>().Active = true;
                    if (!Attackables.Contains(t))
                        Attackables.Add(t);
                }
            }
            if (p.GetComponent<GamePiece>().myPosition.y != 6 && p.GetComponent<GamePiece>().myPosition.x == t.GetComponent<GamePiece>().myPosition.x && p.GetComponent<GamePiece>().myPosition.y + 1 == t.GetComponent<GamePiece>().myPosition.y) {
                if (t.GetComponent<GamePiece>().myPosition.x != 9) {
                    Game.Instance.BoardGrid.GetComponent<Gride>().VisualGride[(int)t.GetComponent<GamePiece>().myPosition.x + 1, (int)t.GetComponent<GamePiece>().myPosition.y].GetComponent<Tile>().Active = true;
                    if (!Attackables.Contains(t))
                        Attackables.Add(t);
                }
                if (t.GetComponent<GamePiece>().myPosition.x != 0) {
                    Game.Instance.BoardGrid.GetComponent<Gride>().VisualGride[(int)t.GetComponent<GamePiece>().myPosition.x - 1, (int)t.GetComponent<GamePiece>().myPosition.y].GetComponent<Tile>().Active = true;
                    if (!Attackables.Contains(t))
                        Attackables.Add(t);
                }
                if (t.GetComponent<GamePiece>().myPosition.y != 6) {
                    Game.Instance.BoardGrid.GetComponent<Gride>().VisualGride[(int)t.GetComponent<GamePiece>().myPosition.x, (int)t.GetComponent<GamePiece>().myPosition.y + 1].GetComponent<Tile>().Active = true;
                    if (!Attackables.Contains(t))
                        Attackables.Add(t);
                }
                if (t.GetComponent<GamePiece>().myPosition.y != 0) {
                    Game.Instance.BoardGrid.GetComponent<Gride>().VisualGride[(int)t.GetComponent<GamePiece>().myPosition.x, (int)t.GetComponent<GamePiece>().myPosition.y - 1].GetComponent<Tile>().Active = true;
                    if (!Attackables.Contains(t))
                        Attackables.Add(t);
                }
            }
        }        
    }
    //Check for Heart-Withering
    void CheckForHeartWithering()
    {
        // An enemy left with a single Heart piece gets that piece retagged "Wither"; with no
        // "Heart" tag left, the following CheckForWin counts zero hearts and gives this player the
        // win.
        if (Game.Instance.GetEnemy(transform).GetComponent<Player>().Pieces.Count == 1 && Game.Instance.GetEnemy(transform).GetComponent<Player>().Pieces[0].tag == "Heart") {
            Game.Instance.GetEnemy(transform).GetComponent<Player>().Pieces[0].tag = "Wither";
        }
        CheckForWin();
    }
    //Check if you have won enemy heart otherwise switch turn
    void CheckForWin()
    {
        Debug.Log("CHECK FOR WIN");
        int hearts = 0;
        foreach (Transform t in Game.Instance.GetEnemy(transform).GetComponent<Player>().Pieces) {
            if (t.tag == "Heart")
                hearts++;
        }
        // Zero enemy hearts ends the game; otherwise the turn passes to the enemy. Every finished
        // move reaches one of these two branches, so this is the single place a turn ends.
        if (hearts == 0) {
            Game.Instance.WinGame(transform);
        } else {
            Game.Instance.SwitchPlayer(Game.Instance.GetEnemy(transform));
        }
    }
}
