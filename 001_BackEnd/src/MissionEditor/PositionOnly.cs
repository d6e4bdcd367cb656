/*
 * Position-only vertex of three floats, with its marshalled size as Stride (12 bytes) and the
 * Direct3D 9 position vertex format.
 */
using System.Runtime.InteropServices;
using SlimDX.Direct3D9;

namespace MissionEditor
{
    public struct PositionOnly
    {
        public float X;
        public float Y;
        public float Z;

        public PositionOnly(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

		public static readonly int Stride = Marshal.SizeOf(typeof(PositionOnly));
        public static readonly VertexFormat Format =
			VertexFormat.Position;
    }
}
