/*
 * Property attribute holding a Range built once from the constructor's minimum and maximum,
 * exposed read-only.
 */
using System;

namespace Engine.MathEx
{
	[AttributeUsage( AttributeTargets.Property )]
	public class EditorLimitsRangeAttribute : Attribute
	{
		Range range;

		public EditorLimitsRangeAttribute( float minimum, float maximum )
		{
			this.range = new Range( minimum, maximum );
		}

		public Range LimitsRange
		{
			get { return range; }
		}
	}

}
