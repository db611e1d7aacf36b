/*
 * Each physics step, a player farther than chainLength from its leader is pulled back to exactly
 * that distance along the same direction; with no leader nothing happens.
 */
using Mirror;
using UnityEngine;

public class ChainedPlayer : NetworkBehaviour
{
    public float chainLength = 5f;
    private NetworkIdentity leader;

    public void SetLeader(NetworkIdentity newLeader)
    {
        leader = newLeader;
    }

    void FixedUpdate()
    {
        if (leader == null) return;

        Vector3 offset = transform.position - leader.transform.position;
        if (offset.magnitude > chainLength)
        {
            transform.position = leader.transform.position + offset.normalized * chainLength;
        }
    }
}
