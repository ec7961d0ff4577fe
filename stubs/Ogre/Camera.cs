// Stands in for the native renderer (Ogre): the camera block (position, orientation, polygon
// mode, projection values) and the camera wrapper's native statics.
using System;

namespace Ogre
{
	internal enum PolygonMode
	{
		Points = 1,
		Wireframe = 2,
		Solid = 3,
	}

	internal unsafe partial struct Frustum
	{
	}

	internal unsafe partial struct Camera
	{
		public Vector3 position;
		public Quaternion orientation;
		public PolygonMode polygonMode;
		/// <summary>Vertical field of view in radians.</summary>
		public float fovY;
		public float aspectRatio;
		public float nearClipDistance;
		public float farClipDistance;

		/// <summary>A camera with the native defaults: identity orientation, 45 degrees, 4:3, 100..100000.</summary>
		public static Camera* New()
		{
			Camera* c = NativeHeap.New<Camera>();
			c->orientation.w = 1;
			c->polygonMode = PolygonMode.Solid;
			c->fovY = (float)Math.PI / 4;
			c->aspectRatio = 4.0f / 3.0f;
			c->nearClipDistance = 100;
			c->farClipDistance = 100000;
			return c;
		}
	}
}

namespace Engine.Renderer
{
	unsafe partial class Camera
	{
		static unsafe Ogre.Vector3* unmanaged_GetPosition( Ogre.Camera* camera )
		{
			return &camera->position;
		}

		static unsafe void unmanaged_SetPosition( Ogre.Camera* camera, float x, float y, float z )
		{
			camera->position = new Ogre.Vector3( x, y, z );
		}

		static unsafe Ogre.Quaternion* unmanaged_GetOrientation( Ogre.Camera* camera )
		{
			return &camera->orientation;
		}

		static unsafe Ogre.PolygonMode unmanaged_GetPolygonMode( Ogre.Camera* camera )
		{
			return camera->polygonMode;
		}

		static unsafe void unmanaged_SetPolygonMode( Ogre.Camera* camera, Ogre.PolygonMode mode )
		{
			camera->polygonMode = mode;
		}
	}
}
