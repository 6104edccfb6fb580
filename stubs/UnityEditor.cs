// Stand-in for the Unity editor (UnityEditor): not Unity, only the members that the UDCE editor
// scripts and the start call. Menus and inspectors are found by their attributes, prefabs are
// written as text, asset bundles as zip archives, and dialogs are printed.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    [AttributeUsage(AttributeTargets.Method)]
    public class MenuItem : Attribute
    {
        public readonly string menuItem;

        public MenuItem(string itemName) => menuItem = itemName;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CustomEditor : Attribute
    {
        public readonly Type inspectedType;

        public CustomEditor(Type inspectedType) => this.inspectedType = inspectedType;
    }

    public class EditorWindow : ScriptableObject
    {
        private static readonly Dictionary<Type, EditorWindow> windows = new Dictionary<Type, EditorWindow>();

        public static EditorWindow GetWindow(Type windowType)
        {
            if (!windows.TryGetValue(windowType, out var window))
                windows[windowType] = window = (EditorWindow)Activator.CreateInstance(windowType);
            return window;
        }

        /// <summary>Draws the window at once, as the editor does on its next repaint.</summary>
        public void Repaint() => CallMethod(this, "OnGUI");
    }

    public class Editor : ScriptableObject
    {
        public Object target;

        public static Editor CreateEditor(Object targetObject)
        {
            var editorType = EditorApplication.ScriptTypes().First(type =>
                type.GetCustomAttribute<CustomEditor>()?.inspectedType == targetObject.GetType());
            var editor = (Editor)Activator.CreateInstance(editorType);
            editor.target = targetObject;
            return editor;
        }

        public bool DrawDefaultInspector() => false;

        public virtual void OnInspectorGUI() { }
    }

    /// <summary>The controls draw nothing; each takes the user's next entry from GUILayout.entries.</summary>
    public static class EditorGUILayout
    {
        public static void BeginVertical() { }
        public static void EndVertical() { }
        public static string TextField(string text) => GUILayout.Take(text);
        public static Enum EnumPopup(Enum selected) => GUILayout.Take(selected);
        public static Object ObjectField(Object obj, Type objType, bool allowSceneObjects) => GUILayout.Take(obj);
    }

    public static class EditorUtility
    {
        public static bool DisplayDialog(string title, string message, string ok)
        {
            Console.WriteLine(title);
            Console.WriteLine(message);
            return true;
        }
    }

    public static class EditorApplication
    {
        /// <summary>The types of the loaded scripts, which are the assemblies built against UnityEngine.</summary>
        internal static IEnumerable<Type> ScriptTypes() => AppDomain.CurrentDomain.GetAssemblies()
            .Where(assembly => assembly.GetReferencedAssemblies().Any(reference => reference.Name == "UnityEngine"))
            .SelectMany(assembly => assembly.GetTypes());

        public static bool ExecuteMenuItem(string menuItemPath)
        {
            var method = ScriptTypes()
                .SelectMany(type => type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
                .FirstOrDefault(m => m.GetCustomAttribute<MenuItem>()?.menuItem == menuItemPath);
            method?.Invoke(null, null);
            return method != null;
        }
    }

    /// <summary>The stand-in reads the assets straight from disk, so there is nothing to refresh.</summary>
    public static class AssetDatabase
    {
        public static void Refresh() { }
    }

    public class AssetImporter : Object
    {
        /// <summary>One importer per asset, by full path, so that each project keeps its own.</summary>
        private static readonly Dictionary<string, AssetImporter> importers = new Dictionary<string, AssetImporter>();
        private string bundleName;
        public string assetPath { get; private set; }

        public string assetBundleName
        {
            get => bundleName;
            set => bundleName = value?.ToLowerInvariant();
        }

        public static AssetImporter GetAtPath(string path)
        {
            if (!File.Exists(path)) return null;
            string fullPath = Path.GetFullPath(path);
            if (!importers.TryGetValue(fullPath, out var importer))
                importers[fullPath] = importer = new AssetImporter { assetPath = path };
            return importer;
        }

        /// <summary>The importers of the current project's assets that carry a bundle name.</summary>
        internal static IEnumerable<AssetImporter> Bundled() => importers
            .Where(pair => pair.Key == Path.GetFullPath(pair.Value.assetPath) && !string.IsNullOrEmpty(pair.Value.bundleName))
            .Select(pair => pair.Value);
    }

    public enum ReplacePrefabOptions { ConnectToPrefab }

    public static class PrefabUtility
    {
        /// <summary>Writes an empty prefab file; the returned Object carries its path as its name.</summary>
        public static Object CreateEmptyPrefab(string path)
        {
            File.WriteAllText(path, "");
            return new Object { name = path };
        }

        /// <summary>Writes the hierarchy as text: a line per transform, "Name: Component, …".</summary>
        public static GameObject ReplacePrefab(GameObject go, Object targetPrefab, ReplacePrefabOptions options)
        {
            var text = new StringBuilder();
            Write(text, go.transform, 0);
            File.WriteAllText(targetPrefab.name, text.ToString());
            return go;
        }

        private static void Write(StringBuilder text, Transform transform, int depth)
        {
            text.Append(' ', depth * 2).Append(transform.gameObject.name).Append(": ")
                .AppendLine(string.Join(", ", transform.gameObject.components.Select(component => component.GetType().Name)));
            foreach (var child in transform.children) Write(text, child, depth + 1);
        }
    }

    public enum BuildAssetBundleOptions { None }

    public enum BuildTarget { StandaloneWindows64 }

    public static class BuildPipeline
    {
        /// <summary>Writes each bundle as a zip archive outputPath/bundle name, replacing an older one.</summary>
        public static void BuildAssetBundles(string outputPath, BuildAssetBundleOptions options, BuildTarget targetPlatform)
        {
            foreach (var bundle in AssetImporter.Bundled().GroupBy(importer => importer.assetBundleName))
            {
                string path = Path.Combine(outputPath, bundle.Key);
                File.Delete(path);
                using var archive = ZipFile.Open(path, ZipArchiveMode.Create);
                foreach (var importer in bundle)
                    archive.CreateEntryFromFile(importer.assetPath, importer.assetPath.ToLowerInvariant());
            }
        }
    }
}
