using System;
using Engine.MathEx;

namespace vyWg0vCQeQE3AcNkc5n
{
	/// <summary>
	/// Reads and writes a Vec3 as three floats in a vertex's bytes.
	/// </summary>
	internal static class fkIj8qCUDa9CrX4YvMt
	{
		internal static Vec3 rB3koMp3h( byte[] vertex, int offset )
		{
			return new Vec3( BitConverter.ToSingle( vertex, offset ), BitConverter.ToSingle( vertex, offset + 4 ),
				BitConverter.ToSingle( vertex, offset + 8 ) );
		}

		internal static void lp( byte[] vertex, int offset, Vec3 value )
		{
			Buffer.BlockCopy( BitConverter.GetBytes( value.X ), 0, vertex, offset, 4 );
			Buffer.BlockCopy( BitConverter.GetBytes( value.Y ), 0, vertex, offset + 4, 4 );
			Buffer.BlockCopy( BitConverter.GetBytes( value.Z ), 0, vertex, offset + 8, 4 );
		}
	}
}
