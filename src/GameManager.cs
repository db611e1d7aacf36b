/*
 * Gathers references to a player's AnimationManager, SmoothLook and FirstPersonController
 * components.
 */
using UnityEngine;

public class GameManager : MonoBehaviour
{
    public AnimationManager animationManager;
    public SmoothLook smoothLook;
    public FirstPersonController fpc;
}
