/*
 * Checks each part of the game through the scene that Example.BuildScene lays out. Each test
 * drives Engine.Frame at 60 frames per second with chosen keys, then asserts on positions, the
 * board text and object counts. Because every test builds into the same scene through Engine, the
 * assembly attribute makes the tests run one at a time. Run and Press convert seconds and key taps
 * into frames, and Tiles, Near and AssertEdgesStandAsLaid read back the state.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The stand-in's scene is static, as Unity's is.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One test a job of the game, through the scene that the start builds, then the rules they rest on.
/// </summary>
public class GameTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test starts from a freshly built scene.
    /// </summary>
    Blob blob = Example.BuildScene();

    void Run(float seconds, params string[] keys)
    {
        // The frame count is seconds × 60 + 0.5, truncated. For example, 1/60 gives 1 frame, 11.8
        // gives 708, and 0.45 gives 27.5, which truncates to 27.
        for (int i = 0; i < (int)(seconds * 60 + 0.5f); i++)
        {
            Engine.Frame(1 / 60f, keys);
        }
    }

    /// <summary>
    /// Each press is a frame with the key down and a frame with it up, space held throughout if
    /// stretching.
    /// </summary>
    void Press(string key, int times, bool stretching = false)
    {
        for (int i = 0; i < times; i++)
        {
            // Each press takes two frames, or 1/30 s.
            Run(1 / 60f, stretching ? new[] { "space", key } : new[] { key });
            Run(1 / 60f, stretching ? new[] { "space" } : new string[0]);
        }
    }

    string Tiles(float x, float y)
    {
        // First throws if there is no bit at the cell. The names are returned in child order.
        BlobPart bit = blob.bits.First(b => b.pos.x == x && b.pos.y == y);
        return string.Join(" ", bit.transform.Cast<Transform>().Select(t => t.gameObject.name));
    }

    /// <summary>
    /// Edge i standing at z -0.5 + i, so that edge 4 is under the blob.
    /// </summary>
    void AssertEdgesStandAsLaid()
    {
        for (int i = 0; i < 10; i++)
        {
            Assert.Equal(-0.5f + i, blob.edges[i].transform.position.z);
            Assert.False(blob.edges[i].dropped);
        }
    }

    static void Near(Vector3 expected, Vector3 actual)
    {
        // Vectors pass when they are within 0.01 of each other.
        Assert.True((expected - actual).magnitude < 0.01f, expected + " != " + actual);
    }

    [Fact]
    public void StartLaysTheSceneAndTheFirstWall()
    {
        // One frame with no keys.
        Run(1 / 60f);

        Assert.Equal(new Vector3(0, 0, 3.5f), blob.transform.position);
        AssertEdgesStandAsLaid();
        Assert.Equal("Score: 0\nRecord: 0", blob.displayBoard.text);
        // The first wall starts at z 27.
        Assert.Equal(27f, Object.FindObjectsOfType<Wall>().Single().transform.position.z);
    }

    [Fact]
    public void ArrowsMoveTheCellWhichTheBlobEasesTo()
    {
        Press("right", 1);
        // After one press the blob is only part of the way to x 1, so it eases rather than jumps.
        Assert.InRange(blob.transform.position.x, 0.1f, 0.9f);

        // Four presses of right reach the grid edge at x 3. The expected y stays 0 even after the
        // up press without space.
        Press("right", 3);
        Press("up", 1);
        Run(1);
        Near(new Vector3(3, 0, 3.5f), blob.transform.position);
    }

    [Fact]
    public void MoveStaysInsideTheGrid()
    {
        // Stretching down from row 0 leaves no bits.
        Press("down", 1, true);
        Assert.Empty(blob.bits);

        // Six ups and four lefts are more than the grid allows, so the blob is held at (-3,5).
        Press("up", 6, true);
        Press("left", 4, true);
        Run(1, "space");
        Near(new Vector3(-3, 5, 3.5f), blob.transform.position);
    }

    [Fact]
    public void StretchingLeavesBitsThatBurstOnRelease()
    {
        Press("up", 2, true);
        // Two stretched ups leave bits at the start cell and at each step: y 0, 1 and 2.
        Assert.Equal(new[] { 0f, 1f, 2f }, blob.bits.Select(b => b.pos.y));
        // Each bit has four child tiles.
        Assert.All(blob.bits, b => Assert.Equal(4, b.transform.Cast<Transform>().Count()));
        Run(1, "space");
        Near(new Vector3(0, 2, 3.5f), blob.transform.position);

        // A single frame without space releases the stretch. The three bits become nine
        // BlobParticles and no BlobPart is left.
        Run(1 / 60f);
        Assert.Empty(blob.bits);
        Assert.Equal(9, Object.FindObjectsOfType<BlobParticle>().Length);
        Assert.Empty(Object.FindObjectsOfType<BlobPart>());
        Run(1);
        Near(new Vector3(0, 0, 3.5f), blob.transform.position);
    }

    [Fact]
    public void EachBitCornerFollowsItsNeighbours()
    {
        Press("up", 1, true);
        Press("right", 1, true);
        // The tile names at each cell change as neighbouring bits are added.
        Assert.Equal("1 12 19 6", Tiles(0, 1));

        Press("down", 1, true);
        Assert.Equal("17 8 2 14", Tiles(0, 0));
        Assert.Equal("1 12 19 10", Tiles(0, 1));
        Assert.Equal("13 0 11 18", Tiles(1, 1));
        Assert.Equal("9 16 15 3", Tiles(1, 0));
    }

    [Fact]
    public void AWallPassedThroughItsHoleScoresTheCellsFilled()
    {
        blob.walls = new[] { blob.walls[1] };
        // Two lefts reach x -2, and two stretched ups fill rows 0 to 2. That fits the column hole
        // of wall template 1, giving a score of 3 cells.
        Press("left", 2);
        Press("up", 2, true);
        Run(12, "space");

        Assert.Equal("Score: 3\nRecord: 3", blob.displayBoard.text);
        Wall[] walls = Object.FindObjectsOfType<Wall>();
        // The second wall found comes faster, at 2.2, and is yellow. This relies on the order
        // FindObjectsOfType returns.
        Assert.Equal(2.2f, walls[1].speed, 3);
        Assert.Equal(new[] { false, true }, walls.Take(2).Select(w => w.yellow));
        Assert.Equal(Color.yellow, walls[1].transform.Cast<Transform>().First().GetComponent<Renderer>().material.color);
    }

    [Fact]
    public void AHitDropsTheBackEdgeHalfASecondLater()
    {
        blob.walls = new[] { blob.walls[0] };
        // At x 3 the blob sits on a block of wall template 0, whose hole is at (0,0). The hit
        // leaves the score at 0.
        Press("right", 3);
        Run(11.8f);
        Assert.Equal("Score: 0\nRecord: 0", blob.displayBoard.text);
        Assert.False(blob.edges[0].dropped);

        Run(0.5f);
        // Only the back edge, at z -0.5, drops, and its seven tiles become seven TileParticles.
        Assert.True(blob.edges[0].dropped);
        Assert.False(blob.edges[1].dropped);
        Assert.Equal(7, Object.FindObjectsOfType<TileParticle>().Length);

        // A tile starting at y -1 falls 2.5 t² under TileParticle's gain of 5 per second. It
        // passes y -1.7 after about 0.53 s, well inside 0.7 s.
        Run(0.7f);
        Assert.Empty(Object.FindObjectsOfType<TileParticle>());
        Assert.NotEmpty(Object.FindObjectsOfType<SplashParticle>());
        Assert.True(blob.edges[0].edgeBase.transform.position.y < -2);
    }

    [Fact]
    public void TheFifthPenaltyDropsTheFloorAndEndsTheGame()
    {
        blob.walls = new[] { blob.walls[0] };
        Press("right", 3);
        Run(26);

        Assert.EndsWith("\n\n ~GAME OVER ~\nPRESS 'R' TO RESTART", blob.displayBoard.text);
        // After the game ends, the blob has sunk below the surface.
        Assert.True(blob.transform.position.y < -1.7f);
        Assert.NotEmpty(Object.FindObjectsOfType<SplashParticle>());

        Wall[] walls = Object.FindObjectsOfType<Wall>();
        Press("left", 1);
        Run(5);
        // After game over no new walls appear, and a left press leaves the blob at x 3.
        Assert.Empty(Object.FindObjectsOfType<Wall>().Except(walls));
        Assert.Equal(3f, blob.transform.position.x, 3);
    }

    [Fact]
    public void OnlyTheEdgeUnderTheBlobHoldsIt()
    {
        // Dropping edge 4, which is under the blob, ends the game between 0.45 and 0.55 s later.
        blob.edges[4].Drop();
        Run(0.45f);
        Assert.DoesNotContain("GAME OVER", blob.displayBoard.text);

        Run(0.1f);
        Assert.Contains("GAME OVER", blob.displayBoard.text);
    }

    [Fact]
    public void RestartKeepsTheRecordAndLaysTheSceneAnew()
    {
        blob.walls = new[] { blob.walls[0] };
        Run(12);
        Press("right", 3);
        Run(3.5f);
        Assert.True(blob.edges[0].dropped);

        Press("up", 1, true);
        // r is pressed with space still held, then one frame passes with no keys.
        Run(1 / 60f, "space", "r");
        Run(1 / 60f);

        // The record of 1 survives the restart while the score goes back to 0.
        Assert.Equal("Score: 0\nRecord: 1", blob.displayBoard.text);
        Assert.Empty(Object.FindObjectsOfType<BlobPart>());
        Assert.Equal(27f, Object.FindObjectsOfType<Wall>().Single().transform.position.z, 1);
        Assert.Equal(10, Object.FindObjectsOfType<Edge>().Length);
        AssertEdgesStandAsLaid();
        Assert.Equal(new Vector3(0, 0, 3.5f), blob.transform.position);
    }

    [Fact]
    public void EscapeQuitsAndEndsTheStart()
    {
        StringReader input = new StringReader("right\nescape\nleft\n");
        // The loop stops after the escape line, so "left" is left unread.
        Example.Run(input, new StringWriter());

        Assert.True(Application.hasQuit);
        Assert.Equal("left", input.ReadLine());
    }

    [Fact]
    public void TheCameraTurnsSmoothlyTowardTheBlobAndNeverBelowTheWater()
    {
        Transform cam = Object.FindObjectsOfType<CamScript>()[0].transform;
        Press("right", 1);
        Vector3 ahead = new Vector3(0, 1, 8.5f);
        // The camera's position stays fixed, and only its facing changes.
        Assert.Equal(ahead, cam.position);
        // One press later the camera has barely turned toward the blob.
        Assert.True(cam.forward.x < 0.05f);

        Run(10);
        Vector3 toBlob = (blob.transform.position - ahead).normalized;
        Near(toBlob, cam.forward);

        // Once the blob falls, the camera keeps the facing it had toward the blob on the surface.
        blob.edges[4].Drop();
        Run(3);
        Assert.True(blob.transform.position.y < -1);
        Near(toBlob, cam.forward);
    }

    [Fact]
    public void ParticlesFlyUpShrinkAndAreGoneAfterFourTenths()
    {
        Press("up", 1, true);
        Run(1 / 60f);
        GameObject splash = Object.Instantiate(blob.splashPrefab);
        // The splash is placed at the water level, y -1.5.
        splash.transform.position = new Vector3(0, -1.5f, 0);
        Transform bit = Object.FindObjectsOfType<BlobParticle>()[0].transform;
        float y = bit.position.y;

        Run(0.1f);
        Assert.True(bit.position.y > y);
        Assert.True(splash.transform.position.y > -1.5f);
        Assert.InRange(bit.localScale.x, 0.2f, 0.35f);

        // By 0.45 s every particle has been destroyed.
        Run(0.35f);
        Assert.Empty(Object.FindObjectsOfType<BlobParticle>());
        Assert.Empty(Object.FindObjectsOfType<SplashParticle>());
    }
}
