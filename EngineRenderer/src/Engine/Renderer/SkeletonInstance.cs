/*
 * Managed wrapper that keeps an Ogre.SkeletonInstance pointer and also hands it to the Skeleton
 * base, cast to Ogre.Skeleton.
 */
using Ogre;

namespace Engine.Renderer
{
    public class SkeletonInstance : Skeleton
    {
        unsafe internal Ogre.SkeletonInstance* realObject;

        unsafe internal SkeletonInstance( Ogre.SkeletonInstance* realObject ) : base( (Ogre.Skeleton*)realObject )
        {
            this.realObject = realObject;
        }
    }
}
