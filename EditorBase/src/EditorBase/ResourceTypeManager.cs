using System.Collections.Generic;

namespace EditorBase
{
	/// <summary>
	/// The resource types that the host registers, in registration order.
	/// </summary>
	public class ResourceTypeManager
	{
		static ResourceTypeManager instance = new ResourceTypeManager();

		List<ResourceType> types = new List<ResourceType>();

		public static ResourceTypeManager Instance
		{
			get { return instance; }
		}

		public IList<ResourceType> Types
		{
			get { return types.AsReadOnly(); }
		}

		public void Register( ResourceType type )
		{
			types.Add( type );
		}

		/// <summary>
		/// The first type that has the extension (without the dot, any case); null when none has.
		/// </summary>
		public ResourceType GetByExtension( string extension )
		{
			foreach( ResourceType type in types )
			{
				foreach( string typeExtension in type.Extensions )
				{
					if( string.Compare( typeExtension, extension, true ) == 0 )
						return type;
				}
			}
			return null;
		}
	}
}
