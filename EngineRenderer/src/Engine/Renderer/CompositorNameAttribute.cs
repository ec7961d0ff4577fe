#region Using Directives

using System;

#endregion

namespace Engine.Renderer
{
	/// <summary>
	/// Defines a compositor instance business logic for the specified compositor.
	/// </summary>
	public class CompositorNameAttribute : Attribute
	{
		/// <summary>
		/// Compositor name this attribute ties the decorated instance class to.
		/// </summary>
		string value;

		///////////////////////////////////////////

		public CompositorNameAttribute( string value )
		{
			this.value = value;
		}

		public string Value
		{
			get { return value; }
		}
	}
}
