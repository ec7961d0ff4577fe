/*
 * Wraps native Ogre bone and skeleton pointers in managed objects that read and write bone state
 * through those pointers. A Skeleton keeps a flat bone list, a name-to-bone dictionary and a
 * root-bone list. Each getter calls GenerateBonesList when its field is still null, so the cache
 * is filled on first use. A Bone finds its children by scanning its owner's bone list for bones
 * whose parent is that bone, and it keeps the result.
 */
#region Using directives

using System.Collections.Generic;
using Engine.MathEx;

#endregion

namespace Engine.Renderer
{
	public class Bone
	{
		/// <summary>
		/// Native bone that every property reads and writes directly, so values always reflect the
		/// native state.
		/// </summary>
		internal unsafe Ogre.Bone* realObject;

		internal Skeleton owner;

		internal Bone parent;
		internal List<Bone> childs;

		public unsafe string Name
		{
			// Copies the native name into a new managed string on each read.
			get { return new string( realObject->getName() ); }
		}

		public unsafe bool ManuallyControlled
		{
			get { return realObject->getManuallyControlled(); }
			set { realObject->setManuallyControlled( value ); }
		}

		public List<Bone> Childs
		{
			get
			{
				// Built only on the first read, then reused, so a parent change made after that is
				// not reflected in this list.
				if( childs == null )
				{
					childs = new List<Bone>();

					Skeleton s = owner;
					// The owner's flat list must exist before the scan, or the foreach would fail
					// on a null list.
					if( s.bones == null )
						s.GenerateBonesList();

					foreach( var b in s.bones )
					{
						if( b.parent == this )
							childs.Add( b );
					}
				}

				return childs;
			}
		}

		public Bone Parent
		{
			get { return parent; }
		}

		public Skeleton Owner
		{
			get { return owner; }
		}

		internal unsafe Bone( Skeleton owner, Ogre.Bone* realObject )
		{
			this.owner = owner;
			this.realObject = realObject;
		}
	}

	/// <summary>
	/// Provides a functionality for skeleton using in meshes.
	/// </summary>
	public partial class Skeleton
	{
		internal unsafe Ogre.Skeleton* realObject;
		internal List<Bone> bones;
		internal Dictionary<string, Bone> bonesDictionary;
		internal List<Bone> rootBones;

		public List<Bone> Bones
		{
			get
			{
				if( bones == null )
					GenerateBonesList();
				return bones;
			}
		}

		public Bone GetBone( string name )
		{
			Bone r = null;
			// Returns null when the name has no entry.
			if( bonesDictionary == null )
				GenerateBonesList();
			if( bonesDictionary.TryGetValue( name, out r ) )
				return r;
			return null;
		}

		public List<Bone> RootBones
		{
			get
			{
				if( rootBones == null )
					GenerateBonesList();
				return rootBones;
			}
		}

		internal unsafe Skeleton( Ogre.Skeleton* realObject )
		{
			this.realObject = realObject;
		}
	}
}
