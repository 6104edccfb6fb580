using UnityEngine;
namespace UDCE
{
    /// <summary>
    /// attach this to a transform, in order to mark it as a physical bone
    /// </summary>
    [AddComponentMenu("_UDCE/Physics bone")]
    public class PhysicsBone : MonoBehaviour
    {
        /// <summary>
        /// The numeric values are written to the character config, so reordering these entries
        /// changes what existing files mean.
        /// </summary>
        public enum BoneType { Center, Left, Right }
        public BoneType myType;
        /// <summary>
        /// this simply marks the relative position in the editor.
        /// </summary>
        private void OnDrawGizmos()
        {
            // Colour marks the side: white for Center, yellow for Left, magenta for Right.
            switch (myType)
            {
                case BoneType.Center:
                    Gizmos.color = Color.white;
                    break;
                case BoneType.Left:
                    Gizmos.color = Color.yellow;
                    break;
                case BoneType.Right:
                    Gizmos.color = Color.magenta;
                    break;
            }
            Gizmos.DrawWireSphere(transform.position, 0.12f);
            // The result includes this transform, which is skipped so that only descendants get
            // the smaller 0.1 sphere.
            Transform[] transforms = this.GetComponentsInChildren<Transform>();
            foreach (var item in transforms)
            {
                if (item != transform)
                {
                    Gizmos.DrawWireSphere(item.position, 0.1f);
                }
            }
        }
    }
}
