// Stand-in for the Unity editor (UnityEditor): menu items, the selection, the asset database and
// property drawing, as the GalriRex editor tools call them. No editor is rebuilt: the host program
// (the example or a test) runs a menu item with EditorApplication.ExecuteMenuItem and draws a
// property with EditorGUI.PropertyField; what is drawn is kept as text lines in EditorGUI.Drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class MenuItem : Attribute
    {
        public string menuItem;

        public MenuItem(string itemName) { menuItem = itemName; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class CustomPropertyDrawer : Attribute
    {
        internal readonly Type type;

        public CustomPropertyDrawer(Type type) { this.type = type; }
    }

    /// <summary>
    /// The types of the program's assemblies that use the editor. Like the editor, which loads the
    /// project's editor scripts at start, it loads the assemblies of the program's folder first.
    /// </summary>
    internal static class EditorScripts
    {
        private static List<Type> types;

        internal static IEnumerable<Type> Types
        {
            get
            {
                if (types != null) return types;
                foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
                {
                    try { Assembly.Load(AssemblyName.GetAssemblyName(file)); }
                    catch (Exception) { } // not a managed assembly, or not loadable here
                }
                types = AppDomain.CurrentDomain.GetAssemblies()
                    .Where(a => a.GetReferencedAssemblies().Any(r => r.Name == "UnityEditor"))
                    .SelectMany(a => a.GetTypes()).ToList();
                return types;
            }
        }
    }

    public static class EditorApplication
    {
        /// <summary>Runs the static method marked [MenuItem(menuItemPath)]; false if there is none.</summary>
        public static bool ExecuteMenuItem(string menuItemPath)
        {
            var method = EditorScripts.Types
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .FirstOrDefault(m => m.GetCustomAttributes<MenuItem>().Any(a => a.menuItem == menuItemPath));
            if (method == null) return false;
            try { method.Invoke(null, null); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            return true;
        }
    }

    public static class EditorUtility
    {
        /// <summary>No windows here: there is no project window to bring to the front.</summary>
        public static void FocusProjectWindow() { }
    }

    public static class Selection
    {
        /// <summary>The object the inspector shows.</summary>
        public static Object activeObject { get; set; }
    }

    public static class AssetDatabase
    {
        private static readonly Dictionary<string, Object> unsaved = new Dictionary<string, Object>();

        /// <summary>
        /// Makes the object the asset at path ("Assets/.../Name.asset"; the folder must exist). Under a
        /// Resources folder, Resources.Load finds it by its path below that folder, without extension.
        /// SaveAssets writes it to disk.
        /// </summary>
        public static void CreateAsset(Object asset, string path)
        {
            if (!path.StartsWith("Assets/", StringComparison.Ordinal) || Path.GetExtension(path).Length == 0)
                throw new ArgumentException("Creating asset at path " + path + " failed: not an asset path");
            if (!Directory.Exists(Path.GetDirectoryName(path)))
                throw new DirectoryNotFoundException("Creating asset at path " + path + " failed: its folder does not exist");
            asset.name = Path.GetFileNameWithoutExtension(path);
            unsaved[path] = asset;
            int at = path.LastIndexOf("/Resources/", StringComparison.Ordinal);
            if (at >= 0)
            {
                var below = path.Substring(at + "/Resources/".Length);
                Resources.Assets[below.Substring(0, below.Length - Path.GetExtension(below).Length)] = asset;
            }
        }

        /// <summary>Writes each asset not saved yet: its type, name and public fields, a line each.</summary>
        public static void SaveAssets()
        {
            foreach (var entry in unsaved)
            {
                var text = new StringBuilder(entry.Value.GetType().FullName + ":\n");
                text.Append("  m_Name: ").Append(entry.Value.name).Append('\n');
                foreach (var field in entry.Value.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    var value = field.GetValue(entry.Value);
                    text.Append("  ").Append(field.Name).Append(": ")
                        .Append(Convert.ToString(value is bool b ? (b ? 1 : 0) : value, CultureInfo.InvariantCulture)).Append('\n');
                }
                File.WriteAllText(entry.Key, text.ToString());
            }
            unsaved.Clear();
        }
    }

    public static class EditorGUIUtility
    {
        /// <summary>The editor skin: true for the dark one. The host sets it.</summary>
        public static bool isProSkin { get; set; }
    }

    public enum SerializedPropertyType { Generic = -1, Integer = 0, Boolean = 1, Float = 2, String = 3, Enum = 7 }

    public class SerializedObject
    {
        private readonly Object target;

        public SerializedObject(Object obj) { target = obj; }

        /// <summary>The object's field of that name; null if it has none.</summary>
        public SerializedProperty FindProperty(string propertyPath)
        {
            var field = target.GetType().GetField(propertyPath, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            return field == null ? null : new SerializedProperty(target, field);
        }
    }

    /// <summary>A field of an object, read as the inspector reads it.</summary>
    public class SerializedProperty
    {
        private readonly Object target;
        internal readonly FieldInfo field;

        internal SerializedProperty(Object target, FieldInfo field)
        {
            this.target = target;
            this.field = field;
        }

        private object value => field.GetValue(target);

        public SerializedPropertyType propertyType
        {
            get
            {
                if (field.FieldType.IsEnum) return SerializedPropertyType.Enum;
                switch (Type.GetTypeCode(field.FieldType))
                {
                    case TypeCode.SByte: case TypeCode.Byte: case TypeCode.Int16: case TypeCode.UInt16:
                    case TypeCode.Int32: case TypeCode.UInt32: case TypeCode.Int64: case TypeCode.UInt64:
                        return SerializedPropertyType.Integer;
                    case TypeCode.Boolean: return SerializedPropertyType.Boolean;
                    case TypeCode.Single: case TypeCode.Double: return SerializedPropertyType.Float;
                    case TypeCode.String: return SerializedPropertyType.String;
                    default: return SerializedPropertyType.Generic;
                }
            }
        }

        public int intValue => unchecked((int)Convert.ToInt64(value, CultureInfo.InvariantCulture));
        public bool boolValue => (bool)value;
        public float floatValue => Convert.ToSingle(value, CultureInfo.InvariantCulture);
        public string stringValue => (string)value;
    }

    public abstract class PropertyDrawer
    {
        public abstract void OnGUI(Rect position, SerializedProperty property, GUIContent label);
    }

    public static class EditorGUI
    {
        /// <summary>What was drawn, a line each: "label: text".</summary>
        public static readonly List<string> Drawn = new List<string>();

        public static void LabelField(Rect position, string label, string label2) => Drawn.Add(label + ": " + label2);

        /// <summary>
        /// Draws the property with the drawer ([CustomPropertyDrawer]) of an attribute on its field.
        /// Only such properties: the stand-in has no default fields.
        /// </summary>
        public static bool PropertyField(Rect position, SerializedProperty property, GUIContent label)
        {
            var drawerType = property.field.GetCustomAttributes<PropertyAttribute>()
                .SelectMany(a => EditorScripts.Types.Where(t => typeof(PropertyDrawer).IsAssignableFrom(t)
                    && t.GetCustomAttributes<CustomPropertyDrawer>().Any(d => d.type == a.GetType())))
                .FirstOrDefault()
                ?? throw new NotSupportedException("No property drawer for the field " + property.field.Name);
            ((PropertyDrawer)Activator.CreateInstance(drawerType)).OnGUI(position, property, label);
            return false;
        }
    }
}
