// Stand-in for Unity's Animation Rigging package: only the constraint weight that the scripts set.
namespace UnityEngine.Animations.Rigging
{
    public class TwoBoneIKConstraint : MonoBehaviour
    {
        public float weight;
    }
}
