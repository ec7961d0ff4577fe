using System;
using Engine.MathEx;

namespace Engine.MapSystem
{
	/// <summary>
	/// Reads and writes a Vec3 as three floats in a vertex's bytes.
	/// </summary>
	internal static class VertexBytes
	{
		internal static Vec3 ReadVec3( byte[] vertex, int offset )
		{
			return new Vec3( BitConverter.ToSingle( vertex, offset ), BitConverter.ToSingle( vertex, offset + 4 ),
				BitConverter.ToSingle( vertex, offset + 8 ) );
		}

		internal static void WriteVec3( byte[] vertex, int offset, Vec3 value )
		{
			Buffer.BlockCopy( BitConverter.GetBytes( value.X ), 0, vertex, offset, 4 );
			Buffer.BlockCopy( BitConverter.GetBytes( value.Y ), 0, vertex, offset + 4, 4 );
			Buffer.BlockCopy( BitConverter.GetBytes( value.Z ), 0, vertex, offset + 8, 4 );
		}
	}
}
