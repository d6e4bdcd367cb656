using BackEnd.Functions;
using UnityEditor;
using UnityEngine;
using Xunit;

public class EditorToolsTests
{
    [Fact]
    public void EditSettingsCreatesTheAssetThenLoadsAndStampsIt()
    {
        var project = Directory.CreateTempSubdirectory("galrirex-").FullName;
        // The menu item writes the asset relative to the current directory, so the test points
        // that at an empty temp project.
        Directory.SetCurrentDirectory(project);
        // This identifier is what ends up stored as packageName.
        Application.identifier = "com.test.first";

        Assert.True(EditorApplication.ExecuteMenuItem("GalriRex/Edit Settings"));
        var created = Assert.IsType<GalriRexSettings>(Selection.activeObject);
        var file = File.ReadAllText(Path.Combine(project, "Assets/GalriRex/Resources/GalriRexSettings.asset"));
        // The trailing \n proves the value ends there, not just that it starts this way.
        Assert.Contains("packageName: com.test.first\n", file);
        Assert.Contains("Version: " + BackendUtils.__Version() + "\n", file);

        Application.identifier = "com.test.second";
        // Version is reset so the second run has to stamp it again.
        created.Version = "0.0.0";
        EditorApplication.ExecuteMenuItem("GalriRex/Edit Settings");
        // The second run loads the existing asset instead of creating one, then refreshes
        // packageName and Version.
        Assert.Same(created, Selection.activeObject);
        Assert.Equal("com.test.second", created.packageName);
        Assert.Equal(BackendUtils.__Version(), created.Version);
    }

    [Fact]
    public void ShowOnlyDrawerShowsEachHandledTypeAndAPlaceholderForOthers()
    {
        // Drawn is static and collects across calls, so it is cleared first.
        EditorGUI.Drawn.Clear();
        var inspected = new SerializedObject(ScriptableObject.CreateInstance<Inspected>());
        foreach (var name in new[] { "count", "timeout", "on", "speed", "title", "platform" })
        {
            EditorGUI.PropertyField(new Rect(0, 0, 200, 18), inspected.FindProperty(name), new GUIContent(name));
        }
        // Floats show five decimals. The enum field is not handled and gets the placeholder.
        Assert.Equal(new[] { "count: -2", "timeout: 100", "on: True", "speed: 1.50000", "title: a", "platform: (not supported)" },
            EditorGUI.Drawn);
    }

    public class Inspected : ScriptableObject
    {
        [ShowOnly] public int count = -2;
        [ShowOnly] public uint timeout = 100;
        [ShowOnly] public bool on = true;
        [ShowOnly] public float speed = 1.5f;
        [ShowOnly] public string title = "a";
        [ShowOnly] public RuntimePlatform platform = RuntimePlatform.Android;
    }
}
