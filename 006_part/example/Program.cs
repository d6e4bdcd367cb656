// The editor's part for the GalriRex tools, in a project folder (first argument; default a folder
// under the temp folder): runs the menu items and draws [ShowOnly] fields through their drawer, as
// the Unity editor does. Then the iOS push bridge, which only an iOS player can run.
using System;
using System.IO;
using GalriRex.iOS;
using UnityEditor;
using UnityEngine;

var project = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "galrirex-project");
Directory.CreateDirectory(project);
Directory.SetCurrentDirectory(project);
Application.identifier = "com.example.game";

Console.WriteLine("== GalriRex/Edit Settings (project " + project + ")");
EditorApplication.ExecuteMenuItem("GalriRex/Edit Settings");
var settings = (GalriRexSettings)Selection.activeObject;
Console.WriteLine($"selected {settings.name}: packageName={settings.packageName} Version={settings.Version}");
Console.Write(File.ReadAllText(GalriRexMenu.assetPath));

Application.identifier = "com.example.renamed";
Console.WriteLine("== GalriRex/Edit Settings again, the identifier now " + Application.identifier);
EditorApplication.ExecuteMenuItem("GalriRex/Edit Settings");
var again = (GalriRexSettings)Selection.activeObject;
Console.WriteLine($"selected {again.name} (the same asset: {ReferenceEquals(again, settings)}): packageName={again.packageName} Version={again.Version}");

Console.WriteLine("== GalriRex/Developer Page, GalriRex/Console Page");
EditorApplication.ExecuteMenuItem("GalriRex/Developer Page");
EditorApplication.ExecuteMenuItem("GalriRex/Console Page");
foreach (var url in Application.OpenedURLs) Console.WriteLine("opened " + url);

Console.WriteLine("== [ShowOnly] fields in the inspector");
var inspected = new SerializedObject(ScriptableObject.CreateInstance<Inspected>());
foreach (var name in new[] { "level", "unlocked", "speed", "title", "platform" })
{
    EditorGUI.PropertyField(new Rect(0, 0, 300, 18), inspected.FindProperty(name), new GUIContent(name));
}
foreach (var line in EditorGUI.Drawn) Console.WriteLine(line);

Console.WriteLine("== iOS push bridge (no iOS player here)");
foreach (var step in new Action[] { iOSInstance.InitializeIos, () => iOSInstance.GetDeviceToken() })
{
    try { step(); }
    catch (Exception e) { Console.WriteLine(e.Message.Split(". ")[0]); }
}

class Inspected : ScriptableObject
{
    [ShowOnly] public int level = 3;
    [ShowOnly] public bool unlocked = true;
    [ShowOnly] public float speed = 1.5f;
    [ShowOnly] public string title = "Knight";
    [ShowOnly] public RuntimePlatform platform = RuntimePlatform.Android;
}
