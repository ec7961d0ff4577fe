
/*
 * Thin managed handle for a native particle system renderer pointer, which the internal
 * constructor sets.
 */
namespace Engine.Renderer
{
	public class ParticleSystemRenderer
	{
		internal unsafe Ogre.ParticleSystemRenderer* realObject;

		///////////////////////////////////////////

		internal unsafe ParticleSystemRenderer( Ogre.ParticleSystemRenderer* realObject )
		{
			this.realObject = realObject;
		}
	}
}
