using System.Runtime.InteropServices;
using SlimDX.Direct3D9;

namespace MissionEditor
{
    /// <summary>
    /// A map vertex with a colour; field order matches VertexFormat.Position | Diffuse.
    /// </summary>
    public struct PositionColored
    {
        public float X;
        public float Y;
        public float Z;
        public int Color;

        public static readonly int Stride = Marshal.SizeOf(typeof(PositionColored));
        public static readonly VertexFormat Format = VertexFormat.Position | VertexFormat.Diffuse;
    }

    /// <summary>
    /// A map vertex with texture coordinates; field order matches VertexFormat.Position | Texture1.
    /// </summary>
    public struct PositionTextured
    {
        public float X;
        public float Y;
        public float Z;
        public float U;
        public float V;

        public static readonly int Stride = Marshal.SizeOf(typeof(PositionTextured));
        public static readonly VertexFormat Format = VertexFormat.Position | VertexFormat.Texture1;
    }

    /// <summary>
    /// A map vertex with a colour and texture coordinates.
    /// </summary>
    public struct PositionColoredTextured
    {
        public float X;
        public float Y;
        public float Z;
        public int Color;
        public float U;
        public float V;

        public static readonly int Stride = Marshal.SizeOf(typeof(PositionColoredTextured));
        public static readonly VertexFormat Format = VertexFormat.Position | VertexFormat.Diffuse | VertexFormat.Texture1;
    }
}
