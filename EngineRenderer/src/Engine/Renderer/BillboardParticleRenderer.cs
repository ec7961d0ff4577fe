/*
 * Exposes a native billboard particle renderer's settings as editor-visible properties. Each
 * getter and setter passes realObject straight to a native call and converts engine enums to and
 * from native enums by casting. CommonDirection and CommonUpVector are read-only and copy the
 * native vector into a managed Vec3.
 */
using System;
using System.ComponentModel;
using Engine.MathEx;

namespace Engine.Renderer
{
	public partial class BillboardParticleRenderer : ParticleSystemRenderer
	{
		/// <summary>
		/// Every property passes this pointer to a native call without checking it, so it must be
		/// set before any property is read or written.
		/// </summary>
		internal unsafe Ogre.BillboardParticleRenderer* realObject;

		///////////////////////////////////////////

		[Description( "Whether or not billboards should use an 'accurate' facing model based on the vector from each billboard to the camera, rather than an optimised version using just the camera direction." )]
		[DefaultValue( false )]
		public unsafe bool AccurateFacing
		{
			get { return BillboardParticleRenderer_getAccurateFacing( realObject ); }
			set { BillboardParticleRenderer_setAccurateFacing( realObject, value ); }
		}

		[Description( "The type of billboard to render." )]
		[DefaultValue( Billboard.Type.Point )]
		public unsafe Billboard.Type BillboardType
		{
			// The casts convert by numeric value, so Billboard.Type members must keep the same
			// numbers as the native billboard type. The same holds for the origin and rotation
			// enums below.
			get { return ( Billboard.Type )BillboardParticleRenderer_getBillboardType( realObject ); }
			set { BillboardParticleRenderer_setBillboardType( realObject, ( Ogre.BillboardType )value ); }
		}

		[Description( "The point which acts as the origin point for all billboards in this set." )]
		[DefaultValue( Billboard.Origin.Center )]
		public unsafe Billboard.Origin BillboardOrigin
		{
			get { return ( Billboard.Origin )BillboardParticleRenderer_getBillboardOrigin( realObject ); }
			set { BillboardParticleRenderer_setBillboardOrigin( realObject, ( Ogre.BillboardOrigin )value ); }
		}

		[Description( "Billboard rotation type." )]
		[DefaultValue( Billboard.RotationType.Texcoord )]
		public unsafe Billboard.RotationType BillboardRotation
		{
			get { return ( Billboard.RotationType )BillboardParticleRenderer_getBillboardRotationType( realObject ); }
			set { BillboardParticleRenderer_setBillboardRotationType( realObject, ( Ogre.BillboardRotationType )value ); }
		}

		[Description( "Specify the common direction given to billboards of type OrientedCommon." )]
		[DefaultValue( typeof( Vec3 ), "0 0 1" )]
		public unsafe Vec3 CommonDirection
		{
			// Reading through a Vec3 pointer relies on Vec3 and the native vector sharing one
			// memory layout. The value is copied into ret straight away, so the returned Vec3 does
			// not change if the native vector changes later.
			get { Ogre.Vector3* value = BillboardParticleRenderer_getCommonDirection( realObject ); Vec3 ret = *( Vec3* )value; return ret; }
		}

		[Description( "Specify the common up-vector given to billboards of type PerpendicularSelf." )]
		[DefaultValue( typeof( Vec3 ), "0 1 0" )]
		public unsafe Vec3 CommonUpVector
		{
			get { Ogre.Vector3* value = BillboardParticleRenderer_getCommonUpVector( realObject ); Vec3 ret = *( Vec3* )value; return ret; }
		}

		[Description( "Whether point rendering is enabled." )]
		[DefaultValue( false )]
		public unsafe bool PointRendering
		{
			get { return BillboardParticleRenderer_getPointRenderingEnabled( realObject ); }
			set { BillboardParticleRenderer_setPointRenderingEnabled( realObject, value ); }
		}
	}
}
