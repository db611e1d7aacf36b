/*
 * Runs xUnit scenarios on the scene from Program.Build: each test feeds lines through
 * Program.Frame and checks the first player's body, hook parts, animator bools and the spawn
 * count. The engine's objects, input and spawn table are static, so the tests rely on running one
 * at a time.
 */
using Mirror;
using UnityEngine;
using Xunit;

// One class: the tests share the engine's scene, so they run one at a time.
public class GameTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test starts from a freshly built scene.
    /// </summary>
    readonly Scene scene = Program.Build();

    Rigidbody Body => scene.Player1.GetComponent<Rigidbody>();
    GrapplingHook Hook => scene.Player1.GetComponent<GrapplingHook>();
    Animator Anim => scene.Player1.GetComponent<Animator>();

    void Play(params string[] lines)
    {
        foreach (string line in lines) Program.Frame(scene, line);
    }

    [Fact]
    public void SecondPlayerIsChainedBackToChainLengthWhenTheFirstIsPulledAway()
    {
        scene.Player1.transform.position = new Vector3(0, 0, 20);
        Play("");

        // With the default chainLength of 5, Player1 at z 20 leaves Player2 at z 15; the last
        // argument is the decimal precision.
        Assert.Equal(20 - scene.Player2.GetComponent<ChainedPlayer>().chainLength, scene.Player2.transform.position.z, 3);
    }

    [Fact]
    public void OnlyTheHostsFirstPlayerIsActivated()
    {
        Play("");

        Assert.True(Hook.enabled);
        Assert.True(scene.Player1.GetComponent<WallMarkerColor>().enabled);
        Assert.True(scene.Player1.transform.GetChild(0).gameObject.activeSelf);
        Assert.False(scene.Player2.GetComponent<GrapplingHook>().enabled);
        Assert.False(scene.Player2.GetComponent<WallMarkerColor>().enabled);
        Assert.False(scene.Player2.transform.GetChild(0).gameObject.activeSelf);
    }

    [Fact]
    public void GrabsTheWallAndLetsGo()
    {
        Play("F");
        Assert.True(Body.isKinematic);
        Assert.True(Anim.GetBool("isGrab"));
        // Three identities exist before a grab (the crate and two players, as the last grab test
        // asserts), so 4 means the grab spawned one more.
        Assert.Equal(4, NetworkServer.spawned.Count);
        Assert.Equal(1, Hook.leftHandRig.weight);
        // 1.4 is the wall's front face: centre z 1.5 minus half its 0.2 depth.
        Assert.Equal(1.4f, Hook.leftHandFPos.transform.position.z, 3);

        // The empty frame releases F, so the next F counts as a fresh key press.
        Play("", "F");
        Assert.False(Body.isKinematic);
        Assert.False(Anim.GetBool("isGrab"));
        Assert.Equal(0, Hook.leftHandRig.weight);
    }

    [Fact]
    public void JumpsOffTheWall()
    {
        Play("F", "Space");

        Assert.False(Body.isKinematic);
        Assert.Equal(Hook.jumpForce, Body.velocity.y);
    }

    [Fact]
    public void HintsShowWhatCanBeDone()
    {
        Play("");
        Assert.True(Hook.grapInfo.activeSelf);
        Assert.False(Hook.releaseInfo.activeSelf);

        Play("F");
        Assert.False(Hook.grapInfo.activeSelf);
        Assert.True(Hook.releaseInfo.activeSelf);
    }

    [Fact]
    public void FiresPullsAndReleasesTheHook()
    {
        // The first Mouse0 frame is a press, the second a held button.
        Play("Mouse0", "Mouse0");
        Assert.True(Hook.rope.localScale.z > 0);
        Assert.True(Hook.gunVfx.activeSelf);
        Assert.True(Anim.GetBool("isPull"));
        float speed = Body.velocity.magnitude;
        Assert.True(Body.velocity.z > 0);

        Play("Mouse0");
        Assert.True(Body.velocity.magnitude > speed);

        Play("", "");
        Assert.Equal(0, Hook.rope.localScale.z);
        Assert.False(Hook.gunVfx.activeSelf);
        Assert.False(Anim.GetBool("isPull"));
    }

    [Fact]
    public void PullsObjectsTowardThePlayer()
    {
        // The crate sits at x 8, so a negative x velocity means it is moving toward the player at
        // the origin.
        Play("look 8 0.5 0", "Mouse0", "Mouse0");
        Assert.True(scene.Crate.velocity.x < 0);

        Play("look -8 0.5 0", "Mouse0", "Mouse0");
        float before = Vector3.Distance(scene.Block.position, Hook.hookPoint.position);
        Play("Mouse0");
        float after = Vector3.Distance(scene.Block.position, Hook.hookPoint.position);
        // Each frame the kinematic block should close objectPullSpeed × 0.02 s on the hook point.
        Assert.Equal(Hook.objectPullSpeed * Time.deltaTime, before - after, 3);
    }

    [Fact]
    public void NeitherGrabNorGrappleWithoutATarget()
    {
        // Looking toward z -5 faces away from the wall, and nothing else lies along that line.
        Play("look 0 1.6 -5", "F", "Mouse0", "Mouse0");
        Assert.False(Body.isKinematic);
        Assert.False(Anim.GetBool("isPull"));
        Assert.False(Hook.gunVfx.activeSelf);
        Assert.Equal(0, Body.velocity.magnitude);

        Play("look 0 1.6 5");
        // At z -0.8 the camera is 2.2 from the wall's face, and the test expects no grab and no
        // extra spawn.
        scene.Player1.transform.position = new Vector3(0, 0, -0.8f);
        Play("F");
        Assert.False(Body.isKinematic);
        Assert.Equal(3, NetworkServer.spawned.Count);
    }

    [Fact]
    public void PullSpeedIsHeldAtMaxPullSpeed()
    {
        // A huge rate means the cap, not the rate, sets the speed after one pulled frame.
        Hook.pullIncreaseRate = 10000;
        Play("Mouse0", "Mouse0");

        Assert.Equal(Hook.maxPullSpeed, Body.velocity.magnitude, 3);
    }

    [Fact]
    public void ChainLeavesAFollowerWithinChainLengthInPlace()
    {
        scene.Player1.transform.position = new Vector3(0, 0, 3);
        Play("");

        // Player1 at z 3 is within the 5-unit chain from Player2 at the origin, so Player2 stays
        // put.
        Assert.Equal(0, scene.Player2.transform.position.z);
    }
}
