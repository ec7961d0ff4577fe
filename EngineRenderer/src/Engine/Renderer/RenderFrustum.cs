/*
 * Base movable object for native frustums. Init stores the typed frustum pointer and passes it,
 * cast to the movable base type, to MovableObject.Init. ShutdownFrustum clears only the typed
 * pointer.
 */
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel.Design;
using Engine.Utils;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// Defines the <see cref="RenderFrustum"/> movable object.
	/// </summary>
	[LogicSystemBrowsable( true )]
	public class RenderFrustum : MovableObject
	{
		internal unsafe Ogre.Frustum* realObject;

		internal float trueFarClipDistance;

		internal unsafe void Init( Ogre.Frustum* realObject, MovableObject.MovableTypes movableType )
		{
			this.realObject = realObject;
			base.Init( (Ogre.MovableObject*)realObject, movableType );
		}

		internal unsafe void ShutdownFrustum()
		{
			realObject = null;
		}
	}
}
