using System;

namespace Engine
{
	/// <summary>
	/// Marks a member as visible (or hidden) to the logic system editor.
	/// </summary>
	[AttributeUsage( AttributeTargets.All )]
	public class LogicSystemBrowsableAttribute : Attribute
	{
		bool browsable;

		public LogicSystemBrowsableAttribute( bool browsable )
		{
			this.browsable = browsable;
		}

		public bool Browsable
		{
			get { return browsable; }
		}
	}
}
