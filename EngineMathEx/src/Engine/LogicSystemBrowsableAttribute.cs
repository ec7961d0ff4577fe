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

// Degree.cs and Frustum.cs name these higher-assembly namespaces in using lines only.
namespace Engine.Renderer { }
namespace Engine.FileSystem { }
