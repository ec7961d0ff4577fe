/*
 * Declares nested types of the partial Gizmo class: an axis-hit flag set used by its debug drawer,
 * and enums for the transform space and the active manipulation mode.
 */
using System.Drawing.Design;
using Engine;
using Engine.Renderer;
using Engine.MathEx;
using Engine.FileSystem;
using Engine.EntitySystem;
using Engine.UISystem;
using Engine.Utils;

namespace EditorBase
{
	/// <summary>
	/// Specifies the base class for editor gizmo functionality.
	/// </summary>
	public abstract partial class Gizmo
	{
		private partial class GizmoDebugDrawer : GizmoPart
		{
			private struct AxisHit
			{
				public bool X;
				public bool Y;
				public bool Z;

				public AxisHit( bool x, bool y, bool z )
				{
					X = x;
					Y = y;
					Z = z;
				}

				/// <summary>
				/// Counts the set axes, from 0 to 3; for example, X and Z set gives 2.
				/// </summary>
				public int CountSetFlags()
				{
					int count = X ? 1 : 0;
					count += Y ? 1 : 0;
					return count + ( Z ? 1 : 0 );
				}
			}
		}

		public enum TransformModes
		{
			World,
			Local
		}

		public enum Modes
		{
			None,
			Position,
			Rotation,
			Scale,
		}
	}
}
