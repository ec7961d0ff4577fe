using System;
using System.Reflection;
using Engine.MathEx;

namespace Engine.Renderer
{
	public partial class Camera
	{
		internal unsafe Camera( Ogre.Camera* realObject )
		{
			this.realObject = realObject;
			Init( (Ogre.Frustum*)realObject, MovableTypes.Camera );
		}

		/// <summary>
		/// Destroys the native camera unless it is not ours (noDelete); after renderer shutdown
		/// the call is logged as fatal.
		/// </summary>
		unsafe void ReleaseUnmanaged()
		{
			if( realObject == null )
				return;
			if( Module1.rendererShutdowned )
				Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", MethodBase.GetCurrentMethod().Name );
			else if( !noDelete )
				Ogre.NativeHeap.Delete( realObject );
			realObject = null;
			ShutdownFrustum();
		}

		/// <summary>
		/// The view direction: the camera looks down its local -Z axis. Setting it keeps the
		/// world's Z axis up on the screen.
		/// </summary>
		public unsafe Vec3 Direction
		{
			get { return _Rotation * new Vec3( 0, 0, -1 ); }
			set
			{
				// Local -Z to world X with local Y up world Z, then pitch about Y and yaw about Z.
				float pitch = MathFunctions.RadToDeg( MathFunctions.ATan( value.Z, MathFunctions.Sqrt( value.X * value.X + value.Y * value.Y ) ) );
				float yaw = MathFunctions.RadToDeg( MathFunctions.ATan( value.Y, value.X ) );
				Quat q = new Angles( 0, -pitch, yaw ).ToQuat() * new Angles( 90, 0, -90 ).ToQuat();
				realObject->orientation = new Ogre.Quaternion( q.W, q.X, q.Y, q.Z );
			}
		}

		/// <summary>The vertical field of view.</summary>
		public unsafe Degree Fov
		{
			get { return MathFunctions.RadToDeg( realObject->fovY ); }
			set { realObject->fovY = MathFunctions.DegToRad( value ); }
		}

		public unsafe float NearClipDistance
		{
			get { return realObject->nearClipDistance; }
			set { realObject->nearClipDistance = value; }
		}

		public unsafe float FarClipDistance
		{
			get { return realObject->farClipDistance; }
			set { realObject->farClipDistance = value; }
		}

		/// <summary>The camera's local +Y axis.</summary>
		public Vec3 Up
		{
			get { return _Rotation * new Vec3( 0, 1, 0 ); }
		}

		Vec3 Right
		{
			get { return _Rotation * new Vec3( 1, 0, 0 ); }
		}

		public unsafe float AspectRatio
		{
			get { return realObject->aspectRatio; }
			set { realObject->aspectRatio = value; }
		}

		/// <summary>Half the view height at distance 1.</summary>
		unsafe float TanHalfFov
		{
			get { return (float)Math.Tan( realObject->fovY * .5f ); }
		}

		/// <summary>x right, y up, z forward (depth) relative to the camera.</summary>
		Vec3 ToCameraSpace( Vec3 position )
		{
			Vec3 d = position - Position;
			return new Vec3( Vec3.Dot( d, Right ), Vec3.Dot( d, Up ), Vec3.Dot( d, Direction ) );
		}

		/// <summary>The screen position (0..1, Y down) where a world point is seen.</summary>
		public Vec2 ProjectToScreenCoordinates( Vec3 position )
		{
			Vec3 p = ToCameraSpace( position );
			float t = TanHalfFov;
			return new Vec2( ( p.X / ( p.Z * t * AspectRatio ) + 1 ) * .5f, ( 1 - p.Y / ( p.Z * t ) ) * .5f );
		}

		/// <summary>
		/// The ray from the camera through a screen position (0..1, Y down), as long as the far
		/// clip distance.
		/// </summary>
		public unsafe Ray GetCameraToViewportRay( Vec2 screenPosition )
		{
			float t = TanHalfFov;
			Vec3 direction = Direction + Right * ( ( screenPosition.X * 2 - 1 ) * t * AspectRatio ) +
				Up * ( ( 1 - screenPosition.Y * 2 ) * t );
			direction.Normalize();
			return new Ray( Position, direction * realObject->farClipDistance );
		}

		/// <summary>
		/// False only when all eight corners of the box lie beyond one plane of the view frustum.
		/// </summary>
		public unsafe bool IsIntersectsFast( Bounds bounds )
		{
			float t = TanHalfFov;
			int[] outside = new int[ 6 ];
			for( int n = 0; n < 8; n++ )
			{
				Vec3 corner = new Vec3( ( n & 1 ) != 0 ? bounds.Maximum.X : bounds.Minimum.X,
					( n & 2 ) != 0 ? bounds.Maximum.Y : bounds.Minimum.Y, ( n & 4 ) != 0 ? bounds.Maximum.Z : bounds.Minimum.Z );
				Vec3 p = ToCameraSpace( corner );
				float w = p.Z * t * AspectRatio, h = p.Z * t;
				if( p.Z < realObject->nearClipDistance ) outside[ 0 ]++;
				if( p.Z > realObject->farClipDistance ) outside[ 1 ]++;
				if( p.X < -w ) outside[ 2 ]++;
				if( p.X > w ) outside[ 3 ]++;
				if( p.Y < -h ) outside[ 4 ]++;
				if( p.Y > h ) outside[ 5 ]++;
			}
			return Array.IndexOf( outside, 8 ) == -1;
		}
	}
}
