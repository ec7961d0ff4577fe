using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Engine.Renderer
{
	/// <summary>
	/// A material: techniques of passes, found by name through the MaterialManager.
	/// </summary>
	public unsafe class Material
	{
		internal Ogre.Material* realObject;
		internal string ownerHighLevelMaterialFileName;
		List<Technique> techniques;

		internal Material( Ogre.Material* realObject )
		{
			this.realObject = realObject;
		}

		public string Name
		{
			get { return new string( realObject->name ); }
		}

		/// <summary>
		/// The script file the material was read from; empty for materials made in code.
		/// </summary>
		public string FileName
		{
			get { return new string( realObject->origin ); }
		}

		public ReadOnlyCollection<Technique> Techniques
		{
			get
			{
				if( techniques == null )
				{
					techniques = new List<Technique>();
					for( ushort n = 0; n < realObject->getNumTechniques(); n++ )
						techniques.Add( new Technique( realObject->getTechnique( n ) ) );
				}
				return techniques.AsReadOnly();
			}
		}

		public override string ToString()
		{
			return Name;
		}

		internal void Dispose()
		{
			if( techniques != null )
			{
				foreach( Technique technique in techniques )
					technique.Dispose();
				techniques = null;
			}
			realObject = null;
		}
	}

	/// <summary>
	/// One rendering pass of a technique.
	/// </summary>
	public unsafe class Pass : IDisposable
	{
		internal Ogre.Pass* realObject;
		internal Technique parent;

		internal Pass( Ogre.Pass* realObject, Technique parent )
		{
			this.realObject = realObject;
			this.parent = parent;
		}

		public Technique Parent
		{
			get { return parent; }
		}

		public void Dispose()
		{
			realObject = null;
		}
	}
}
