/*
 * Adds a Build Object button to the UploadCharacter inspector that prepares the character and
 * packs it into an asset bundle. It removes the components that are not allowed from the
 * character's hierarchy, saves the object as a prefab, and writes a binary config made by
 * Serialize. Both files are tagged with one bundle name, and bundles are built for 64-bit Windows.
 * The bundle is then reloaded so a dialog can report the avatar and readability checks. Each
 * AssetDatabase refresh has to come after a file is written and before its importer is fetched.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEditor;
using UnityEngine;
namespace UDCE
{

    /// <summary>
    /// Custom inspector which handles the build of a character and outputs it to the Assets/Output folder.
    /// </summary>
    [CustomEditor(typeof(UploadCharacter))]
    public class UploadCharacterEditor : Editor
    {
        /// <summary>
        /// Encodes a string as a 4-byte length followed by 2 bytes per UTF-16 char, using
        /// BitConverter's machine byte order, so "ab" becomes 4 + 2*2 = 8 bytes.
        /// </summary>
        private static class StringConverter
        {
            public static byte[] GetBytes(string text)
            {
                byte[] data = new byte[0];
                data = data.Concat(System.BitConverter.GetBytes(text.Length)).ToArray();
                for (int i = 0; i < text.Length; i++)
                {
                    data = data.Concat(System.BitConverter.GetBytes(text[i])).ToArray();
                }
                return data;
            }
            /// <summary>
            /// Reads the length prefix and then each char. startIndex moves past everything it
            /// reads, so the caller can keep reading the fields that follow.
            /// </summary>
            public static string ToString(byte[] data, ref int startIndex)
            {
                string text = "";
                startIndex += 4;
                int count = System.BitConverter.ToInt32(data, startIndex - 4);
                for (int i = 0; i < count; i++)
                {
                    text += System.BitConverter.ToChar(data, startIndex).ToString();
                    startIndex += 2;
                }
                return text;
            }
        }
        public override void OnInspectorGUI()
        {
            DrawDefaultInspector();

            if (GUILayout.Button("Build Object"))
            {
                BuildObject();
            }
        }
        /// <summary>
        /// builds the prefab object to be used ingame
        /// </summary>
        public void BuildObject()
        {
            // These avatar flags are taken before any component is stripped and are used only in
            // the final dialog.
            bool avatarHuman = ((UploadCharacter)target).GetComponent<Animator>().avatar.isHuman;
            bool animatorHuman = ((UploadCharacter)target).GetComponent<Animator>().isHuman;
            bool avatarValid = ((UploadCharacter)target).GetComponent<Animator>().avatar.isValid;
            bool configReadable = false;
            bool prefabReadable = false;

            // Removes every component that is not in the allowed set. Only the root may keep its
            // CapsuleCollider, UploadCharacter and Animator; PhysicsBone, renderers and mesh
            // filters stay anywhere. This edits the scene object itself, not a copy.
            foreach (var comp in ((UploadCharacter)target).transform.GetComponentsInChildren(typeof(Component)))
            {
                // A component is destroyed only if every clause holds. For example, a MeshRenderer
                // on a child stays, while a CapsuleCollider on a child, or a Rigidbody on the
                // root, is removed.
                if (comp.GetType() != typeof(Transform)
                && (comp.GetType() != typeof(CapsuleCollider) || comp.transform != ((UploadCharacter)target).transform)
                && (comp.GetType() != typeof(UploadCharacter) || comp.transform != ((UploadCharacter)target).transform)
                && (comp.GetType() != typeof(PhysicsBone) && comp.GetType() != typeof(MeshRenderer) && comp.GetType() != typeof(MeshFilter) && comp.GetType() != typeof(SkinnedMeshRenderer))
                && (comp.GetType() != typeof(Animator) || comp.transform != ((UploadCharacter)target).transform))
                    DestroyImmediate(comp);
            }

            AssetDatabase.Refresh();
            UploadCharacter myChar = (UploadCharacter)target;
            myChar.gameObject.name = myChar.charName;
            Object myPrefab = PrefabUtility.CreateEmptyPrefab("Assets/Output/" + myChar.gameObject.name + ".prefab");
            PrefabUtility.ReplacePrefab(myChar.gameObject, myPrefab, ReplacePrefabOptions.ConnectToPrefab);
            // The config is written to disk outside the AssetDatabase, so the refresh below is
            // needed before GetAtPath can return its importer.
            System.IO.File.WriteAllBytes("Assets/Output/config.txt", Serialize(myChar.transform, myChar));
            AssetDatabase.Refresh();

            string str = "Assets/Output/";
            AssetImporter myPrefabImporter = AssetImporter.GetAtPath("Assets/Output/" + myChar.gameObject.name + ".prefab");
            // Both assets get the same bundle name, so they end up in one bundle. Unity stores
            // bundle names in lowercase, which is why the load below uses ".udceab".
            myPrefabImporter.assetBundleName = myChar.charName + ".UDCEAB";
            myPrefabImporter = AssetImporter.GetAtPath("Assets/Output/config.txt");
            myPrefabImporter.assetBundleName = myChar.charName + ".UDCEAB";
            BuildPipeline.BuildAssetBundles(str, BuildAssetBundleOptions.None, BuildTarget.StandaloneWindows64);
            AssetDatabase.Refresh();

            var myLoadedAssetBundle = AssetBundle.LoadFromFile(str + "/" + myChar.charName + ".udceab");
            if (myLoadedAssetBundle == null)
            {
                Debug.Log("Failed to load AssetBundle!");
            }
            else
            {
                string[] names = myLoadedAssetBundle.GetAllAssetNames();
                foreach (var name in names)
                {
                    // Bundle asset names are full lowercase paths, so a match on ".prefab" shows
                    // that the prefab made it into the bundle.
                    if (name.Contains(".prefab")) prefabReadable = true;
                    Debug.LogError(name);
                }

                var myLoadedConfig = myLoadedAssetBundle.LoadAsset<TextAsset>("config.txt");
                if (myLoadedConfig != null) configReadable = true;

                // Unloading with false frees the bundle but keeps the loaded config, so a later
                // build can load the same bundle again.
                myLoadedAssetBundle.Unload(false);
                // All five flags must be true for "Success!". Otherwise each flag is listed.
                EditorUtility.DisplayDialog("Result:", (avatarHuman & animatorHuman & avatarValid & configReadable & prefabReadable) ? "Success!" : "Problems (false = error):\r\n"
                    + "Avatar human:" + avatarHuman.ToString() + "\r\n"
                    + "Avatar valid:" + avatarValid.ToString() + "\r\n"
                    + "Animator human:" + animatorHuman.ToString() + "\r\n"
                    + "config file readable:" + configReadable.ToString() + "\r\n"
                    + "prefab readable:" + prefabReadable.ToString(), "Ok");
            }
        }
        /// <summary>
        /// gathers the config file
        /// </summary>
        /// <param name="_parent">the parent of physical bones to search for</param>
        /// <param name="_senderUC">the selected character</param>
        public byte[] Serialize(Transform _parent, UploadCharacter _senderUC)
        {
            // Layout: int 0, int character type, the name as StringConverter bytes, the bone
            // count, then an (index, bone type) int pair for each bone.
            byte[] data = new byte[0];
            data = data.Concat(System.BitConverter.GetBytes(0)).ToArray();
            data = data.Concat(System.BitConverter.GetBytes((int)_senderUC.myType)).ToArray();
            data = data.Concat(StringConverter.GetBytes(_senderUC.charName)).ToArray();

            Dictionary<int, PhysicsBone> bones = new Dictionary<int, PhysicsBone>();
            // The array starts with _parent itself and continues in depth-first order. A bone's
            // key is its position in that array, so a reader must walk the hierarchy in the same
            // order. For example, the root is 0 and its first child is 1.
            Transform[] trans = _parent.GetComponentsInChildren<Transform>();
            for (int i = 0; i < trans.Length; i++)
            {
                PhysicsBone mybone = trans[i].GetComponent<PhysicsBone>();
                if (mybone)
                {
                    // Each i is distinct, so Add never meets a duplicate key.
                    bones.Add(i, mybone);
                }
            }
            data = data.Concat(System.BitConverter.GetBytes(bones.Count)).ToArray();
            foreach (var physicsBone in bones)
            {
                data = data.Concat(System.BitConverter.GetBytes(physicsBone.Key)).ToArray();
                data = data.Concat(System.BitConverter.GetBytes((int)physicsBone.Value.myType)).ToArray();
            }
            return data;
        }
    }
}
