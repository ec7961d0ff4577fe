using System;
using System.Collections.Generic;
using Engine.MathEx;
using Engine.Renderer;

namespace Engine.Utils
{
	/// <summary>
	/// Lines, boxes, spheres, arrows and triangle lists queued for the current frame, each with
	/// the colour and depth flags set when it was added. The renderer clears them after the frame.
	/// </summary>
	public class DebugGeometry
	{
		internal static DebugGeometry instance;

		internal enum ItemType
		{
			Line,
			Box,
			Sphere,
			Arrow,
			Triangles,
		}

		internal class Item
		{
			public ItemType type;
			public ColorValue color;
			public bool depthTest;
			public bool depthWrite;
			/// <summary>Line and arrow ends, or the transformed triangle vertices.</summary>
			public Vec3[] points;
			public int[] indices;
			public Box box;
			public Sphere sphere;
			public int segments;
			public float headSize;
			/// <summary>A solid arrow, or triangles drawn from both sides.</summary>
			public bool solidOrDoubleSided;
			public bool wireframe;
		}

		internal readonly List<Item> items = new List<Item>();

		ColorValue color = new ColorValue( 1, 1, 1 );
		bool depthTest = true;
		bool depthWrite = true;

		public static DebugGeometry Instance
		{
			get { return instance; }
		}

		public ColorValue Color
		{
			get { return color; }
			set { color = value; }
		}

		public bool DepthTest
		{
			get { return depthTest; }
			set { depthTest = value; }
		}

		public bool DepthWrite
		{
			get { return depthWrite; }
			set { depthWrite = value; }
		}

		Item Add( ItemType type, params Vec3[] points )
		{
			Item item = new Item();
			item.type = type;
			item.color = color;
			item.depthTest = depthTest;
			item.depthWrite = depthWrite;
			item.points = points;
			items.Add( item );
			return item;
		}

		public void AddLine( Vec3 start, Vec3 end )
		{
			Add( ItemType.Line, start, end );
		}

		public void AddBox( Box box )
		{
			Add( ItemType.Box ).box = box;
		}

		public void AddSphere( Sphere sphere, int segments )
		{
			Item item = Add( ItemType.Sphere );
			item.sphere = sphere;
			item.segments = segments;
		}

		public void AddArrow( Vec3 start, Vec3 end )
		{
			AddArrow( start, end, 0, false );
		}

		public void AddArrow( Vec3 start, Vec3 end, float headSize, bool solid )
		{
			Item item = Add( ItemType.Arrow, start, end );
			item.headSize = headSize;
			item.solidOrDoubleSided = solid;
		}

		/// <summary>
		/// Queues triangles; the vertices are stored already moved by the transform.
		/// </summary>
		public void AddVertexIndexBuffer( IList<Vec3> vertices, IList<int> indices, Mat4 transform, bool doubleSided,
			bool wireframe )
		{
			Vec3[] points = new Vec3[ vertices.Count ];
			for( int n = 0; n < points.Length; n++ )
				points[ n ] = transform * vertices[ n ];
			Item item = Add( ItemType.Triangles, points );
			item.indices = new List<int>( indices ).ToArray();
			item.solidOrDoubleSided = doubleSided;
			item.wireframe = wireframe;
		}

		internal void Clear()
		{
			items.Clear();
		}
	}
}
