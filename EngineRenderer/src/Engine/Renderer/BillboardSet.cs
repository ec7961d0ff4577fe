/*
 * Wraps a native billboard set as a movable object and keeps a managed list of Billboard wrappers,
 * exposed through Billboards. The position-only overload creates billboards with white color.
 * Disposal releases the native side before base disposal.
 */
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel.Design;
using System.Collections.Generic;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// Defines the <see cref="BillboardSet"/> movable object.
	/// </summary>
	public partial class BillboardSet : MovableObject
	{
		internal unsafe Ogre.BillboardSet* realObject;

		internal List<Billboard> billboards = new List<Billboard>();

		public Billboard CreateBillboard( Vec3 position )
		{
			ColorValue color = new ColorValue( 1, 1, 1 );
			return CreateBillboard( position, color );
		}

		public List<Billboard> Billboards
		{
			get { return billboards; }
		}

		protected override void Dispose( bool dispose )
		{
			// Both branches run the same steps; the finally makes base.Dispose run even if
			// ReleaseUnmanaged throws.
			if( dispose )
				unsafe
				{
					try
					{
						ReleaseUnmanaged();
					}
					finally
					{
						base.Dispose( dispose );
					}
				}
			else
				unsafe
				{
					try
					{
						ReleaseUnmanaged();
					}
					finally
					{
						base.Dispose( dispose );
					}
				}

		}
	}
}
