using Mirror;
using UnityEngine;

public class CustomNetworkManager : NetworkManager
{
    public override void OnServerAddPlayer(NetworkConnectionToClient conn)
    {
        base.OnServerAddPlayer(conn);

        // Get all player objects
        GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
       
        // The last two objects tagged Player are treated as the newest and previous players. With
        // a single player, nobody is chained.
        if (players.Length > 1)
        {
            // Get the ChainedPlayer component of the newly added player
            ChainedPlayer newPlayerChained = players[players.Length - 1].GetComponent<ChainedPlayer>();
       
            // Get the ChainedPlayer component of the existing player
            ChainedPlayer existingPlayerChained = players[players.Length - 2].GetComponent<ChainedPlayer>();

            newPlayerChained.SetLeader(existingPlayerChained.GetComponent<NetworkIdentity>());
        }
        
    }
}
