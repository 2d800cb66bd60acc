/*
 * Drives the local two-player game through the Scene helper. Each test opens a fresh "LocalGame"
 * scene in a using block and may lay out pieces with Arrange. It then calls SwitchPlayer(Player1)
 * so that player moves next, clicks objects by hierarchy path (as "Player1/Piece0" or "Grid/3x5")
 * with Do, and checks the game phase, piece squares, open tiles, parents and the log. Arrange
 * writes each square both to GamePiece.myPosition and to the transform, and OpenTiles reads the
 * board back as a line of tile names, so expectations are compared as text.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class LocalGameTests
{
    /// <summary>Places a player's pieces (Piece3 is its heart); pieces left without a square are
    /// taken off the board.</summary>
    static void Arrange(Scene s, string player, int[] heart, params int[][] pieces)
    {
        var owner = s.Get<Player>(player);
        for (int i = 0; i < 4; i++)
        {
            var piece = s.Find(player + "/Piece" + i).transform;
            // Index 3 takes the heart and indexes 0 to 2 take the pieces in order: Arrange(s,
            // "Player2", At(9, 0), At(5, 4)) puts Piece3 on (9,0) and Piece0 on (5,4), and removes
            // Piece1 and Piece2.
            int[] cell = i == 3 ? heart : i < pieces.Length ? pieces[i] : null;
            if (cell == null)
            {
                // Taken out of the owner's Pieces before destroying, so the list no longer holds
                // it; the destroyed object then reads as null through the stub's ==.
                owner.Pieces.Remove(piece);
                Object.Destroy(piece.gameObject);
                continue;
            }
            piece.GetComponent<GamePiece>().myPosition = new Vector2(cell[0], cell[1]);
            // Board square (x,y) maps to world (x, 0.5, y), the same world position the move test
            // expects after a move.
            piece.position = new Vector3(cell[0], 0.5f, cell[1]);
        }
    }

    static int[] At(int x, int y) { return new[] { x, y }; }

    static Scene Start()
    {
        var s = new Scene("LocalGame", "Alice");
        // Hands the turn to Player1, since the first test shows only that one of the two starts.
        Game.Instance.SwitchPlayer(Game.Instance.Player1);
        return s;
    }

    static string OpenTiles(Scene s)
    {
        return string.Join(" ", s.Get<Gride>("Grid").VisualGride.Cast<Transform>()
            .Where(t => t.GetComponent<Tile>().Active).Select(t => t.name));
    }

    static GamePiece Piece(Scene s, string path) { return s.Get<GamePiece>(path); }

    [Fact]
    public void StartActivatesOnePlayerAndItsMovablePieces()
    {
        using (var s = new Scene("LocalGame", "Alice"))
        {
            var p1 = s.Get<Player>("Player1");
            var p2 = s.Get<Player>("Player2");
            Assert.True(p1.Active ^ p2.Active);
            var active = p1.Active ? p1 : p2;
            Assert.All(active.Pieces, p => Assert.True(p.GetComponent<GamePiece>().Active));
            Assert.All((p1.Active ? p2 : p1).Pieces, p => Assert.False(p.GetComponent<GamePiece>().Active));
            Assert.Equal(Game.GamePhases.ChoosePiece, Game.Instance.currentGamePhase);
        }
    }

    [Fact]
    public void ChoosingOpensTilesAroundTheEndPieceAndASecondClickCancels()
    {
        using (var s = Start())
        {
            s.Do("click Player1/Piece0");
            Assert.Equal(Game.GamePhases.Move, Game.Instance.currentGamePhase);
            Assert.True(Piece(s, "Player1/Piece0").Selected);
            // Walks from Piece0 (3,2) over the whole dragon end on (3,4), (2,3) or (3,3): the
            // squares around those open, the ones with pieces on them stay closed.
            Assert.Equal("1x2 1x3 1x4 2x2 2x4 2x5 3x5 4x2 4x3 4x4 4x5", OpenTiles(s));

            // A second click on the chosen piece goes back to choosing, closes every tile and
            // clears the target.
            s.Do("click Player1/Piece0");
            Assert.Equal(Game.GamePhases.ChoosePiece, Game.Instance.currentGamePhase);
            Assert.Equal("", OpenTiles(s));
            Assert.Null(s.Get<Player>("Player1").target);
        }
    }

    [Fact]
    public void MovingPutsThePieceOnTheTileAndPassesTheTurn()
    {
        using (var s = Start())
        {
            s.Do("click Player1/Piece0");
            s.Do("click Grid/3x5");
            Assert.Equal(new Vector2(3, 5), Piece(s, "Player1/Piece0").myPosition);
            Assert.Equal(new Vector3(3, 0.5f, 5).ToString(), s.Find("Player1/Piece0").transform.position.ToString());
            Assert.False(s.Get<Player>("Player1").Active);
            Assert.True(s.Get<Player>("Player2").Active);
            // The stub's PlayOneShot logs "Sound: ", the clip name and the volume formatted with
            // "0.##", so a volume of 1 prints as "1".
            Assert.Contains("Sound: move volume 1", s.Log);
        }
    }

    [Fact]
    public void ATakeOverWithOneOptionHappensAtOnceAndWithTwoWaitsForAClick()
    {
        // One option: the enemy at (5,4) touches the end piece (4,4) and the piece moved to (5,5).
        using (var s = Start())
        {
            // Player1 holds a line (4,2)-(4,3)-(4,4) with its heart far off at (0,6); Player2 has
            // its heart at (9,0), Piece0 at (5,4) and Piece1 at (8,6).
            Arrange(s, "Player1", At(0, 6), At(4, 2), At(4, 3), At(4, 4));
            Arrange(s, "Player2", At(9, 0), At(5, 4), At(8, 6));
            var enemy = s.Find("Player2/Piece0").transform;
            Game.Instance.SwitchPlayer(Game.Instance.Player1);
            s.Do("click Player1/Piece0");
            s.Do("click Grid/5x5");
            Assert.Equal(s.Find("Player1").transform, enemy.parent);
            // Five: the heart, the three line pieces and the enemy just taken.
            Assert.Equal(5, s.Get<Player>("Player1").Pieces.Count);
            Assert.True(s.Get<Player>("Player2").Active);
        }
        // Two options: enemies at (5,4) and (4,5) both touch (4,4) and (5,5).
        using (var s = Start())
        {
            Arrange(s, "Player1", At(0, 6), At(4, 2), At(4, 3), At(4, 4));
            Arrange(s, "Player2", At(9, 0), At(5, 4), At(4, 5));
            var first = s.Find("Player2/Piece0").transform;
            var second = s.Find("Player2/Piece1").transform;
            Game.Instance.SwitchPlayer(Game.Instance.Player1);
            s.Do("click Player1/Piece0");
            s.Do("click Grid/5x5");
            // Both enemies touch, so the game waits in the Attack phase and nothing has changed
            // hands yet: Player2 still has its heart and two pieces.
            Assert.Equal(Game.GamePhases.Attack, Game.Instance.currentGamePhase);
            Assert.Equal(3, s.Get<Player>("Player2").Pieces.Count);

            s.Do("click Player2/Piece1");
            Assert.Equal(s.Find("Player1").transform, second.parent);
            Assert.Equal(s.Find("Player2").transform, first.parent);
            Assert.True(s.Get<Player>("Player2").Active);
        }
    }

    [Fact]
    public void TheGameIsWonWhenTheLastHeartWithersOrIsTaken()
    {
        // Withers: the enemy is left with its heart alone.
        using (var s = Start())
        {
            Arrange(s, "Player1", At(0, 6), At(4, 2), At(4, 3), At(4, 4));
            // Player2 keeps only its heart at (9,0) and Piece0 at (5,4), which the move takes.
            Arrange(s, "Player2", At(9, 0), At(5, 4));
            Game.Instance.SwitchPlayer(Game.Instance.Player1);
            s.Do("click Player1/Piece0");
            s.Do("click Grid/5x5");
            Assert.Equal("Wither", s.Find("Player2/Piece3").tag);
            Assert.False(s.Get<Player>("Player1").Active || s.Get<Player>("Player2").Active);
            Assert.Contains("Winner : Player1", s.Log);
            // The withered heart fades out and is removed; the winner keeps every piece.
            Assert.True(s.Until(() => s.Find("Player2/Piece3") == null, 10));
            // p != null goes through the stub's ==, so a destroyed piece would read as null and
            // fail.
            Assert.All(s.Get<Player>("Player1").Pieces, p => Assert.True(p != null));
        }
        // Taken: the heart itself is the piece taken over.
        using (var s = Start())
        {
            Arrange(s, "Player1", At(0, 6), At(4, 2), At(4, 3), At(4, 4));
            // With one square given, the heart goes to (5,4) and Piece0 to Piece2 are removed.
            Arrange(s, "Player2", At(5, 4));
            Game.Instance.SwitchPlayer(Game.Instance.Player1);
            s.Do("click Player1/Piece0");
            s.Do("click Grid/5x5");
            Assert.Empty(s.Get<Player>("Player2").Pieces);
            Assert.Contains("Winner : Player1", s.Log);
        }
    }

    [Fact]
    public void ADragonIsEveryPieceLinkedThroughTheEightNeighboursOfItsOwnPlayer()
    {
        using (var s = Start())
        {
            // (4,2)-(5,3) touch diagonally, (7,3) stands apart; the enemy at (6,3) does not link.
            Arrange(s, "Player1", At(7, 3), At(4, 2), At(5, 3));
            Arrange(s, "Player2", At(9, 6), At(6, 3));
            var piece = Piece(s, "Player1/Piece0");
            piece.DecideDragon();
            // Names are sorted, so the order of Dragon does not matter; Piece2 was removed and the
            // heart at (7,3) is two squares from (5,3).
            Assert.Equal(new[] { "Piece0", "Piece1" }, piece.Dragon.Select(t => t.name).OrderBy(n => n));
            Piece(s, "Player1/Piece3").DecideDragon();
            // The heart touches only the enemy at (6,3), so its dragon has one member.
            Assert.Single(Piece(s, "Player1/Piece3").Dragon);
        }
    }

    [Fact]
    public void OnlyPiecesThatCanWalkTheWholeDragonMoveAndCheckAgainLoosensItWhenNoneCan()
    {
        using (var s = Start())
        {
            // A line: its ends can walk it whole, the middle cannot.
            Arrange(s, "Player1", At(0, 6), At(4, 2), At(4, 3), At(4, 4));
            Game.Instance.SwitchPlayer(Game.Instance.Player1);
            // Piece0 (4,2) and Piece2 (4,4) are the ends of the line and Piece1 (4,3) its middle;
            // the heart at (0,6) is not checked.
            Assert.True(Piece(s, "Player1/Piece0").Active);
            Assert.False(Piece(s, "Player1/Piece1").Active);
            Assert.True(Piece(s, "Player1/Piece2").Active);
            Assert.False(s.Get<Player>("Player1").NoMove);
        }
        using (var s = Start())
        {
            // A star: no walk covers all four, so the leaves get the looser pass.
            Arrange(s, "Player1", At(4, 3), At(3, 2), At(5, 2), At(4, 4));
            // The heart (4,3) is the centre, and Piece0 (3,2), Piece1 (5,2) and Piece2 (4,4) are
            // leaves, each touching only the centre.
            Game.Instance.SwitchPlayer(Game.Instance.Player1);
            Assert.True(s.Get<Player>("Player1").NoMove);
            Assert.True(Piece(s, "Player1/Piece0").Active);
            Assert.True(Piece(s, "Player1/Piece1").Active);
            Assert.True(Piece(s, "Player1/Piece2").Active);
        }
        using (var s = Start())
        {
            // A star with one longer leg, (4,5) taken from the enemy: from the leaf (3,2) only
            // (4,5) ends a walk of four, so only the squares around it open.
            Arrange(s, "Player1", At(5, 2), At(3, 2), At(4, 3), At(4, 4));
            Arrange(s, "Player2", At(9, 6), At(4, 5), At(8, 0));
            // The enemy at (4,5) is moved to Player1 by hand, with both lists updated; the stub
            // keeps its world position when the parent changes.
            var taken = s.Find("Player2/Piece0").transform;
            s.Get<Player>("Player2").Pieces.Remove(taken);
            taken.parent = s.Find("Player1").transform;
            s.Get<Player>("Player1").Pieces.Add(taken);
            Game.Instance.SwitchPlayer(Game.Instance.Player1);
            Assert.True(s.Get<Player>("Player1").NoMove);
            s.Do("click Player1/Piece0");
            Assert.Equal(new[] { taken }, Piece(s, "Player1/Piece0").EndPiece);
            // The eight squares around (4,5), less (4,4), which Piece2 holds.
            Assert.Equal("3x4 3x5 3x6 4x6 5x4 5x5 5x6", OpenTiles(s));
        }
    }

    [Fact]
    public void ALonePieceTakesTheSquareOneStepTowardTheClickedTile()
    {
        using (var s = Start())
        {
            Arrange(s, "Player1", At(0, 6), At(4, 2));
            Arrange(s, "Player2", At(9, 6), At(5, 2), At(8, 0));
            var enemy = s.Find("Player2/Piece0").transform;
            Game.Instance.SwitchPlayer(Game.Instance.Player1);
            var player = s.Get<Player>("Player1");
            // Sets the target and calls MovePiece directly instead of clicking, so no tile is
            // opened first.
            player.target = s.Find("Player1/Piece0").transform;
            player.MovePiece(s.Find("Grid/6x2").transform);
            Assert.Equal(new Vector2(6, 2), Piece(s, "Player1/Piece0").myPosition);
            // The enemy at (5,2), between (4,2) and the reached square (6,2), changes sides.
            Assert.Equal(s.Find("Player1").transform, enemy.parent);
        }
    }

    [Fact]
    public void OpenedTilesStayOnTheBoardAtItsEdges()
    {
        using (var s = Start())
        {
            // A lone corner piece opens the three squares beside it.
            Arrange(s, "Player1", At(9, 0), At(0, 0));
            Arrange(s, "Player2", At(5, 3));
            Game.Instance.SwitchPlayer(Game.Instance.Player1);
            s.Do("click Player1/Piece0");
            // Of the eight squares around (0,0), five have a negative coordinate; the other three
            // are the ones listed.
            Assert.Equal("0x1 1x0 1x1", OpenTiles(s));
        }
        using (var s = Start())
        {
            // An end piece in the corner beside an enemy on the edge.
            Arrange(s, "Player1", At(0, 0), At(7, 6), At(8, 6), At(9, 6));
            Arrange(s, "Player2", At(5, 0), At(9, 5));
            Game.Instance.SwitchPlayer(Game.Instance.Player1);
            s.Do("click Player1/Piece0");
            Assert.Equal("8x5 9x4", OpenTiles(s));
        }
    }
}
