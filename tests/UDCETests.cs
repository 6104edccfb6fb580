using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using UDCE;
using UnityEditor;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test plays the editor's part in its own project folder holding Assets/Output, with the
/// console captured.
/// </summary>
public class UDCETests : IDisposable
{
    /// <summary>
    /// A random name under the temp folder, so every test instance starts with an empty project of
    /// its own.
    /// </summary>
    private readonly string project = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    /// <summary>
    /// Saved so that Dispose can put back the working directory and console, which belong to the
    /// whole process.
    /// </summary>
    private readonly string home = Directory.GetCurrentDirectory();
    private readonly TextWriter console = Console.Out;
    private readonly StringWriter output = new StringWriter();

    public UDCETests()
    {
        Directory.CreateDirectory(Path.Combine(project, "Assets", "Output"));
        Directory.SetCurrentDirectory(project);
        Console.SetOut(output);
        // The queue is static, so entries a previous test left unconsumed would otherwise be read
        // as this test's input.
        GUILayout.entries.Clear();
    }

    public void Dispose()
    {
        Console.SetOut(console);
        // The process leaves the project folder before it is deleted, so the folder is not the
        // working directory while it is removed.
        Directory.SetCurrentDirectory(home);
        Directory.Delete(project, true);
    }

    /// <summary>The configs' layout: ints, and strings as int length + UTF-16 chars.</summary>
    private static byte[] Config(params object[] values) => values.SelectMany(value => value is string text
        ? BitConverter.GetBytes(text.Length).Concat(text.SelectMany(c => BitConverter.GetBytes(c)))
        : BitConverter.GetBytes((int)value)).ToArray();

    private static string[] BundleEntries(string bundle)
    {
        using var archive = ZipFile.OpenRead(Path.Combine("Assets", "Output", bundle));
        // Sorted by name, so the assertions do not depend on the order in which the archive holds
        // its entries.
        return archive.Entries.Select(entry => entry.FullName).OrderBy(name => name).ToArray();
    }

    private static void Enter(params object[] entries)
    {
        foreach (var entry in entries) GUILayout.entries.Enqueue(entry);
    }

    /// <summary>
    /// The clips have no names; a test only sets how many there are.
    /// </summary>
    private static RuntimeAnimatorController Controller(int clips) =>
        new RuntimeAnimatorController { animationClips = Enumerable.Range(0, clips).Select(_ => new AnimationClip()).ToArray() };

    private static GameObject Child(string name, GameObject parent)
    {
        var child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
    }

    /// <summary>The start's model: Model > Hips (Center bone) > Tail (collider), Model > Hair (Left bone).</summary>
    private static UploadCharacter Model(bool humanAvatar)
    {
        var model = new GameObject("Model");
        var character = model.AddComponent<UploadCharacter>();
        character.myType = UploadCharacter.CharType.Humanoid;
        character.charName = "Hero";
        character.GetComponent<Animator>().avatar = new Avatar { isHuman = humanAvatar, isValid = true };
        var hips = Child("Hips", model);
        hips.AddComponent<PhysicsBone>().myType = PhysicsBone.BoneType.Center;
        Child("Tail", hips).AddComponent<CapsuleCollider>();
        Child("Hair", model).AddComponent<PhysicsBone>().myType = PhysicsBone.BoneType.Left;
        return character;
    }

    private static void ClickBuildObject(UploadCharacter character)
    {
        Enter("Build Object");
        Editor.CreateEditor(character).OnInspectorGUI();
    }

    [Fact]
    public void CustomAnimationsWindowBuildsConfigAndBundle()
    {
        // ExecuteMenuItem returns false when no static method carries that menu path, so this
        // assertion checks that the menu exists.
        Assert.True(EditorApplication.ExecuteMenuItem("UDCE/Custom Animations"));
        Enter("Moves", AnimationUpload.AnimType.Dynamic, Controller(2), "Wave", "Jump", "Build Dynamic Animations");
        EditorWindow.GetWindow(typeof(AnimationUpload)).Repaint();

        Assert.Equal(Config(0, 1, 2, "Wave", "Jump"), File.ReadAllBytes("Assets/Output/config.txt"));
        Assert.Equal(new[] { "assets/output/config.txt", "assets/output/source.prefab" }, BundleEntries("moves.udceap"));
    }

