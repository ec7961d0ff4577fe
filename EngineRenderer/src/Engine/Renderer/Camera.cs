/*
 * Wraps a native camera. Position and rotation are read by reading floats straight out of native
 * vector and quaternion memory. Polygon mode is forwarded through enum casts. It also holds
 * managed flags for frustum testing, zone and portal scene management, and shadow-map generation,
 * along with the light used for that generation.
 */
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel.Design;
using Engine.FileSystem;
using Engine.Utils;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// Defines the camera class.
	/// </summary>
	public partial class Camera : RenderFrustum
	{
		internal bool noDelete;

		internal unsafe Ogre.Camera* realObject;
		internal bool allowFrustumTestMode = true;
		internal bool allowZonesAndPortalsSceneManagement = true;
		internal bool forShadowMapGeneration;
		internal RenderLight shadowMapGenerationLight;

		/// <summary>
		/// Axis used for fixed-yaw behaviour; it is only stored here.
		/// </summary>
		internal Vec3 fixedYawAxis;

		public unsafe Vec3 Position
		{
			get
			{
				Ogre.Vector3* pos = unmanaged_GetPosition( realObject );
				// The native vector holds three consecutive 32-bit floats, read at byte offsets 0,
				// 4 and 8 as X, Y and Z.
				Vec3 vec = new Vec3( *(float*)pos, *(float*)( (byte*)pos + 4 ), *(float*)( (byte*)pos + 8 ) );
				return vec;
			}
			set { unmanaged_SetPosition( realObject, value.X, value.Y, value.Z ); }
		}

		public unsafe Quat _Rotation
		{
			get
			{
				Ogre.Quaternion* q = unmanaged_GetOrientation( realObject );
				// The floats at offsets 4, 8 and 12 are passed first and the float at offset 0 is
				// passed last, matching Ogre's quaternion layout with w stored before x, y and z.
				Quat quat = new Quat( *(float*)( (byte*)q + 4 ), *(float*)( (byte*)q + 8 ), *(float*)( (byte*)q + 12 ), *(float*)( q ) );
				return quat;
			}
		}

		public unsafe PolygonMode PolygonMode
		{
			// Both casts depend on the managed and native PolygonMode enums having the same
			// numeric values.
			get { return (PolygonMode)unmanaged_GetPolygonMode( realObject ); }
			set { unmanaged_SetPolygonMode( realObject, (Ogre.PolygonMode)value ); }
		}

		public bool AllowFrustumTestMode
		{
			get { return allowFrustumTestMode; }
			set { allowFrustumTestMode = value; }
		}

		/// <summary>
		/// Reports the flag, which this class only reads; the flag and the light are assigned
		/// elsewhere.
		/// </summary>
		public bool IsForShadowMapGeneration()
		{
			return forShadowMapGeneration;
		}

		public RenderLight GetShadowMapGenerationLight()
		{
			return shadowMapGenerationLight;
		}

		public bool AllowZonesAndPortalsSceneManagement
		{
			get { return allowZonesAndPortalsSceneManagement; }
			set { allowZonesAndPortalsSceneManagement = value; }
		}

		protected override void Dispose( bool dispose )
		{
			if( dispose )
				unsafe
				{
					try
					{
						ReleaseUnmanaged();
					}
					finally
					{
						base.Dispose( dispose );
					}
				}
			else
				unsafe
				{
					try
					{
						ReleaseUnmanaged();
					}
					finally
					{
						base.Dispose( dispose );
					}
				}

		}
	}
}
