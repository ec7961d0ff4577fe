/*
 * Wraps a native billboard particle renderer: the base wrapper receives the pointer cast to a
 * particle system renderer, and the typed pointer is then kept in this class's own field.
 */
namespace Engine.Renderer
{
	public partial class BillboardParticleRenderer
	{
		internal unsafe BillboardParticleRenderer( Ogre.BillboardParticleRenderer* realObject )
			: base( (Ogre.ParticleSystemRenderer*)realObject )
		{
			this.realObject = realObject;
		}
	}
}
