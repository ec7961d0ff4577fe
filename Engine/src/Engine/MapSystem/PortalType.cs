using Engine.EntitySystem;

namespace Engine.MapSystem
{
	/// <summary>
	/// Defines the <see cref="EntityType"/> of <see cref="Portal"/>.
	/// </summary>
	public class PortalType : MapObjectType
    {
    }
}
