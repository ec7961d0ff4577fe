// Stands in for the native renderer (Ogre): billboards, billboard sets and chains, and the
// billboard particle renderer. Fields keep what the wrappers set and read back.
using System;
using System.Collections.Generic;

namespace Ogre
{
	/// <summary>
	/// Billboard and renderer settings sit in plain fields; a set tracks its billboards' addresses
	/// and frees them when it is deleted.
	/// </summary>
	internal enum BillboardType
	{
		Point = 0,
		OrientedCommon = 1,
		OrientedSelf = 2,
		PerpendicularCommon = 3,
		PerpendicularSelf = 4,
	}

	internal enum BillboardOrigin
	{
		TopLeft = 0,
		TopCenter,
		TopRight,
		CenterLeft,
		Center,
		CenterRight,
		BottomLeft,
		BottomCenter,
		BottomRight,
	}

	internal enum BillboardRotationType
	{
		Vertex = 0,
		Texcoord = 1,
	}

	internal unsafe partial struct Billboard
	{
		public Vector3 position;
		public ColourValue colour;
		public Radian rotation;
		public bool ownDimensions;
		public float width;
		public float height;
		public ushort texcoordIndex;
		public bool useTexcoordRect;
		public NativeRect texcoordRect;
	}

	internal unsafe partial struct BillboardSet
	{
		internal class Billboards
		{
			public readonly List<IntPtr> list = new List<IntPtr>();
		}

		public Billboard* createBillboard( Vector3 position, ColourValue colour )
		{
			// Never gives null here, unlike Ogre, which returns null when the pool is full and
			// cannot grow.
			Billboard* b = NativeHeap.New<Billboard>();
			b->position = position;
			b->colour = colour;
			fixed( BillboardSet* p = &this )
				NativeHeap.GetState<Billboards>( p ).list.Add( (IntPtr)b );
			return b;
		}

		/// <summary>Frees the set with its billboards.</summary>
		public static void Delete( BillboardSet* set )
		{
			foreach( IntPtr b in NativeHeap.GetState<Billboards>( set ).list )
				NativeHeap.Delete( (void*)b );
			NativeHeap.Delete( set );
		}
	}

	internal unsafe partial struct BillboardChain
	{
	}

	internal unsafe partial struct ParticleSystemRenderer
	{
	}

	internal unsafe partial struct BillboardParticleRenderer
	{
		public bool accurateFacing;
		public BillboardType billboardType;
		public BillboardOrigin billboardOrigin;
		public BillboardRotationType billboardRotationType;
		public Vector3 commonDirection;
		public Vector3 commonUpVector;
		public bool pointRendering;
	}
}
