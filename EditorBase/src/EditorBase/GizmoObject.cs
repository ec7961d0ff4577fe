/*
 * Abstract target that a transform gizmo edits: subclasses supply position, rotation and scale,
 * opt in to each manipulation, and may react when a modification begins, updates or ends.
 */
using Engine.MathEx;
using Engine.UISystem;
using Engine.EntitySystem;
using Engine.Renderer;

namespace EditorBase
{
	/// <summary>
	/// Defines an interface for transform gizmo.
	/// </summary>
	public abstract class GizmoObject
	{
		public abstract Vec3 Position { get; set; }

		public abstract Quat Rotation { get; set; }

		public abstract Vec3 Scale { get; set; }

		/// <summary>
		/// Every IsAllow method returns false by default, so a subclass must override it to enable
		/// that manipulation.
		/// </summary>
		public virtual bool IsAllowMove()
		{
			return false;
		}
		public virtual bool IsAllowRotate()
		{
			return false;
		}
		public virtual bool IsAllowScale()
		{
			return false;
		}

		protected internal virtual void OnBeginModify()
		{
		}
		protected internal virtual void OnEndModify()
		{
		}
		protected internal virtual void OnModifyUpdated()
		{
		}
	}
}
