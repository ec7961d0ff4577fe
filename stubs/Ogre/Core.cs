// Stands in for the native renderer (Ogre): the base that the rest of the stand-in shares.
// Native objects are zeroed unmanaged blocks; managed state (names, lists, child objects) hangs
// off a block by its address, so it is found whatever native type the pointer is cast to.
// Plain value types keep the layouts that the wrappers read at fixed offsets.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace Ogre
{
	internal static unsafe class NativeHeap
	{
		static readonly Dictionary<IntPtr, Dictionary<Type, object>> states = new Dictionary<IntPtr, Dictionary<Type, object>>();
		static readonly Dictionary<string, IntPtr> strings = new Dictionary<string, IntPtr>();

		/// <summary>A zeroed block of at least one byte.</summary>
		public static void* Alloc( int size )
		{
			IntPtr p = Marshal.AllocHGlobal( Math.Max( size, 1 ) );
			byte* b = (byte*)p;
			for( int n = 0; n < size; n++ )
				b[ n ] = 0;
			return (void*)p;
		}

		public static T* New<T>() where T : unmanaged
		{
			return (T*)Alloc( sizeof( T ) );
		}

		/// <summary>Frees the block and drops its managed state. Null is ignored.</summary>
		public static void Delete( void* p )
		{
			if( p == null )
				return;
			lock( states )
				states.Remove( (IntPtr)p );
			Marshal.FreeHGlobal( (IntPtr)p );
		}

		/// <summary>The state of type TState kept for the block at p, created on first use.</summary>
		public static TState GetState<TState>( void* p ) where TState : class, new()
		{
			lock( states )
			{
				Dictionary<Type, object> byType;
				if( !states.TryGetValue( (IntPtr)p, out byType ) )
					states[ (IntPtr)p ] = byType = new Dictionary<Type, object>();
				object state;
				if( !byType.TryGetValue( typeof( TState ), out state ) )
					byType[ typeof( TState ) ] = state = new TState();
				return (TState)state;
			}
		}

		/// <summary>The state of type TState kept for the block at p, or null.</summary>
		public static TState FindState<TState>( void* p ) where TState : class
		{
			lock( states )
			{
				Dictionary<Type, object> byType;
				object state;
				if( states.TryGetValue( (IntPtr)p, out byType ) && byType.TryGetValue( typeof( TState ), out state ) )
					return (TState)state;
				return null;
			}
		}

		/// <summary>A native zero-terminated UTF-8 copy of s, kept for the life of the process.</summary>
		public static sbyte* CString( string s )
		{
			if( s == null )
				s = "";
			lock( strings )
			{
				IntPtr p;
				if( !strings.TryGetValue( s, out p ) )
				{
					byte[] bytes = Encoding.UTF8.GetBytes( s );
					p = (IntPtr)Alloc( bytes.Length + 1 );
					Marshal.Copy( bytes, 0, p, bytes.Length );
					strings[ s ] = p;
				}
				return (sbyte*)p;
			}
		}

		public static string ToNet( sbyte* s )
		{
			if( s == null )
				return null;
			int length = 0;
			while( s[ length ] != 0 )
				length++;
			return Encoding.UTF8.GetString( (byte*)s, length );
		}

		/// <summary>A native std::string holding s, kept for the life of the process.</summary>
		public static std.NativeString* NativeString( string s )
		{
			sbyte* c = CString( s );
			lock( strings )
			{
				IntPtr p;
				if( !strings.TryGetValue( "\0" + s, out p ) )
				{
					p = (IntPtr)New<std.NativeString>();
					( (std.NativeString*)p )->str = c;
					strings[ "\0" + s ] = p;
				}
				return (std.NativeString*)p;
			}
		}
	}

	[StructLayout( LayoutKind.Sequential )]
	internal unsafe partial struct Vector2
	{
		public float x, y;

		public Vector2( float x, float y )
		{
			this.x = x;
			this.y = y;
		}

		public void set( float x, float y )
		{
			this.x = x;
			this.y = y;
		}

		public void Assign( Vector2 v )
		{
			this = v;
		}
	}

	[StructLayout( LayoutKind.Sequential )]
	internal unsafe partial struct Vector3
	{
		public float x, y, z;

		public Vector3( float x, float y, float z )
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public void set( float x, float y, float z )
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public void Assign( Vector3 v )
		{
			this = v;
		}
	}

	[StructLayout( LayoutKind.Sequential )]
	internal unsafe partial struct Vector4
	{
		public float x, y, z, w;

		public Vector4( float x, float y, float z, float w )
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public void set( float x, float y, float z, float w )
		{
			this = new Vector4( x, y, z, w );
		}
	}

	[StructLayout( LayoutKind.Sequential )]
	internal unsafe partial struct Quaternion
	{
		public float w, x, y, z;

		public Quaternion( float w, float x, float y, float z )
		{
			this.w = w;
			this.x = x;
			this.y = y;
			this.z = z;
		}
	}

	/// <summary>Row-major 4x4 matrix; the default value is all zero.</summary>
	[StructLayout( LayoutKind.Sequential )]
	internal unsafe partial struct Matrix4
	{
		public fixed float m[ 16 ];
	}

	[StructLayout( LayoutKind.Sequential )]
	internal unsafe partial struct Matrix3
	{
		public fixed float m[ 9 ];
	}

	[StructLayout( LayoutKind.Sequential )]
	internal unsafe partial struct ColourValue
	{
		public float r, g, b, a;

		public ColourValue( float r, float g, float b, float a )
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public void set( float r, float g, float b, float a )
		{
			this = new ColourValue( r, g, b, a );
		}
	}

	[StructLayout( LayoutKind.Sequential )]
	internal unsafe partial struct NativeRect
	{
		public float left, top, right, bottom;
	}

	[StructLayout( LayoutKind.Sequential )]
	internal unsafe partial struct Radian
	{
		public float value;

		public Radian( float value )
		{
			this.value = value;
		}

		public void Radian_( float value )
		{
			this.value = value;
		}

		public float valueRadians()
		{
			return value;
		}

		public static float op_implicit( Radian r )
		{
			return r.value;
		}
	}

	[StructLayout( LayoutKind.Sequential )]
	internal unsafe partial struct Plane
	{
		public Vector3 normal;
		public float d;
	}

	/// <summary>32 bytes, as the dummy movable object's layout needs (box at +192, radius at +224).</summary>
	[StructLayout( LayoutKind.Sequential )]
	internal unsafe partial struct AxisAlignedBox
	{
		public Vector3 minimum;
		public Vector3 maximum;
		/// <summary>0 null, 1 finite, 2 infinite.</summary>
		public int extent;
		int padding;

		public Vector3* getMinimum()
		{
			fixed( Vector3* p = &minimum )
				return p;
		}

		public Vector3* getMaximum()
		{
			fixed( Vector3* p = &maximum )
				return p;
		}

		public void setExtents( Vector3 min, Vector3 max )
		{
			minimum = min;
			maximum = max;
			extent = 1;
		}
	}

	/// <summary>
	/// Header of every hardware buffer (index, vertex, pixel): the bytes live in an unmanaged block,
	/// so what is written through a lock reads back.
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	internal unsafe partial struct HardwareBuffer
	{
		public enum LockOptions
		{
			HBL_NORMAL,
			HBL_DISCARD,
			HBL_READ_ONLY,
			HBL_NO_OVERWRITE,
		}

		public byte* data;
		public int sizeInBytes;
		public int usage;
		public bool shadowBuffer;
		public bool locked;
		/// <summary>Number of shared pointers holding the buffer.</summary>
		public int useCount;

		public void Init( int sizeInBytes, int usage, bool shadowBuffer )
		{
			data = (byte*)NativeHeap.Alloc( sizeInBytes );
			this.sizeInBytes = sizeInBytes;
			this.usage = usage;
			this.shadowBuffer = shadowBuffer;
		}

		public void* @lock( LockOptions options )
		{
			locked = true;
			return data;
		}

		public void unlock()
		{
			locked = false;
		}

		/// <summary>Drops one holder; the last one frees the bytes and the block.</summary>
		public static void Release( HardwareBuffer* buffer )
		{
			if( buffer == null || --buffer->useCount > 0 )
				return;
			NativeHeap.Delete( buffer->data );
			NativeHeap.Delete( buffer );
		}
	}

	[StructLayout( LayoutKind.Sequential )]
	internal unsafe partial struct HardwareIndexBuffer
	{
		public HardwareBuffer buffer;
		/// <summary>0 16-bit, 1 32-bit.</summary>
		public int type;
		public uint numIndexes;
		public uint indexSize;

		public static HardwareIndexBuffer* New( int type, int count, int usage, bool shadow )
		{
			HardwareIndexBuffer* b = NativeHeap.New<HardwareIndexBuffer>();
			b->type = type;
			b->numIndexes = (uint)count;
			b->indexSize = type == 0 ? 2u : 4u;
			b->buffer.Init( count * (int)b->indexSize, usage, shadow );
			return b;
		}
	}

	[StructLayout( LayoutKind.Sequential )]
	internal unsafe partial struct HardwareVertexBuffer
	{
		public HardwareBuffer buffer;
		public uint numVertices;
		public uint vertexSize;

		public static HardwareVertexBuffer* New( int vertexSize, int count, int usage, bool shadow )
		{
			HardwareVertexBuffer* b = NativeHeap.New<HardwareVertexBuffer>();
			b->numVertices = (uint)count;
			b->vertexSize = (uint)vertexSize;
			b->buffer.Init( count * vertexSize, usage, shadow );
			return b;
		}
	}

	/// <summary>Shared pointers are one pointer wide; copies count holders in the buffer header.</summary>
	[StructLayout( LayoutKind.Sequential )]
	internal unsafe partial struct HardwareIndexBufferSharedPtr
	{
		public HardwareIndexBuffer* pointer;

		public HardwareIndexBuffer* get()
		{
			return pointer;
		}

		public bool isNull()
		{
			return pointer == null;
		}

		public void bind( HardwareIndexBuffer* p )
		{
			if( p != null )
				p->buffer.useCount++;
			setNull();
			pointer = p;
		}

		public void setNull()
		{
			HardwareBuffer.Release( (HardwareBuffer*)pointer );
			pointer = null;
		}
	}

	[StructLayout( LayoutKind.Sequential )]
	internal unsafe partial struct HardwareVertexBufferSharedPtr
	{
		public HardwareVertexBuffer* pointer;

		public HardwareVertexBuffer* get()
		{
			return pointer;
		}

		public bool isNull()
		{
			return pointer == null;
		}

		public void bind( HardwareVertexBuffer* p )
		{
			if( p != null )
				p->buffer.useCount++;
			setNull();
			pointer = p;
		}

		public void setNull()
		{
			HardwareBuffer.Release( (HardwareBuffer*)pointer );
			pointer = null;
		}
	}
}

namespace std
{
	[StructLayout( LayoutKind.Sequential )]
	internal unsafe partial struct NativeString
	{
		public sbyte* str;

		public sbyte* c_str()
		{
			return str;
		}
	}
}
