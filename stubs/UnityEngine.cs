// Stand-in for the Unity engine (UnityEngine): not Unity, only the members that the UDCE editor
// scripts and the start call, doing their work in plain .NET. Asset bundles are zip archives,
// gizmos and logs are printed, and the user's GUI entries come from GUILayout.entries.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// Only a Component is taken off its GameObject's list. Any other Object, a GameObject
        /// included, is left as it is, unlike Unity, which destroys it.
        /// </summary>
        public static void DestroyImmediate(Object obj)
        {
            if (obj is Component component) component.gameObject.components.Remove(component);
        }

        /// <summary>
        /// True for any non-null reference, even after DestroyImmediate, unlike Unity, where a
        /// destroyed object also tests false.
        /// </summary>
        public static implicit operator bool(Object obj) => !(obj is null);

        /// <summary>Calls the method of that name, public or not, as Unity calls its messages.</summary>
        internal static void CallMethod(object target, string methodName) =>
            target.GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)?.Invoke(target, null);
    }

    public class ScriptableObject : Object { }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            AddComponent(typeof(Transform));
        }

        public Transform transform => (Transform)components[0];

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        private Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (!components.Any(required.type.IsInstanceOfType)) AddComponent(required.type);
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : Component => gameObject.components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>() where T : Component => GetComponentsInChildren(typeof(T)).Cast<T>().ToArray();

        public Component[] GetComponentsInChildren(Type type) =>
            transform.DepthFirst().SelectMany(t => t.gameObject.components.Where(type.IsInstanceOfType)).ToArray();

        /// <summary>
        /// A component without the method is skipped silently, unlike Unity's default, which logs
        /// an error when no component receives the message.
        /// </summary>
        public void SendMessage(string methodName)
        {
            foreach (var component in gameObject.components.ToList()) CallMethod(component, methodName);
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;
        /// <summary>
        /// A plain field that parenting never changes, so a child does not move with its parent,
        /// unlike Unity, where position is in world space and follows the parent.
        /// </summary>
        public Vector3 position;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        internal IEnumerable<Transform> DepthFirst() => new[] { this }.Concat(children.SelectMany(child => child.DepthFirst()));
    }

    public class MonoBehaviour : Component { }
    public class CapsuleCollider : Component { }
    public class MeshRenderer : Component { }
    public class MeshFilter : Component { }
    public class SkinnedMeshRenderer : Component { }

    public class Animator : Component
    {
        public Avatar avatar;
        public RuntimeAnimatorController runtimeAnimatorController;
        public bool isHuman => avatar && avatar.isHuman;
    }

    /// <summary>Set by the start and tests: the stand-in has no model importer.</summary>
    public class Avatar : Object
    {
        public bool isHuman;
        public bool isValid;
    }

    /// <summary>Set by the start and tests: the stand-in has no animator editor.</summary>
    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips = new AnimationClip[0];
    }

    public class AnimationClip : Object { }
    public class TextAsset : Object { }

    /// <summary>A bundle is a zip archive whose entries are the assets' lower-case paths.</summary>
    public class AssetBundle : Object
    {
        private ZipArchive archive;

        /// <summary>Matches the file name without regard to case, as the Windows editor does.</summary>
        public static AssetBundle LoadFromFile(string path)
        {
            string folder = Path.GetDirectoryName(path), fileName = Path.GetFileName(path);
            string file = Directory.Exists(folder)
                ? Directory.GetFiles(folder).FirstOrDefault(f => string.Equals(Path.GetFileName(f), fileName, StringComparison.OrdinalIgnoreCase))
                : null;
            return file == null ? null : new AssetBundle { name = Path.GetFileName(file), archive = ZipFile.OpenRead(file) };
        }

        public string[] GetAllAssetNames() => archive.Entries.Select(entry => entry.FullName).ToArray();

        public T LoadAsset<T>(string name) where T : Object, new() =>
            archive.Entries.Any(entry => entry.FullName.EndsWith("/" + name.ToLowerInvariant())) ? new T { name = name } : null;

        public void Unload(bool unloadAllLoadedObjects) => archive.Dispose();
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public override string ToString() => $"({x}, {y}, {z})";
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f);
        public static Color yellow => new Color(1f, 0.92f, 0.016f);
        public static Color magenta => new Color(1f, 0f, 1f);

        public override string ToString() => $"RGBA({r}, {g}, {b}, {a})";
    }

    public static class Gizmos
    {
        public static Color color = Color.white;

        public static void DrawWireSphere(Vector3 center, float radius) =>
            Console.WriteLine($"Gizmos.DrawWireSphere {color} at {center} radius {radius}");
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public static class GUILayout
    {
        /// <summary>What the user enters, in the order that the controls are drawn; filled by the start or a test.</summary>
        public static Queue<object> entries = new Queue<object>();

        /// <summary>The next entry, or the control's own value when nothing is queued.</summary>
        internal static T Take<T>(T value) => entries.Count > 0 ? (T)entries.Dequeue() : value;

        public static bool Button(string text) => Equals(Take<object>(null), text);
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public readonly Type type;

        public RequireComponent(Type type) => this.type = type;
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }
}
