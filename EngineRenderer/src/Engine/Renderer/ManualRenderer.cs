#define TRACE

using System;
using Engine.MathEx;
using Ogre;
using Radian = Engine.MathEx.Radian;

namespace Engine.Renderer
{
	public class ManualRenderer
	{
		/// <summary>Singleton instance of this class</summary>
		internal static ManualRenderer instance;
		internal unsafe RenderOperation* renderOpSmall = null;
		internal unsafe RenderOperation* renderOpBig = null;
		/// <summary>
		/// Creates the single instance and two native render operations, a small one (18) and a big
		/// one (255), shared by all hand-built geometry. Calling it again while an instance exists
		/// fails the trace assertion.
		/// </summary>
		internal static unsafe void Init()
		{
			if( instance != null )
				System.Diagnostics.Trace.Assert( false );

			instance = new ManualRenderer();
			instance.renderOpSmall = OgreNative.RenderOperation_New( 18 );
			instance.renderOpBig = OgreNative.RenderOperation_New( 255 );
		}
		internal static void Shutdown()
		{
			// Calling it twice, or before Init, does nothing because the instance is cleared after
			// the native buffers are freed.
			if( instance != null )
			{
				instance.ShutdownInternal();
				instance = null;
			}
		}
		public static ManualRenderer Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// Allocates a new pair of buffers and overwrites the current pointers without freeing
		/// them, so call it only when both are null.
		/// </summary>
		internal unsafe void InitInternal()
		{
			renderOpSmall = OgreNative.RenderOperation_New( 18 );
			renderOpBig = OgreNative.RenderOperation_New( 255 );
		}

		/// <summary>
		/// The vertex data is freed before its owning render operation, because once the operation
		/// is deleted the vertexData pointer inside it can no longer be read. Each pointer is set
		/// to null afterwards so it is not freed twice.
		/// </summary>
		internal unsafe void ShutdownInternal()
		{
			// Each operation is tested before its vertexData is read, so a never-initialised
			// instance is safe.
			if( renderOpSmall != null && renderOpSmall->vertexData != null )
			{
				OgreNative.VertexData_Delete( renderOpSmall->vertexData );
				renderOpSmall->vertexData = null;
			}
			if( renderOpSmall != null )
			{
				OgreNative.RenderOperation_Delete( renderOpSmall );
				renderOpSmall = null;
			}

			if( renderOpBig != null && renderOpBig->vertexData != null )
			{
				OgreNative.VertexData_Delete( renderOpBig->vertexData );
				renderOpBig->vertexData = null;
			}
			if( renderOpBig != null )
			{
				OgreNative.RenderOperation_Delete( renderOpBig );
				renderOpBig = null;
			}
		}
	}

