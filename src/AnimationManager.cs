/*
 * Holds a reference to an Animator, assigned when the player prefab is built.
 */
using UnityEngine;

public class AnimationManager : MonoBehaviour
{
    public Animator anim;
}
