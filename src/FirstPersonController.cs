/*
 * Carries one public flag, isGrapling, and no behaviour of its own.
 */
using UnityEngine;

public class FirstPersonController : MonoBehaviour
{
    public bool isGrapling;
}
