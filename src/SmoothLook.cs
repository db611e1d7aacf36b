/*
 * Carries two public flags, isGrap and look, with no behaviour.
 */
using UnityEngine;

public class SmoothLook : MonoBehaviour
{
    public bool isGrap;
    public bool look;
}
