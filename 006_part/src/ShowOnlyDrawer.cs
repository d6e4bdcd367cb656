/*
 * Draws a field marked with ShowOnlyAttribute as a read-only label in the Inspector, turning
 * integer, boolean, float and string values into text.
 */
using System;
using UnityEditor;
using UnityEngine;

[CustomPropertyDrawer(typeof(ShowOnlyAttribute))]
public class ShowOnlyDrawer : PropertyDrawer
{

    public override void OnGUI(Rect position, SerializedProperty prop, GUIContent label)
    {

        string _propertiesValue;
        switch (prop.propertyType)
        {
            case SerializedPropertyType.Integer:
                _propertiesValue = prop.intValue.ToString();
                break;
            case SerializedPropertyType.Boolean:
                _propertiesValue = prop.boolValue.ToString();
                break;
            case SerializedPropertyType.Float:
                // Floats show five decimals, so 1.5 becomes "1.50000"; the decimal separator
                // follows the current culture.
                _propertiesValue = prop.floatValue.ToString("0.00000");
                break;
            case SerializedPropertyType.String:
                _propertiesValue = prop.stringValue;
                break;
            default:
                // Any other property type shows this placeholder instead of its value.
                _propertiesValue = "(not supported)";
                break;
        }

        EditorGUI.LabelField(position, label.text, _propertiesValue);
    }

}
