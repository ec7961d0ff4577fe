using System.Collections.Generic;

namespace Engine.SoundSystem
{
	/// <summary>
	/// A group of sound channels; groups nest, and a group is paused when it or a group above it
	/// is paused.
	/// </summary>
	public class ChannelGroup
	{
		ChannelGroup parent;
		List<ChannelGroup> groups = new List<ChannelGroup>();
		bool pause;

		public void AddGroup( ChannelGroup group )
		{
			if( group.parent != null )
				group.parent.groups.Remove( group );
			group.parent = this;
			groups.Add( group );
		}

		public bool Pause
		{
			get { return pause || ( parent != null && parent.Pause ); }
			set { pause = value; }
		}
	}
}
