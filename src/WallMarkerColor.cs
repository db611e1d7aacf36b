/*
 * Has no members; the tests only check whether it is enabled.
 */
using UnityEngine;

public class WallMarkerColor : MonoBehaviour
{
}
