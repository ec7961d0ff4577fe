using System;

namespace Engine.MathEx
{
	[AttributeUsage( AttributeTargets.Property )]
	public class EditorLimitsRangeAttribute : Attribute
	{
		Range rang;

		public EditorLimitsRangeAttribute( float minimum, float maximum )
		{
			this.rang = new Range( minimum, maximum );
		}

		public Range LimitsRange
		{
			get { return rang; }
		}
	}

}
