/*
 * Supplies lazily built editor GUIStyles and solid-color textures for the editor UI. Each style
 * property creates its GUIStyle on first access and keeps it in a static field, so later calls
 * return the same instance and any changes a caller makes to it persist. PathLabelStyle takes its
 * background from GetColorFormHtmlWith2D, which parses an HTML color and hands it to GetIcon.
 * GetIcon fills a texture with that color and caches it in s_colorIcons under a numeric key, so
 * equal colors and sizes reuse one texture.
 */
using UnityEditor;
using UnityEngine;

using System.Collections.Generic;

namespace GalriRexHashKeySettingStyles.Editor
{
    public static class GalriRexSettingStyles
    {
        #region GUIStyle

        private static GUIStyle m_fieldareaStyle = null;
        private static GUIStyle m_seperationStyle = null;
        private static GUIStyle m_labelHeaderStyle = null;
        private static GUIStyle m_labelSubHeaderStyle = null;
        private static GUIStyle m_pathLabelStyle = null;
        private static GUIStyle m_BoxStyle = null;
        /// <summary>
        /// Cache of generated textures keyed by the float code computed in GetIcon; an entry whose
        /// texture has become null is rebuilt on the next request.
        /// </summary>
        private static Dictionary<float, Texture2D> s_colorIcons = new Dictionary<float, Texture2D>();

        public const int INDENT_PIXEL_SIZE = -1;
        public const int LAYOUT_PADDING = 5;

        public static GUIStyle FieldAreaStyle
        {
            get
            {
                if (m_fieldareaStyle == null)
                {
                    m_fieldareaStyle = new GUIStyle();
                }

                return m_fieldareaStyle;
            }
        }

        public static GUIStyle SeperationStyle
        {
            get
            {
                if (m_seperationStyle == null)
                {
                    m_seperationStyle = new GUIStyle();
                }

                return m_seperationStyle;
            }
        }

        public static GUIStyle LabelHeaderStyle
        {
            get
            {
                if (m_labelHeaderStyle == null)
                {
                    m_labelHeaderStyle = new GUIStyle();
                    m_labelHeaderStyle.fontSize = 13;
                    m_labelHeaderStyle.fontStyle = FontStyle.Bold;
                }

                // This runs on every get, not only at creation, so the light text color is
                // reapplied whenever the Pro skin is active; otherwise the text color is left as
                // it was.
                if (EditorGUIUtility.isProSkin)
                {
                    m_labelHeaderStyle.normal.textColor = GetColorFromHtml("#F8F8F8FF");
                }
                return m_labelHeaderStyle;
            }
        }

        public static GUIStyle LabelSubHeaderStyle
        {
            get
            {
                if (m_labelSubHeaderStyle == null)
                {
                    m_labelSubHeaderStyle = new GUIStyle();
                    m_labelSubHeaderStyle.fontSize = 12;
                    m_labelSubHeaderStyle.fontStyle = FontStyle.Bold;
                    // Unlike LabelHeaderStyle, this color is set once at creation and does not
                    // depend on the editor skin.
                    m_labelSubHeaderStyle.normal.textColor = GetColorFromHtml("#424242");
                }
                return m_labelSubHeaderStyle;
            }
        }

        public static GUIStyle PathLabelStyle
        {
            get
            {
                if (m_pathLabelStyle == null)
                {
                    m_pathLabelStyle = new GUIStyle();

                    // The background is a 1x1 solid-color texture taken from the shared icon
                    // cache.
                    m_pathLabelStyle.normal.background = GetColorFormHtmlWith2D("#A2A2A2FF");
                    m_pathLabelStyle.stretchWidth = false;
                    m_pathLabelStyle.alignment = TextAnchor.MiddleLeft;
                }

                return m_pathLabelStyle;
            }
        }

        public static GUIStyle BoxStyle
        {
            get
            {
                if (m_BoxStyle == null)
                {
                    // Starts from a copy of the built-in "box" style, then sets the margin to 5 px
                    // left and right and 4 top and bottom, and the padding to 5 and 3; rich text
                    // lets box labels use markup tags.
                    m_BoxStyle = new GUIStyle("box");
                    m_BoxStyle.margin = new RectOffset(5, 5, 4, 4);
                    m_BoxStyle.padding = new RectOffset(5, 5, 3, 3);
                    m_BoxStyle.richText = true;
                    m_BoxStyle.alignment = TextAnchor.MiddleLeft;

                }
                return m_BoxStyle;
            }
        }

        #endregion

        #region Helper Methods

        public static Color GetColorFromHtml(string htmlString)
        {
            Color returnColor = Color.white;
            ColorUtility.TryParseHtmlString(htmlString, out returnColor);
            return returnColor;
        }

        /// <summary>
        /// Same parsing as GetColorFromHtml, but returns a cached 1x1 texture of the color instead
        /// of the color itself.
        /// </summary>
        public static Texture2D GetColorFormHtmlWith2D(string htmlString)
        {
            Color returnColor = Color.white;
            ColorUtility.TryParseHtmlString(htmlString, out returnColor);
            return GetIcon(returnColor);
        }

        public static Texture2D GetIcon(Color color, int width = 1, int height = 1)
        {
            // Packs the channels and the size into one float key with decreasing weights; for
            // opaque white at 1x1 the key is 100000 + 10000 + 1000 + 100 + 10 + 1 = 111111.
            float code = color.r * 100000 + color.g * 10000 + color.b * 1000 + color.a * 100 + width * 10 + height;
            // The null check also catches textures Unity has destroyed, so they are regenerated
            // instead of returned.
            if (s_colorIcons.ContainsKey(code) && s_colorIcons[code] != null)
            {
                return s_colorIcons[code];
            }

            Texture2D returnIcon = new Texture2D(width, height);
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    returnIcon.SetPixel(x, y, color);
                }
            }
            // Apply uploads the SetPixel writes to the GPU; without it the texture would not show
            // the color.
            returnIcon.Apply();
            s_colorIcons[code] = returnIcon;

            // The recursive call finds the entry just stored and returns it, so the recursion ends
            // after one level.
            return GetIcon(color, width, height);
        }

        #endregion
    }
}
