// Stands in for the native renderer (Ogre): particle emitters and affectors. Every emitter type
// shares one block layout (and every affector type another), so a pointer cast between the
// "base" and the "derived" native types reads the same fields.
using System;

namespace Ogre
{
	internal unsafe partial struct ParticleEmitter
	{
		public sbyte* typeName;
		public Vector3 size;
		public Vector3 innerSize;
		public float minDuration;
		public float maxDuration;
		public float minRepeatDelay;
		public float maxRepeatDelay;

		/// <summary>
		/// Any type name gives an emitter here, with the same fields whatever the name. Ogre's
		/// particle system manager makes emitters through a factory registered per type and throws
		/// for a name with no factory.
		/// </summary>
		public static ParticleEmitter* New( string typeName )
		{
			ParticleEmitter* e = NativeHeap.New<ParticleEmitter>();
			e->typeName = NativeHeap.CString( typeName );
			e->size = new Vector3( 1, 1, 1 );
			e->innerSize = new Vector3( .5f, .5f, .5f );
			return e;
		}

		public sbyte* getTypeName()
		{
			return typeName;
		}

		public float getMinDuration() { return minDuration; }
		public float getMaxDuration() { return maxDuration; }
		public float getMinRepeatDelay() { return minRepeatDelay; }
		public float getMaxRepeatDelay() { return maxRepeatDelay; }
	}

	internal unsafe partial struct AreaEmitter
	{
		public ParticleEmitter emitter;

		public Vector3 getSize() { return emitter.size; }
	}

	internal unsafe partial struct RingEmitter
	{
		public ParticleEmitter emitter;

		public Vector2 getInnerSize() { return new Vector2( emitter.innerSize.x, emitter.innerSize.y ); }
		public void setInnerSize( float x, float y ) { emitter.innerSize.x = x; emitter.innerSize.y = y; }
	}

	internal unsafe partial struct HollowEllipsoidEmitter
	{
		public ParticleEmitter emitter;

		public Vector3 getInnerSize() { return emitter.innerSize; }
		public void setInnerSize( float x, float y, float z ) { emitter.innerSize = new Vector3( x, y, z ); }
	}

	internal unsafe partial struct ParticleAffector
	{
		public sbyte* typeName;
		public LinearForceAffector.ForceApplication forceApplication;
		public Vector4 adjust1;
		public Vector4 adjust2;
		public fixed float timeAdjust[ 6 ];
		public float scaleAdjust;
		public Radian rotationSpeedRangeStart;
		public Radian rotationSpeedRangeEnd;
		public Radian rotationRangeStart;
		public Radian rotationRangeEnd;
		public float randomness;
		public float scope;
		public bool keepVelocity;
		public float bounce;

		/// <summary>
		/// Any type name gives an affector here, with the same fields whatever the name. Ogre's
		/// particle system manager makes affectors through a factory registered per type and throws
		/// for a name with no factory.
		/// </summary>
		public static ParticleAffector* New( string typeName )
		{
			ParticleAffector* a = NativeHeap.New<ParticleAffector>();
			a->typeName = NativeHeap.CString( typeName );
			a->forceApplication = LinearForceAffector.ForceApplication.FA_ADD;
			for( int n = 0; n < 6; n++ )
				a->timeAdjust[ n ] = 1;
			a->randomness = 1;
			a->scope = 1;
			a->bounce = 1;
			return a;
		}

		public sbyte* getTypeName()
		{
			return typeName;
		}
	}

	internal unsafe partial struct LinearForceAffector
	{
		public enum ForceApplication
		{
			FA_AVERAGE = 0,
			FA_ADD = 1,
		}

		public ParticleAffector affector;

		public ForceApplication getForceApplication() { return affector.forceApplication; }
		public void setForceApplication( ForceApplication value ) { affector.forceApplication = value; }
	}

	internal unsafe partial struct ColourFaderAffector
	{
		public ParticleAffector affector;

		public Vector4 getAdjust() { return affector.adjust1; }
		public void setAdjust( float r, float g, float b, float a ) { affector.adjust1 = new Vector4( r, g, b, a ); }
	}

	internal unsafe partial struct ColourFaderAffector2
	{
		public ParticleAffector affector;

		public Vector4 getAdjust1() { return affector.adjust1; }
		public Vector4 getAdjust2() { return affector.adjust2; }
		public void setAdjust1( float r, float g, float b, float a ) { affector.adjust1 = new Vector4( r, g, b, a ); }
		public void setAdjust2( float r, float g, float b, float a ) { affector.adjust2 = new Vector4( r, g, b, a ); }
	}

	internal unsafe partial struct ColourInterpolatorAffector
	{
		public ParticleAffector affector;

		public float getTimeAdjust( int index ) { return affector.timeAdjust[ index ]; }
		public void setTimeAdjust( int index, float value ) { affector.timeAdjust[ index ] = value; }
	}

	internal unsafe partial struct ScaleAffector
	{
		public ParticleAffector affector;

		public float getAdjust() { return affector.scaleAdjust; }
		public void setAdjust( float value ) { affector.scaleAdjust = value; }
	}

	internal unsafe partial struct RotationAffector
	{
		public ParticleAffector affector;

		public Radian getRotationSpeedRangeStart() { return affector.rotationSpeedRangeStart; }
		public Radian getRotationSpeedRangeEnd() { return affector.rotationSpeedRangeEnd; }
		public Radian getRotationRangeStart() { return affector.rotationRangeStart; }
		public Radian getRotationRangeEnd() { return affector.rotationRangeEnd; }
	}

	internal unsafe partial struct DirectionRandomiserAffector
	{
		public ParticleAffector affector;

		public float getRandomness() { return affector.randomness; }
		public void setRandomness( float value ) { affector.randomness = value; }
		public float getScope() { return affector.scope; }
		public void setScope( float value ) { affector.scope = value; }
		public bool getKeepVelocity() { return affector.keepVelocity; }
		public void setKeepVelocity( bool value ) { affector.keepVelocity = value; }
	}

	internal unsafe partial struct DeflectorPlaneAffector
	{
		public ParticleAffector affector;

		public float getBounce() { return affector.bounce; }
		public void setBounce( float value ) { affector.bounce = value; }
	}
}
