using UnityEngine;
/// <summary>
/// this script is used by both the StandaloneTutorial - AddOn as well as the UnityEditor - AddOn, in order to transfer data about rigging and types.
/// 
/// please check their seperate usage for additional information
/// </summary>
namespace UDCE
{
    /// <summary>
    /// Both required components are read at build time: the root keeps its CapsuleCollider, and the
    /// Animator's avatar is checked.
    /// </summary>
    [AddComponentMenu("_UDCE/General")]
    [RequireComponent(typeof(CapsuleCollider))]
    [RequireComponent(typeof(Animator))]
    public class UploadCharacter : MonoBehaviour
    {
        /// <summary>
        /// The numeric value is written to the config, so these numbers must stay fixed. Select is
        /// the unset default.
        /// </summary>
        public enum CharType { Select = 0, Humanoid = 1, Other = 2 };
        public CharType myType = CharType.Select;
        [Header("Character name")]
        [Tooltip("Character name")]
        public string charName;
        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }
        /// <summary>
        /// Legacy code.
        /// </summary>
        public void BuildObject()
        {

        }
    }
}
