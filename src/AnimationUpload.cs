using System.Linq;
using System.Collections.Generic;
using UnityEditor;
using UnityEngine;
/// <summary>
/// Opens a window which handles the build of custom animations and outputs them to the Assets/Output folder.
/// </summary>
public class AnimationUpload : EditorWindow
{
    /// <summary>
    /// One name per clip of the assigned controller, kept in clip order and written to the config
    /// in that order.
    /// </summary>
    private List<string> clipNames = new List<string>();
    private string assetName;
    private RuntimeAnimatorController myAnimator;

    public enum AnimType { Static, Dynamic }
    private AnimType myAT;

    [MenuItem("UDCE/Custom Animations")]
    public static void ShowWindow()
    {
        GetWindow(typeof(AnimationUpload));
    }
    /// <summary>
    /// draws the custom window as gui object
    /// </summary>
    private void OnGUI()
    {
        EditorGUILayout.BeginVertical();
        assetName = EditorGUILayout.TextField(assetName);
        myAT = (AnimType)EditorGUILayout.EnumPopup(myAT);
        myAnimator = (RuntimeAnimatorController)EditorGUILayout.ObjectField(myAnimator, typeof(RuntimeAnimatorController), true);
        if (myAnimator != null)
        {
            // The list is trimmed or padded to the clip count on every repaint, so names typed for
            // removed clips are lost and new slots start as "Rename me!".
            int max = myAnimator.animationClips.Length;
            while (max < clipNames.Count)
                clipNames.RemoveAt(clipNames.Count - 1);
            while (max > clipNames.Count)
                clipNames.Add("Rename me!");
            for (int i = 0; i < clipNames.Count; i++)
            {
                clipNames[i] = EditorGUILayout.TextField(clipNames[i]);
            }
        }
        if (GUILayout.Button("Build " + myAT.ToString() + " Animations"))
        {
            BuildObject();
        }
        EditorGUILayout.EndVertical();
    }
    /// <summary>
    /// builds the content by setting prefab, building asset bundles and placing them in the output folder
    /// </summary>
    private void BuildObject()
    {
        AssetDatabase.Refresh();

        AssetImporter myPrefabImporter;
        // The prefab path is fixed, so each build overwrites the previous source.prefab in
        // Assets/Output.
        Object myPrefab = PrefabUtility.CreateEmptyPrefab("Assets/Output/source.prefab");
        var go = new GameObject();
        go.AddComponent<Animator>().runtimeAnimatorController = myAnimator;
        PrefabUtility.ReplacePrefab(go, myPrefab, ReplacePrefabOptions.ConnectToPrefab);
        DestroyImmediate(go);
        // The refresh must come before GetAtPath, or the myPrefabImporter for a newly created file can be
        // null.
        AssetDatabase.Refresh();
        myPrefabImporter = AssetImporter.GetAtPath("Assets/Output/source.prefab");
        myPrefabImporter.assetBundleName = assetName + ".udceap";
        // The config is written straight to disk, so the AssetDatabase has to be refreshed before
        // its myPrefabImporter can be given a bundle name.
        System.IO.File.WriteAllBytes("Assets/Output/config.txt", Serialize());
        AssetDatabase.Refresh();
        myPrefabImporter = AssetImporter.GetAtPath("Assets/Output/config.txt");
        // Prefab and config share one bundle name, so both end up in the same bundle.
        myPrefabImporter.assetBundleName = assetName + ".udceap";

        BuildPipeline.BuildAssetBundles("Assets/Output/", BuildAssetBundleOptions.None, BuildTarget.StandaloneWindows64);
    }
    private static class StringConverter
    {
        /// <summary>
        /// Layout is a 4-byte length followed by 2 bytes per UTF-16 char in platform byte order;
        /// "ab" gives 4 + 2 + 2 = 8 bytes. A null text throws.
        /// </summary>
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
        /// Reads the layout written by GetBytes and advances startIndex past it, e.g. from 0 to 8
        /// for "ab".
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

    /// <summary>
    /// Layout: int 0, int AnimType, int name count, then each name as length-prefixed UTF-16. With
    /// two names "a" and "bc" this is 12 + 6 + 8 = 26 bytes.
    /// </summary>
    public byte[] Serialize()
    {
        byte[] data = new byte[0];
        data = data.Concat(System.BitConverter.GetBytes(0)).ToArray();
        data = data.Concat(System.BitConverter.GetBytes((int)myAT)).ToArray();
        data = data.Concat(System.BitConverter.GetBytes(clipNames.Count)).ToArray();
        foreach (var name in clipNames)
            data = data.Concat(StringConverter.GetBytes(name)).ToArray();
        return data;
    }
}
