/*
 * Builds a two-player host scene in code, then drives it one frame per input line until standard
 * input ends. Build assembles an inactive player prefab with its hook parts, places a wall, a
 * crate and a kinematic block, and has the network manager add two players. Frame applies an
 * optional look command, runs Engine.Frame with the held inputs, and returns one status line.
 * Build resets the static object list, input and spawn table, so it must run before any Frame, and
 * each call discards the scene built before.
 */
using System;
using System.Globalization;
using Mirror;
using UnityEngine;
using UnityEngine.Animations.Rigging;

/// <summary>
/// Handles to the two added players and to the two pullable bodies that Frame reports on.
/// </summary>
public record Scene(GameObject Player1, GameObject Player2, Rigidbody Crate, Rigidbody Block);

// Plays the host's part: builds what the scene and prefabs would hold, then plays one frame per line of input.
public static class Program
{
    /// <summary>
    /// Layer indices used as bit positions: the grapple mask is (1&lt;&lt;6)|(1&lt;&lt;7) = 64+128
    /// = 192 and the surface mask is 128, so the wall on layer 7 matches both masks and the crate
    /// and block match only the first.
    /// </summary>
    const int GrappleLayer = 6, SurfaceLayer = 7;

    public static void Main()
    {
        Scene scene = Build();
        for (string line; (line = Console.ReadLine()) != null;)
        {
            Console.WriteLine(Frame(scene, line));
        }
    }

    public static Scene Build()
    {
        Engine.NewScene();
        // The spawn table is static and survives Engine.NewScene, so it is emptied here; the tests
        // count spawned identities and expect only what this Build spawns.
        NetworkServer.spawned.Clear();

        var player = new GameObject("Player") { tag = "Player" };
        // The prefab stays inactive, so the engine never runs its components and the tag search
        // below skips it; only the active copies count.
        player.SetActive(false);
        player.AddComponent<Rigidbody>();
        player.AddComponent<NetworkIdentity>();
        player.AddComponent<Activator>().player1 = true;
        var hook = player.AddComponent<GrapplingHook>();
        hook.enabled = false;
        player.AddComponent<WallMarkerColor>().enabled = false;
        var manager = player.AddComponent<GameManager>();
        manager.animationManager = player.AddComponent<AnimationManager>();
        manager.animationManager.anim = player.AddComponent<Animator>();
        manager.smoothLook = player.AddComponent<SmoothLook>();
        manager.fpc = player.AddComponent<FirstPersonController>();
        player.AddComponent<ChainedPlayer>();

        // Added first, so it is child 0, which Frame's look command and the tests rely on.
        GameObject camera = Child(player, "Camera", new Vector3(0, 1.6f, 0));
        camera.SetActive(false);
        hook.playerCamera = camera.AddComponent<Camera>();
        hook.hookPoint = Child(player, "HookPoint", new Vector3(0.3f, 1.4f, 0.4f)).transform;
        hook.clientPoint = Child(player, "ClientPoint", new Vector3(0.3f, 1.2f, 0.3f)).transform;
        hook.rope = Child(player, "Rope").transform;
        hook.clientRope = Child(player, "ClientRope").transform;
        // Ropes start at zero length; Frame reports the rope's z scale.
        hook.rope.localScale = hook.clientRope.localScale = Vector3.zero;
        hook.normalRopeScale = new Vector3(0.05f, 0.05f, 1);
        hook.grapInfo = Child(player, "GrabHint");
        hook.releaseInfo = Child(player, "ReleaseHint");
        hook.gunVfx = Child(player, "GunVfx");
        hook.gunVfx.SetActive(false);
        hook.leftHandRig = Child(player, "LeftHand", new Vector3(-0.3f, 1.3f, 0.2f)).AddComponent<TwoBoneIKConstraint>();
        hook.leftHandFPos = Child(player, "LeftHandTarget", new Vector3(-0.3f, 1.3f, 0.3f)).AddComponent<FollowPos>();
        hook.grappleLayer = (1 << GrappleLayer) | (1 << SurfaceLayer);
        hook.grappleSurfaceLayer = 1 << SurfaceLayer;

        // Template for the hand anchor: inactive, with a NetworkIdentity and a HandPoint child.
        hook.spawnPrefab = new GameObject("HandAnchor");
        hook.spawnPrefab.AddComponent<NetworkIdentity>();
        Child(hook.spawnPrefab, "HandPoint");
        hook.spawnPrefab.SetActive(false);

        // The wall spans z 1.4 to 1.6, so its front face is 1.4 ahead of the origin.
        Solid("Wall", SurfaceLayer, new Vector3(0, 1.5f, 1.5f), new Vector3(4, 4, 0.2f));
        Rigidbody crate = Solid("Crate", GrappleLayer, new Vector3(8, 0.5f, 0), new Vector3(1, 1, 1)).AddComponent<Rigidbody>();
        crate.gameObject.AddComponent<NetworkIdentity>();
        NetworkServer.Spawn(crate.gameObject);
        Rigidbody block = Solid("Block", GrappleLayer, new Vector3(-8, 0.5f, 0), new Vector3(1, 1, 1)).AddComponent<Rigidbody>();
        // Kinematic, so the engine's step never moves it by velocity; only direct position changes
        // do.
        block.isKinematic = true;

        var network = new GameObject("NetworkManager").AddComponent<CustomNetworkManager>();
        network.playerPrefab = player;
        network.OnServerAddPlayer(new NetworkConnectionToClient(0));
        network.OnServerAddPlayer(new NetworkConnectionToClient(1));
        // The inactive prefab is skipped, and players[0] is taken as the host's first player.
        GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
        return new Scene(players[0], players[1], crate, block);
    }

    // One frame: the keys and buttons held in it, or "look X Y Z" to turn the local player's camera to a point.
    public static string Frame(Scene scene, string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // A look line replaces the frame's input with nothing held, so it also releases any key
        // held on the line before.
        if (words.Length == 4 && words[0] == "look")
        {
            // The invariant culture makes "0.5" parse the same in every locale.
            float At(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
            scene.Player1.transform.GetChild(0).LookAt(new Vector3(At(1), At(2), At(3)));
            words = new string[0];
        }
        Engine.Frame(words);

        var hook = scene.Player1.GetComponent<GrapplingHook>();
        var body = scene.Player1.GetComponent<Rigidbody>();
        var anim = scene.Player1.GetComponent<Animator>();
        return $"p1 {scene.Player1.transform.position} p2 {scene.Player2.transform.position} " +
            $"v {body.velocity} kinematic {body.isKinematic} grabHint {hook.grapInfo.activeSelf} releaseHint {hook.releaseInfo.activeSelf} " +
            $"rope {hook.rope.localScale.z:F2} vfx {hook.gunVfx.activeSelf} isGrab {anim.GetBool("isGrab")} isPull {anim.GetBool("isPull")} " +
            $"hand {hook.leftHandRig.weight} target {hook.leftHandFPos.transform.position} spawned {NetworkServer.spawned.Count} " +
            $"crate {scene.Crate.velocity} block {scene.Block.position}";
    }

    static GameObject Child(GameObject parent, string name, Vector3 position = default)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        child.transform.position = position;
        return child;
    }

    static GameObject Solid(string name, int layer, Vector3 position, Vector3 scale)
    {
        var solid = new GameObject(name) { layer = layer };
        solid.transform.position = position;
        solid.transform.localScale = scale;
        solid.AddComponent<Collider>();
        return solid;
    }
}
