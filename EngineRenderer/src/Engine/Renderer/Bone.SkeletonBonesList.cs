using System.Collections.Generic;

namespace Engine.Renderer
{
	public partial class Skeleton
	{
		/// <summary>
		/// Wraps every native bone once, keyed by name, links each to its parent and collects the
		/// bones without a parent as roots.
		/// </summary>
		internal unsafe void GenerateBonesList()
		{
			bones = new List<Bone>();
			bonesDictionary = new Dictionary<string, Bone>();
			rootBones = new List<Bone>();
			Dictionary<long, Bone> byPointer = new Dictionary<long, Bone>();

			for( ushort n = 0; n < realObject->getNumBones(); n++ )
			{
				Bone bone = new Bone( this, realObject->getBone( n ) );
				bones.Add( bone );
				bonesDictionary[ bone.Name ] = bone;
				byPointer[ (long)bone.realObject ] = bone;
			}

			foreach( Bone bone in bones )
			{
				Ogre.Bone* parent = bone.realObject->getParent();
				if( parent == null || !byPointer.TryGetValue( (long)parent, out bone.parent ) )
					rootBones.Add( bone );
			}
		}
	}
}
