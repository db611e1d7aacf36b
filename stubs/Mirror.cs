// Stand-in for the Mirror networking library, as a host (server and local client in one process).
// Without Mirror's code weaving, a [Command] or [ClientRpc] method runs in place, as it does on a host.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mirror
{
    public class CommandAttribute : Attribute { }
    public class ClientRpcAttribute : Attribute { }
    public class ServerAttribute : Attribute { }

    public class NetworkIdentity : MonoBehaviour
    {
        public uint netId { get; internal set; }
        public bool isServer { get; internal set; }
        public bool isLocalPlayer { get; internal set; }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool isServer => GetComponent<NetworkIdentity>().isServer;
        public bool isLocalPlayer => GetComponent<NetworkIdentity>().isLocalPlayer;

        public virtual void OnStartClient() { }
    }

    public class NetworkConnectionToClient
    {
        public readonly int connectionId;
        public NetworkConnectionToClient(int connectionId) => this.connectionId = connectionId;
    }

    public static class NetworkServer
    {
        public static readonly Dictionary<uint, NetworkIdentity> spawned = new();
        static uint lastNetId;

        public static void Spawn(GameObject obj)
        {
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            identity.netId = ++lastNetId;
            identity.isServer = true;
            spawned[identity.netId] = identity;
            // Only OnStartClient is called here; Mirror, on a host, also calls OnStartServer.
            foreach (NetworkBehaviour behaviour in obj.components.OfType<NetworkBehaviour>())
                behaviour.OnStartClient();
        }

        public static void AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player)
        {
            player.GetComponent<NetworkIdentity>().isLocalPlayer = conn.connectionId == 0;
            Spawn(player);
        }

        public static void Destroy(GameObject obj)
        {
            // This stub only removes the entry and deactivates the object; Mirror's
            // NetworkServer.Destroy destroys it.
            spawned.Remove(obj.GetComponent<NetworkIdentity>().netId);
            obj.SetActive(false);
        }
    }

    public static class NetworkClient
    {
        public static Dictionary<uint, NetworkIdentity> spawned => NetworkServer.spawned;
    }

    public class NetworkManager : MonoBehaviour
    {
        public GameObject playerPrefab;

        public virtual void OnServerAddPlayer(NetworkConnectionToClient conn) =>
            NetworkServer.AddPlayerForConnection(conn, Instantiate(playerPrefab));
    }
}