	public partial class RenderLight : MovableObject
	{
		internal unsafe Ogre.Light* realObject;
		private void Destroy()
		{ ReleaseNative(); }
		/**
		<summary>
		Gets the type of the light.
		</summary>
		*/
		public unsafe RenderLightType Type
		{
			get { return (RenderLightType)OgreNative.Light_getType( realObject ); }
			set { OgreNative.Light_setType( realObject, (Ogre.Light.LightTypes)value ); }
		}
		/**
		<summary>
		Gets the position of the light.
		</summary>
		*/
		public unsafe Vec3 Position
		{
			get
			{
				// The native vector is copied into a managed Vec3 at once, so the result does not
				// depend on later changes to the light.
				Vector3* vec3Native = OgreNative.Light_getPosition( realObject );
				var vec3 = new Vec3( vec3Native->x, vec3Native->y, vec3Native->z );
				return vec3;
			}
		}
		public unsafe Vec3 Direction
		{
			get
			{
				Vector3* vec3Native = OgreNative.Light_getDirection( realObject );
				Vec3 vec3 = new Vec3( vec3Native->x, vec3Native->y, vec3Native->z );
				return vec3;
			}
		}
		/**
		<summary>
		Gets the diffuse color of the light.
		</summary>
		*/
		public unsafe ColorValue DiffuseColor
		{
			get
			{
				ColourValue* colorNative = OgreNative.Light_getDiffuseColour( realObject );
				ColorValue color = new ColorValue( colorNative->r, colorNative->g, colorNative->b, colorNative->a );
				return color;
			}
		}
		/**
		<summary>
		Gets the specular color of the light.
		</summary>
		*/
		public unsafe ColorValue SpecularColor
		{
			get
			{
				ColourValue* colorNative = OgreNative.Light_getSpecularColour( realObject );
				ColorValue color = new ColorValue( colorNative->r, colorNative->g, colorNative->b, colorNative->a );
				return color;
			}
		}
		/**
		<summary>
		Gets the range of the light in world units.
		</summary>
		*/
		public unsafe float AttenuationRange
		{
			get
			{
				return OgreNative.Light_getAttenuationRange( realObject );
			}
			set
			{
				// Ogre sets range and all three factors in one call, so the other three are read
				// back first and passed through unchanged; only the range changes.
				float constant = OgreNative.Light_getAttenuationConstant( realObject );
				float linear = OgreNative.Light_getAttenuationLinear( realObject );
				float quadratic = OgreNative.Light_getAttenuationQuadric( realObject );
				OgreNative.Light_setAttenuation( realObject, value, constant, linear, quadratic );
			}
		}
		/**
		<summary>
		The constant factor in the attenuation formula: 1.0 means
		never attenuate, 0.0 is complete attenuation.
		</summary>
		*/
		public unsafe float AttenuationConstant
		{
			get
			{
				return OgreNative.Light_getAttenuationConstant( realObject );
			}
			set
			{
				// All four values go back in one call, so the current range, linear and quadratic
				// values are re-read; without this, setting one factor would reset the others.
				float range = OgreNative.Light_getAttenuationRange( realObject );
				float linear = OgreNative.Light_getAttenuationLinear( realObject );
				float quadratic = OgreNative.Light_getAttenuationQuadric( realObject );
				OgreNative.Light_setAttenuation( realObject, range, value, linear, quadratic );
			}
		}
		/**
		<summary>
		The linear factor in the attenuation formula: 1 means attenuate
		evenly over the distance.
		</summary>
		*/
		public unsafe float AttenuationLinear
		{
			get
			{
				return OgreNative.Light_getAttenuationLinear( realObject );
			}
			set
			{
				float range = OgreNative.Light_getAttenuationRange( realObject );
				float constant = OgreNative.Light_getAttenuationConstant( realObject );
				float quadratic = OgreNative.Light_getAttenuationQuadric( realObject );
				OgreNative.Light_setAttenuation( realObject, range, constant, value, quadratic );
			}
		}
		/**
		<summary>
		The quadratic factor in the attenuation formula: adds a curvature
		to the attenuation formula.
		</summary>
		*/
		public unsafe float AttenuationQuadric
		{
			get
			{
				return OgreNative.Light_getAttenuationQuadric( realObject );
			}
			set
			{
				float range = OgreNative.Light_getAttenuationRange( realObject );
				float constant = OgreNative.Light_getAttenuationConstant( realObject );
				float linear = OgreNative.Light_getAttenuationLinear( realObject );
				OgreNative.Light_setAttenuation( realObject, range, constant, linear, value );
			}
		}
		/**
		<summary>
		Returns the spotlight inner angle.
		</summary>
		*/
		public unsafe Radian SpotlightInnerAngle
		{
			get
			{
				// Ogre returns a native Radian, which is turned into a plain float before wrapping
				// it in the managed Radian type.
				return new Radian( OgreNative.Radian_valueRadians( OgreNative.Light_getSpotlightInnerAngle( realObject ) ) );
			}
		}
		/**
		<summary>
		Returns the spotlight outer angle.
		</summary>
		*/
		public unsafe Radian SpotlightOuterAngle
		{
			get
			{
				return new Radian( OgreNative.Radian_valueRadians( OgreNative.Light_getSpotlightOuterAngle( realObject ) ) );
			}
		}
		/**
		<summary>
		Returns the spotlight falloff.
		</summary>
		*/
		public unsafe float SpotlightFalloff
		{
			get
			{
				return OgreNative.Light_getSpotlightFalloff( realObject );
			}
			set
			{
				OgreNative.Light_setSpotlightFalloff( realObject, value );
			}
		}
		public unsafe bool AllowStaticLighting
		{
			get
			{
				// This reads and writes the native field directly rather than going through a
				// native call, so realObject must still be live.
				return realObject->mAllowStaticLighting;
			}
			set
			{
				realObject->mAllowStaticLighting = value;
			}
		}
		/// <summary>
		/// Both paths free the native light. The base Dispose runs in finally so it still runs if
		/// freeing the light throws.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				try
				{
					Destroy();
				}
				finally
				{
					base.Dispose( disposing );
				}
			}
			else
			{
				try
				{
					ReleaseNative();
				}
				finally
				{
					base.Dispose( disposing );
				}
			}
		}
	} //class RenderLight
} //namespace Engine.Renderer
