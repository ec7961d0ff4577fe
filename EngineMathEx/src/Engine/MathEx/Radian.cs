/*
 * Wraps an angle in radians as a single float. A float converts to it implicitly, but getting the
 * float back needs an explicit cast. InDegrees converts the value through MathFunctions.RadToDeg.
 */
using System;

namespace Engine.MathEx
{
	/// <summary>
	/// An angle in radians.
	/// </summary>
	public struct Radian
	{
		float value;

		public Radian( float value )
		{
			this.value = value;
		}

		public float InDegrees()
		{
			return MathFunctions.RadToDeg( value );
		}

		public static implicit operator Radian( float value )
		{
			return new Radian( value );
		}

		public static explicit operator float( Radian value )
		{
			return value.value;
		}
	}
}
