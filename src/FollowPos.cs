/*
 * Each LateUpdate, snaps this object's world position to pos, when assigned.
 */
using UnityEngine;

public class FollowPos : MonoBehaviour
{
    public Transform pos;

    void LateUpdate()
    {
        if (pos != null)
        {
            transform.position = pos.position;
        }
    }
}