    [Fact]
    public void ClipNamesAreTrimmedAndPaddedToTheControllersClips()
    {
        // GetWindow keeps one window per type in a static dictionary, so the window's fields
        // persist between repaints, and between tests too.
        var window = (AnimationUpload)EditorWindow.GetWindow(typeof(AnimationUpload));
        Enter("Moves", AnimationUpload.AnimType.Static, Controller(3), "a", "b", "c");
        window.Repaint();
        // No names are queued, so each clip's text field keeps its current value. Shrinking to one
        // clip keeps "a". Growing back to three pads with "Rename me!" rather than bringing back
        // "b" and "c".
        Enter("Moves", AnimationUpload.AnimType.Static, Controller(1));
        window.Repaint();
        Assert.Equal(Config(0, 0, 1, "a"), window.Serialize());

        Enter("Moves", AnimationUpload.AnimType.Static, Controller(3));
        window.Repaint();
        Assert.Equal(Config(0, 0, 3, "a", "Rename me!", "Rename me!"), window.Serialize());
    }

    [Fact]
    public void CharacterInspectorBuildsConfigAndBundle()
    {
        ClickBuildObject(Model(humanAvatar: true));

        Assert.Contains("Result:\nSuccess!", output.ToString());
        Assert.Equal(Config(0, 1, "Hero", 2, 1, 0, 3, 1), File.ReadAllBytes("Assets/Output/config.txt"));
        Assert.Equal(new[] { "assets/output/config.txt", "assets/output/hero.prefab" }, BundleEntries("hero.udceab"));
    }

    [Fact]
    public void BuildStripsRootOnlyComponentsOffTheRootAndKeepsBonesRenderersAndMeshFilters()
    {
        var character = Model(humanAvatar: true);
        character.gameObject.AddComponent<MeshRenderer>();
        // GetComponentsInChildren walks depth first (Model, Hips, Tail, Hair), so index 1 is the
        // bone on Hair.
        var hair = character.GetComponentsInChildren<PhysicsBone>()[1].gameObject;
        hair.AddComponent<UploadCharacter>();
        hair.AddComponent<SkinnedMeshRenderer>();
        hair.AddComponent<MeshRenderer>();
        hair.AddComponent<MeshFilter>();
        ClickBuildObject(character);

        // Each line is indented two spaces per depth. The root is named after charName, Tail loses
        // its collider, and Hair loses its extra UploadCharacter while keeping its renderers and
        // mesh filter.
        Assert.Equal(new[]
        {
            "Hero: Transform, CapsuleCollider, Animator, UploadCharacter, MeshRenderer",
            "  Hips: Transform, PhysicsBone",
            "    Tail: Transform",
            "  Hair: Transform, PhysicsBone, SkinnedMeshRenderer, MeshRenderer, MeshFilter",
        }, File.ReadAllLines("Assets/Output/Hero.prefab"));
    }

    [Fact]
    public void AvatarThatIsNotHumanIsListedAsAProblem()
    {
        ClickBuildObject(Model(humanAvatar: false));

        Assert.DoesNotContain("Success!", output.ToString());
        Assert.Contains("Avatar human:False", output.ToString());
        Assert.Contains("Animator human:False", output.ToString());
    }

    [Fact]
    public void PhysicsBoneGizmosShowTheSideColourAndMarkTheTransformsBelow()
    {
        var center = new GameObject("Center");
        center.transform.position = new Vector3(0f, 1f, 0f);
        // Below has no PhysicsBone; it shows up only as the smaller sphere that Center draws for
        // the transforms beneath it.
        Child("Below", center).transform.position = new Vector3(0f, 2f, 0f);
        // Left and Right keep the default position (0, 0, 0), which the expected lines show.
        var bones = new[] { center, new GameObject("Left"), new GameObject("Right") }.Select(bone => bone.AddComponent<PhysicsBone>()).ToArray();
        bones[1].myType = PhysicsBone.BoneType.Left;
        bones[2].myType = PhysicsBone.BoneType.Right;
        foreach (var bone in bones) bone.SendMessage("OnDrawGizmos");

        // Gizmos.color is a static shared by all bones, so the expected colours show that each
        // bone sets its own before drawing.
        Assert.Equal(new[]
        {
            "Gizmos.DrawWireSphere RGBA(1, 1, 1, 1) at (0, 1, 0) radius 0.12",
            "Gizmos.DrawWireSphere RGBA(1, 1, 1, 1) at (0, 2, 0) radius 0.1",
            "Gizmos.DrawWireSphere RGBA(1, 0.92, 0.016, 1) at (0, 0, 0) radius 0.12",
            "Gizmos.DrawWireSphere RGBA(1, 0, 1, 1) at (0, 0, 0) radius 0.12",
        }, output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
    }
}
