/*
 * Reads a map description from XML into in-memory drawing data: grid and scale settings, the world
 * rectangle, fonts, zoom levels, renderables and screen texts. It then sorts the renderables into
 * spatial slices. Load reads the root file first, then each renderables file it lists, resolving
 * every file and asset name against the root file's directory. Fonts, zoom levels, renderables,
 * screen texts and slices are built in local lists and copied to the fields only after the whole
 * load has passed. Grid, scale and world rectangle are written to the fields as they are read, so
 * a failed Load can leave those updated while the arrays keep their earlier contents.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using SlimDX;
using SlimDX.Direct3D9;
using EntityDatabase;
using System.Xml;

using Font = System.Drawing.Font;

namespace MissionEditor
{
public partial class MapManager
{
    /// <summary>
    /// Settings from the required Grid element; spacings starts as an empty array so callers
    /// reading it before Load get no entries rather than null.
    /// </summary>
    public class GridInfo
    {
        public float[] spacings;
        public float minMinorGridSpacing;
        public Color majorLinesColor;
        public Color minorLinesColor;
        public Color majorLabelsColor;
        public Color minorLabelsColor;
        public GridInfo()
        {
            spacings = new float[0];
        }
    }
    /// <summary>
    /// Settings from the optional Scale element; if the map has none, this keeps its empty
    /// spacings, zero minimum spacing and default colour.
    /// </summary>
    public class ScaleInfo
    {
        public float[] spacings;
        public float minMinorScaleSpacing;
        public Color scaleColor;
        public ScaleInfo()
        {
            spacings = new float[0];
        }
    }
    /// <summary>
    /// One scale range; renderables and screen texts refer to a zoom level by its position in
    /// ZoomLevelInfos, and Load does not check how minScale and maxScale relate.
    /// </summary>
    public class ZoomLevelInfo
    {
        public float minScale;
        public float maxScale;
    }
    /// <summary>
    /// One drawable item read from a Renderable element, with its asset names already resolved to
    /// paths and its vertex layout already looked up.
    /// </summary>
    public class RenderableInfo
    {
        /// <summary>
        /// Position in a single counter running across all renderables files in reading order,
        /// starting at 0.
        /// </summary>
        public int renderOrder;
        public PointF position;
        public float rotation;
        public float scaleX;
        public float scaleY;
        public float texCoordScaleX;
        public float texCoordScaleY;
        /// <summary>
        /// Set to -1 when the Floor attribute is absent.
        /// </summary>
        public int floor;
        /// <summary>
        /// Built from the element's two corner coordinates, so Width is X2 minus X1 and Height is
        /// Y2 minus Y1.
        /// </summary>
        public RectangleF boundingRect;
        /// <summary>
        /// This and the three names below hold the root directory joined to the attribute with a
        /// backslash, or an empty string when the attribute is empty.
        /// </summary>
        public string shaderName;
        public string vertexBufferName;
        public string indexBufferName;
        public string textureName;

        public PrimitiveType primitiveType;
        /// <summary>
        /// Stored lowercased so the format checks in Load ignore case.
        /// </summary>
        public string vertexFormatName;
        public string indexFormatName;

        public int indexOffset;
        public int primitivesCount;
        public int zoomLevel;

        /// <summary>
        /// Filled from the matching vertex type's Format and Stride, chosen by vertexFormatName.
        /// </summary>
        public VertexFormat vertexFormat;
        public int vertexStride;
        /// <summary>
        /// Set only when an index buffer name is given; otherwise it keeps its default of false.
        /// </summary>
        public bool sixteenBitIndex;
        /// <summary>
        /// Opaque white unless the element gives Alpha, Red, Green or Blue.
        /// </summary>
        public Color color;
		/// <summary>
		/// False unless the NeverUnload attribute is present and true.
		/// </summary>
		public bool neverUnload;
    }
    /// <summary>
    /// A text label read from a ScreenText element, positioned in the map and tied to one font and
    /// one zoom level.
    /// </summary>
    public class ScreenTextInfo
    {
        public PointF position;
        /// <summary>
        /// Alignments are kept as the raw integers from the XML; nothing here interprets them.
        /// </summary>
        public int hAlignment;
        public int vAlignment;
        public string text;
        /// <summary>
        /// Index into Fonts; Load rejects values equal to or greater than the number of fonts read.
        /// </summary>
        public int fontIndex;
        public Color color;
        public int zoomLevel;
    }
    /// <summary>
    /// One cell of an 8 by 4 split of the world rectangle for a single zoom level, holding the
    /// renderables of that level that overlap the cell.
    /// </summary>
    public class Slice
    {
        public RectangleF boundingRect;
        public ZoomLevelInfo zoomLevel;
        /// <summary>
        /// The same RenderableInfo object is added to every slice it overlaps, so an item crossing
        /// cell borders appears in several slices.
        /// </summary>
        public readonly List<RenderableInfo> renderableInfos = new List<RenderableInfo>();
    }
    //---------------------------------------------------------------------------------------------
    public MapManager()
    {
        // Every array starts empty so the properties never return null before a successful Load.
        m_loadingSucceeded = false;
        m_fonts = new Font[0];
        m_renderableInfos = new RenderableInfo[0];
        m_zoomLevelInfos = new ZoomLevelInfo[0];
        m_screenTextInfos = new ScreenTextInfo[0];
        m_slices = new Slice[0];
    }
    //---------------------------------------------------------------------------------------------
    public GridInfo Grid { get { return m_gridInfo; } }
    //---------------------------------------------------------------------------------------------
    public ScaleInfo Scale { get { return m_scaleInfo; } }
    //---------------------------------------------------------------------------------------------
    public RectangleF MapWorldRect { get { return m_worldRect; } }
    //---------------------------------------------------------------------------------------------
    public Font[] Fonts { get { return m_fonts; } }
    //---------------------------------------------------------------------------------------------
    public ZoomLevelInfo[] ZoomLevelInfos { get { return m_zoomLevelInfos; } }
    //---------------------------------------------------------------------------------------------
    public RenderableInfo[] RenderableInfos { get { return m_renderableInfos; } }
    //---------------------------------------------------------------------------------------------
    public ScreenTextInfo[] ScreenTextInfos { get { return m_screenTextInfos; } }
    //---------------------------------------------------------------------------------------------
    public Slice[] Slices { get { return m_slices; } }
    //---------------------------------------------------------------------------------------------
    public bool LoadingSucceeded { [return: MarshalAs(UnmanagedType.U1)]get { return m_loadingSucceeded; } }
    //---------------------------------------------------------------------------------------------
    public void Load(string filename)
    {
        RenderableInfo renderableInfo = null;
        ScreenTextInfo screenTextInfo = null;
        XmlElement gridElement = null;
        XmlElement fontsElement = null;
        try
        {
            // Directory of the root file; renderables files and shader, buffer and texture names
            // are all joined to it with a backslash, so names in the XML are relative to the root
            // file.
            string dir;
            dir = System.IO.Path.GetDirectoryName(filename);
            XmlDocument xdoc = XmlUtils.LoadXmlFromFile(filename, true);
            XmlElement xrootElement = xdoc.DocumentElement;

            // Label colours fall back to white when absent; the other grid attributes are read
            // without a default.
            XmlElement xgridElement = XmlUtils.FindChildElement(xrootElement, "Grid");

            m_gridInfo.majorLinesColor = XmlUtils.GetAttributeValue<Color>(xgridElement, "majorLinesColor");
            m_gridInfo.minorLinesColor = XmlUtils.GetAttributeValue<Color>(xgridElement, "minorLinesColor");
            m_gridInfo.spacings = XmlUtils.GetAttributeValue<float[]>(xgridElement, "spacings");
            m_gridInfo.minMinorGridSpacing = XmlUtils.GetAttributeValue<float>(xgridElement, "minMinorGridSpacing");
            m_gridInfo.majorLabelsColor = XmlUtils.GetAttributeValue<Color>(xgridElement, "majorLabelsColor", Color.White);
            m_gridInfo.minorLabelsColor = XmlUtils.GetAttributeValue<Color>(xgridElement, "minorLabelsColor", Color.White);
            // The XmlElement indexer returns the first child with that name or null, so Scale is
            // read only when present.
            if (xrootElement["Scale"] != null)
            {
                gridElement = XmlUtils.FindChildElement(xrootElement, "Scale");
                m_scaleInfo.spacings = XmlUtils.GetAttributeValue<float[]>(gridElement, "spacings");
                m_scaleInfo.minMinorScaleSpacing = XmlUtils.GetAttributeValue<float>(gridElement, "minMinorScaleSpacing");
                m_scaleInfo.scaleColor = XmlUtils.GetAttributeValue<Color>(gridElement, "scaleColor", Color.White);
            }

            // World rectangle from two corners: x1 = -100 and x2 = 300 give X = -100 and Width =
            // 400; the difference is taken in double and then cast to float.
            XmlElement xrectElement = XmlUtils.FindChildElement(xrootElement, "Rect");

            m_worldRect.X = XmlUtils.GetAttributeValue<float>(xrectElement, "x1");
            m_worldRect.Y = XmlUtils.GetAttributeValue<float>(xrectElement, "y1");
            double x2 = XmlUtils.GetAttributeValue<float>(xrectElement, "x2");
            m_worldRect.Width = (float)(x2 - m_worldRect.X);
            double y2 = XmlUtils.GetAttributeValue<float>(xrectElement, "y2");
            m_worldRect.Height = (float)(y2 - m_worldRect.Y);

            // Fonts is optional; the order of its children sets the index that a ScreenText Font
            // attribute refers to.
            List<Font> fonts = new List<Font>();
            fontsElement = xrootElement["Fonts"];
            if (fontsElement != null)
            {
                // foreach casts every child node to XmlElement, so a comment node placed among
                // these children fails the cast and aborts the load.
                foreach (XmlElement fontElement in fontsElement.ChildNodes)
                {
                    string name = XmlUtils.GetAttributeValue<string>(fontElement, "name");
                    float size = XmlUtils.GetAttributeValue<float>(fontElement, "size");
                    bool bold = XmlUtils.GetAttributeValue<bool>(fontElement, "bold", false);
                    bool italic = XmlUtils.GetAttributeValue<bool>(fontElement, "italic", false);
                    // Bold sets Bold, and italic then ORs in Italic, so both flags give Bold |
                    // Italic and neither gives Regular.
                    FontStyle fontstyle = FontStyle.Regular;
                    if (bold)
                        fontstyle = FontStyle.Bold;
                    if (italic)
                        fontstyle |= FontStyle.Italic;
                    Font font = new Font(name, size, fontstyle);
                    fonts.Add(font);
                }
            }

            // ZoomLevels is required and must be read before the renderables files, because their
            // ZoomLevel attributes are checked against this list's count.
            List<ZoomLevelInfo> zoomLevelInfos = new List<ZoomLevelInfo>();
            XmlElement xzoomLevels = XmlUtils.FindChildElement(xrootElement, "ZoomLevels");
            foreach (XmlElement xzoomLevel in xzoomLevels.ChildNodes)
            {
                ZoomLevelInfo zoomLevelInfo = new ZoomLevelInfo();
                zoomLevelInfos.Add(zoomLevelInfo);
                zoomLevelInfo.minScale = XmlUtils.GetAttributeValue<float>(xzoomLevel, "minScale");
                zoomLevelInfo.maxScale = XmlUtils.GetAttributeValue<float>(xzoomLevel, "maxScale");
            }

            // Declared outside the file loop so numbering carries on from one renderables file to
            // the next.
            int renderOrder = 0;
            List<RenderableInfo> renderableInfos = new List<RenderableInfo>();
            List<ScreenTextInfo> screenTextInfos = new List<ScreenTextInfo>();
            XmlElement fileElement = XmlUtils.FindChildElement(xrootElement, "RenderablesFiles");
            // Each child names a separate XML file in its file attribute, read relative to dir.
            foreach (XmlElement renderablesFileElement in fileElement.ChildNodes)
            {
                string filep = XmlUtils.GetAttributeValue<string>(renderablesFileElement, "file");
                XmlDocument renderablesDoc = XmlUtils.LoadXmlFromFile(dir + "\\" + filep, true);
                XmlElement renderablesElement = renderablesDoc.DocumentElement;
                // Children named neither Renderable nor ScreenText are skipped without error.
                foreach (XmlElement element in renderablesElement.ChildNodes)
                {
                    if (element.Name == "Renderable")
                    {
                        // Added to the list before its attributes are parsed; if parsing throws,
                        // the whole Load fails and the list is never copied to the fields.
                        renderableInfo = new RenderableInfo();
                        renderableInfos.Add(renderableInfo);
                        renderableInfo.renderOrder = renderOrder;
                        ++renderOrder;
                        renderableInfo.position.X = XmlUtils.GetAttributeValue<float>(element, "PositionX");
                        renderableInfo.position.Y = XmlUtils.GetAttributeValue<float>(element, "PositionY");
                        renderableInfo.rotation = XmlUtils.GetAttributeValue<float>(element, "Rotation");
                        renderableInfo.scaleX = XmlUtils.GetAttributeValue<float>(element, "ScaleX");
                        renderableInfo.scaleY = XmlUtils.GetAttributeValue<float>(element, "ScaleY");
                        // Texture coordinate scales default to 1 when absent.
                        renderableInfo.texCoordScaleX = XmlUtils.GetAttributeValue<float>(element, "TexCoordScaleX", 1);
                        renderableInfo.texCoordScaleY = XmlUtils.GetAttributeValue<float>(element, "TexCoordScaleY", 1);
						renderableInfo.neverUnload = XmlUtils.GetAttributeValue<bool>(element, "NeverUnload", false);
						renderableInfo.floor = XmlUtils.GetAttributeValue<int>(element, "Floor", -1);

                        // Same corner-to-size conversion as the world rectangle.
                        renderableInfo.boundingRect.X = XmlUtils.GetAttributeValue<float>(element, "BoundingRectX1");
                        renderableInfo.boundingRect.Y = XmlUtils.GetAttributeValue<float>(element, "BoundingRectY1");
                        double bx2 = XmlUtils.GetAttributeValue<float>(element, "BoundingRectX2");
                        renderableInfo.boundingRect.Width = (float)(bx2 - renderableInfo.boundingRect.X);
                        double by2 = XmlUtils.GetAttributeValue<float>(element, "BoundingRectY2");
                        renderableInfo.boundingRect.Height = (float)(by2 - renderableInfo.boundingRect.Y);

                        // ShaderName and VertexBufferName are read without a default; an empty
                        // value becomes an empty string instead of a bare directory path.
                        string shaderName = XmlUtils.GetAttributeValue<string>(element, "ShaderName");
                        if (shaderName.Length > 0)
                            renderableInfo.shaderName = dir + "\\" + shaderName;
                        else
                            renderableInfo.shaderName = "";
                        string vertexBufferName = XmlUtils.GetAttributeValue<string>(element, "VertexBufferName");
                        if (vertexBufferName.Length > 0)
                            renderableInfo.vertexBufferName = dir + "\\" + vertexBufferName;
                        else
                            renderableInfo.vertexBufferName = "";
                        string indexBufferName = XmlUtils.GetAttributeValue<string>(element, "IndexBufferName", "");
                        if (indexBufferName.Length > 0)
                            renderableInfo.indexBufferName = dir + "\\" + indexBufferName;
                        else
                            renderableInfo.indexBufferName = "";
                        string textureName = XmlUtils.GetAttributeValue<string>(element, "TextureName", "");
                        if (textureName.Length > 0)
                            renderableInfo.textureName = dir + "\\" + textureName;
                        else
                            renderableInfo.textureName = "";
                        // Matched after lowercasing, so "TriangleList" and "trianglelist" both
                        // work; only these four names are accepted, and any other aborts the load.
                        string primTypeName = XmlUtils.GetAttributeValue<string>(element, "PrimitiveType").ToLower();
                        if (primTypeName == "trianglelist")
                        {
                            renderableInfo.primitiveType = PrimitiveType.TriangleList;
                        }
                        else if (primTypeName == "trianglestrip")
                        {
                            renderableInfo.primitiveType = PrimitiveType.TriangleStrip;
                        }
                        else if (primTypeName == "linelist")
                        {
                            renderableInfo.primitiveType = PrimitiveType.LineList;
                        }
                        else if (primTypeName == "linestrip")
                        {
                            renderableInfo.primitiveType = PrimitiveType.LineStrip;
                        }
                        else
                        {
                            throw new Exception("Unknown primitive type \"" + primTypeName + "\".");
                        }
                        // IndexFormat defaults to "Index16", which becomes "index16" after
                        // lowercasing.
                        renderableInfo.vertexFormatName = XmlUtils.GetAttributeValue<string>(element, "VertexFormat").ToLower();
                        renderableInfo.indexFormatName = XmlUtils.GetAttributeValue<string>(element, "IndexFormat", "Index16").ToLower();

                        renderableInfo.indexOffset = XmlUtils.GetAttributeValue<int>(element, "IndexOffset", 0);
                        renderableInfo.primitivesCount = XmlUtils.GetAttributeValue<int>(element, "PrimitivesCount");

                        // Each channel defaults to 255; Color.FromArgb throws ArgumentException
                        // when a channel lies outside 0 to 255.
                        int alpha = XmlUtils.GetAttributeValue<int>(element, "Alpha", 255);
                        int red = XmlUtils.GetAttributeValue<int>(element, "Red", 255);
                        int green = XmlUtils.GetAttributeValue<int>(element, "Green", 255);
                        int blue = XmlUtils.GetAttributeValue<int>(element, "Blue", 255);
                        renderableInfo.color = Color.FromArgb(alpha, red, green, blue);

                        int zoomLevel = XmlUtils.GetAttributeValue<int>(element, "ZoomLevel");
                        renderableInfo.zoomLevel = zoomLevel;
                        // The level must index a zoom level already read: with three zoom levels,
                        // 0 to 2 pass and 3 throws.
                        if (renderableInfo.zoomLevel < 0 || renderableInfo.zoomLevel >= zoomLevelInfos.Count)
                            throw new Exception("ZoomLevel " + zoomLevel + " used in renderable is not defined.");

                        // Any name other than these four lowercased vertex formats aborts the
                        // load.
                        if (renderableInfo.vertexFormatName == "positioncolored")
                        {
                            renderableInfo.vertexFormat = PositionColored.Format;
                            renderableInfo.vertexStride = PositionColored.Stride;
                        }
                        else if (renderableInfo.vertexFormatName == "positiontextured")
                        {
                            renderableInfo.vertexFormat = PositionTextured.Format;
                            renderableInfo.vertexStride = PositionTextured.Stride;
                        }
                        else if (renderableInfo.vertexFormatName == "positioncoloredtextured")
                        {
                            renderableInfo.vertexFormat = PositionColoredTextured.Format;
                            renderableInfo.vertexStride = PositionColoredTextured.Stride;
                        }
                        else if (renderableInfo.vertexFormatName == "positiononly")
                        {
                            renderableInfo.vertexFormat = PositionOnly.Format;
                            renderableInfo.vertexStride = PositionOnly.Stride;
                        }
                        else
                        {
                            throw new Exception("Unknown vertex format " + renderableInfo.vertexFormatName + ".");
                        }
                        // The index format is checked only when an index buffer is named, so
                        // without one any IndexFormat value is accepted and sixteenBitIndex stays
                        // false.
                        if (indexBufferName.Length > 0)
                        {
                            if (renderableInfo.indexFormatName == "index16")
                                renderableInfo.sixteenBitIndex = true;
                            else if (renderableInfo.indexFormatName == "index32")
                                renderableInfo.sixteenBitIndex = false;
                            else
                                throw new Exception("Unknown index format " + renderableInfo.indexFormatName + ".");
                        }
                    }
                    else if (element.Name == "ScreenText")
                    {
                        screenTextInfo = new ScreenTextInfo();
                        screenTextInfos.Add(screenTextInfo);

                        // Text, position, alignments, font and colour channels are all read
                        // without defaults.
                        screenTextInfo.text = XmlUtils.GetAttributeValue<string>(element, "Text");

                        screenTextInfo.position.X = XmlUtils.GetAttributeValue<float>(element, "PositionX");
                        screenTextInfo.position.Y = XmlUtils.GetAttributeValue<float>(element, "PositionY");

                        screenTextInfo.hAlignment = XmlUtils.GetAttributeValue<int>(element, "HAlignment");
                        screenTextInfo.vAlignment = XmlUtils.GetAttributeValue<int>(element, "VAlignment");

                        screenTextInfo.fontIndex = XmlUtils.GetAttributeValue<int>(element, "Font");
                        int fi = screenTextInfo.fontIndex;
                        // Checked against the fonts read earlier in this same Load call.
                        if (fi >= fonts.Count)
                            throw new Exception("Font with index " + fi + " used in screentext is not defined.");

                        int alpha = XmlUtils.GetAttributeValue<int>(element, "Alpha");
                        int red = XmlUtils.GetAttributeValue<int>(element, "Red");
                        int green = XmlUtils.GetAttributeValue<int>(element, "Green");
                        int blue = XmlUtils.GetAttributeValue<int>(element, "Blue");
                        screenTextInfo.color = Color.FromArgb(alpha, red, green, blue);

                        int zoomLevel = XmlUtils.GetAttributeValue<int>(element, "ZoomLevel");
                        screenTextInfo.zoomLevel = zoomLevel;
                        // Same rule as for renderables: the level must be below the number of zoom
                        // levels.
                        if (screenTextInfo.zoomLevel < 0 || screenTextInfo.zoomLevel >= zoomLevelInfos.Count)
                            throw new Exception("ZoomLevel " + zoomLevel + " used in screentext is not defined.");
                    }
                }
            }

            // Cuts the world rectangle into 8 columns and 4 rows and, for each cell, makes one
            // slice per zoom level holding the renderables of that level that overlap the cell.
            // Slices with no renderables are dropped. Slices are ordered by column, then row, then
            // zoom level. Every renderable is tested against every cell and level.
            List<Slice> slices = new List<Slice>();
            for (int i = 0; i < 8; ++i)
            {
                for (int j = 0; j < 4; ++j)
                {
                    RectangleF boundingRect = new RectangleF();
                    // Cell offsets: for a world rectangle at (0,0) of size 800 by 400, cell i = 2,
                    // j = 1 starts at X = 800 * 2 * 0.125 = 200 and Y = 400 * 1 * 0.25 = 100, with
                    // size 100 by 100.
                    double dbb = (double)m_worldRect.Width * (float)i * 0.125;
                    boundingRect.X = (float)(m_worldRect.Left + dbb);
                    double dbb2 = (double)m_worldRect.Height * (float)j * 0.25;
                    boundingRect.Y = (float)(m_worldRect.Top + dbb2);
                    boundingRect.Width = m_worldRect.Width * 1f / 8f;
                    boundingRect.Height = m_worldRect.Height * 1f / 4f;
                    for (int k = 0; k < zoomLevelInfos.Count; ++k)
                    {
                        Slice slice = new Slice();
                        slice.boundingRect = boundingRect;
                        slice.zoomLevel = zoomLevelInfos[k];
                        foreach (RenderableInfo r in renderableInfos)
                        {
                            // RectangleF.IntersectsWith uses strict comparisons, so a bounding
                            // rectangle that only touches a cell along an edge is not added to it.
                            if (r.zoomLevel == k && r.boundingRect.IntersectsWith(boundingRect))
                            {
                                slice.renderableInfos.Add(r);
                            }
                        }
                        if (slice.renderableInfos.Count > 0)
                            slices.Add(slice);
                    }
                }
            }

            // Results are copied to the fields together, only after every file and check has
            // passed.
            m_fonts = fonts.ToArray();
            m_zoomLevelInfos = zoomLevelInfos.ToArray();
            m_renderableInfos = renderableInfos.ToArray();
            m_screenTextInfos = screenTextInfos.ToArray();
            m_slices = slices.ToArray();
            m_loadingSucceeded = true;
        }
        catch (Exception)
        {
            // The flag is cleared and the exception rethrown with its stack unchanged, so the
            // caller must handle load errors.
            m_loadingSucceeded = false;
            throw;
        }
    }
    //---------------------------------------------------------------------------------------------
    private readonly GridInfo m_gridInfo = new GridInfo();
    private readonly ScaleInfo m_scaleInfo = new ScaleInfo();
    private bool m_loadingSucceeded;
    /// <summary>
    /// Empty until Load reads the Rect element.
    /// </summary>
    private RectangleF m_worldRect;
    private Font[] m_fonts;
    private ZoomLevelInfo[] m_zoomLevelInfos;
    private RenderableInfo[] m_renderableInfos;
    private ScreenTextInfo[] m_screenTextInfos;
    /// <summary>
    /// Replaced as a whole at the end of a successful Load, together with the fonts, zoom levels,
    /// renderables and screen texts.
    /// </summary>
    private Slice[] m_slices;
}
}
