// The start: plays the Unity editor's part for the UDCE tools in the project folder given as its
// one argument, as a user would build a character and custom animations there.
using System;
using System.IO;
using UDCE;
using UnityEditor;
using UnityEngine;

// Unity's working folder is the project folder.
Directory.CreateDirectory(Path.Combine(args[0], "Assets", "Output"));
Directory.SetCurrentDirectory(args[0]);

// The model: UploadCharacter brings its CapsuleCollider and Animator; the bones are marked.
var model = new GameObject("Model");
var character = model.AddComponent<UploadCharacter>();
character.myType = UploadCharacter.CharType.Humanoid;
character.charName = "Hero";
character.GetComponent<Animator>().avatar = new Avatar { isHuman = true, isValid = true };
var hips = Child("Hips", model.transform, new Vector3(0f, 1f, 0f));
hips.AddComponent<PhysicsBone>().myType = PhysicsBone.BoneType.Center;
Child("Tail", hips.transform, new Vector3(0f, 0.8f, -0.3f)).AddComponent<CapsuleCollider>();
Child("Hair", model.transform, new Vector3(0.1f, 1.7f, 0f)).AddComponent<PhysicsBone>().myType = PhysicsBone.BoneType.Left;

// The scene view draws the bones' gizmos.
foreach (var bone in model.transform.GetComponentsInChildren<PhysicsBone>())
    bone.SendMessage("OnDrawGizmos");

// The user clicks "Build Object" in the UploadCharacter inspector.
GUILayout.entries.Enqueue("Build Object");
Editor.CreateEditor(character).OnInspectorGUI();

// The user opens UDCE > Custom Animations, fills it in and clicks the build button.
EditorApplication.ExecuteMenuItem("UDCE/Custom Animations");
var controller = new RuntimeAnimatorController
{
    name = "Moves",
    animationClips = new[] { new AnimationClip { name = "wave" }, new AnimationClip { name = "jump" } }
};
foreach (var entry in new object[] { "Moves", AnimationUpload.AnimType.Dynamic, controller, "Wave", "Jump", "Build Dynamic Animations" })
    GUILayout.entries.Enqueue(entry);
EditorWindow.GetWindow(typeof(AnimationUpload)).Repaint();

foreach (var file in Directory.GetFiles(Path.Combine("Assets", "Output")))
    Console.WriteLine($"{file}: {new FileInfo(file).Length} bytes");

static GameObject Child(string name, Transform parent, Vector3 position)
{
    var child = new GameObject(name);
    child.transform.parent = parent;
    child.transform.position = position;
    return child;
}
