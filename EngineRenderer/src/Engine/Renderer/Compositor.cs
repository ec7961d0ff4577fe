/*
 * Wraps a native compositor and its techniques. The constructor builds one CompositionTechnique
 * wrapper per native technique, in native order, and keeps them for the Techniques enumeration.
 */
using System.Collections.Generic;

namespace Engine.Renderer
{
	/// <summary>
	/// A post-effect definition with its techniques; instances of it are added to viewports.
	/// </summary>
	public class Compositor
	{
		internal unsafe Ogre.Compositor* realObject;
		readonly List<CompositionTechnique> techniques = new List<CompositionTechnique>();

		internal unsafe Compositor( Ogre.Compositor* realObject )
		{
			this.realObject = realObject;
			// The list is filled once, here at construction, and Techniques returns this same
			// list.
			for( ushort n = 0; n < realObject->getNumTechniques(); n++ )
				techniques.Add( new CompositionTechnique( realObject->getTechnique( n ) ) );
		}

		public unsafe string Name
		{
			get { return new string( realObject->getName() ); }
		}

		public IEnumerable<CompositionTechnique> Techniques
		{
			get { return techniques; }
		}
	}

	public class CompositionTechnique
	{
		internal unsafe Ogre.CompositionTechnique* realObject;

		internal unsafe CompositionTechnique( Ogre.CompositionTechnique* realObject )
		{
			this.realObject = realObject;
		}
	}
}
