/*
 * Routes keyboard, mouse, tick and render calls from the application to a tree of UI controls and
 * draws the mouse cursor over them. Each Do* entry point first drops PrimaryChildControl or
 * SecondaryChildControl if that control no longer reaches a ControlManager. Mouse buttons and
 * movement then go to PrimaryChildControl, while keys and the wheel go to SecondaryChildControl;
 * with neither set, the manager's own handler runs. DoRender resets CurrentCursor to
 * DefaultCursor, and DoRenderUI later draws whatever cursor is current, so DoRender must come
 * first for each frame's cursor choice to start from the default.
 */
using System;
using System.Windows.Forms;
using Engine.MathEx;
using Engine.Renderer;

namespace Engine.UISystem
{
	public abstract class ControlManager : EControl
	{
		private string defaultCursor;
		private string currentCursor;

		/// <summary>
		/// Control that receives button, double-click and move events ahead of the manager. It is
		/// internal, so other code in the assembly sets it.
		/// </summary>
		internal EControl PrimaryChildControl = null;
		/// <summary>
		/// Control that receives key and wheel events ahead of the manager. IsControlFocused
		/// reports whether it is set.
		/// </summary>
		internal EControl SecondaryChildControl = null;

		protected ControlManager()
		{
		}

		/// <summary>
		/// The two null-manager checks below recur in every Do* method, so a control that has left
		/// the tree stops getting input before any event reaches it.
		/// </summary>
		public bool DoKeyDown(KeyEventArgs e)
		{
			if (PrimaryChildControl != null)
			{
				ControlManager manager = PrimaryChildControl.GetControlManager;
				if (manager == null)
					PrimaryChildControl = null;
			}

			if (SecondaryChildControl != null)
			{
				ControlManager manager = SecondaryChildControl.GetControlManager;
				if (manager == null)
					SecondaryChildControl = null;
			}

			if (SecondaryChildControl != null)
				return SecondaryChildControl.OnKeyDown(e);

			return OnKeyDown(e);
		}

		public bool DoKeyPress(KeyPressEventArgs e)
		{
			if (PrimaryChildControl != null)
			{
				ControlManager manager = PrimaryChildControl.GetControlManager;
				if (manager == null)
					PrimaryChildControl = null;
			}

			if (SecondaryChildControl != null)
			{
				ControlManager manager = SecondaryChildControl.GetControlManager;
				if (manager == null)
					SecondaryChildControl = null;
			}

			if (SecondaryChildControl != null)
				return SecondaryChildControl.OnKeyPress(e);

			return OnKeyPress(e);
		}

		public bool DoKeyUp(KeyEventArgs e)
		{
			if (PrimaryChildControl != null)
			{
				ControlManager manager = PrimaryChildControl.GetControlManager;
				if (manager == null)
					PrimaryChildControl = null;
			}

			if (SecondaryChildControl != null)
			{
				ControlManager manager = SecondaryChildControl.GetControlManager;
				if (manager == null)
					SecondaryChildControl = null;
			}

			if (SecondaryChildControl != null)
				return SecondaryChildControl.OnKeyUp(e);

			return OnKeyUp(e);
		}

		public bool DoMouseDown(MouseButtons button)
		{
			if (PrimaryChildControl != null)
			{
				ControlManager manager = PrimaryChildControl.GetControlManager;
				if (manager == null)
					PrimaryChildControl = null;
			}
			if (SecondaryChildControl != null)
			{
				ControlManager manager = SecondaryChildControl.GetControlManager;
				if (manager == null)
					SecondaryChildControl = null;
			}

			if (PrimaryChildControl != null)
				return PrimaryChildControl.OnMouseDown(button);

			return OnMouseDown(button);
		}

		public bool DoMouseUp(MouseButtons button)
		{
			if (PrimaryChildControl != null)
			{
				ControlManager manager = PrimaryChildControl.GetControlManager;
				if (manager == null)
					PrimaryChildControl = null;
			}
			if (SecondaryChildControl != null)
			{
				ControlManager manager = SecondaryChildControl.GetControlManager;
				if (manager == null)
					SecondaryChildControl = null;
			}

			if (PrimaryChildControl != null)
				return PrimaryChildControl.OnMouseUp(button);

			return OnMouseUp(button);
		}

		public bool DoMouseDoubleClick(MouseButtons button)
		{
			if (PrimaryChildControl != null)
			{
				ControlManager manager = PrimaryChildControl.GetControlManager;
				if (manager == null)
					PrimaryChildControl = null;
			}
			if (SecondaryChildControl != null)
			{
				ControlManager manager = SecondaryChildControl.GetControlManager;
				if (manager == null)
					SecondaryChildControl = null;
			}

			if (PrimaryChildControl != null)
				return PrimaryChildControl.OnMouseDoubleClick(button);

			return OnMouseDoubleClick(button);
		}

		public void DoMouseMove(Vec2 mouse)
		{
			// Only screen managers correct the position for aspect ratio; every later step,
			// including the stored mousePosition, uses the corrected value.
			if (this is ScreenControlManager)
				mouse = EngineApp.Instance.ScreenGuiRenderer.CorrectAspectRatio(mouse, false);

			if (PrimaryChildControl != null)
			{
				ControlManager manager = PrimaryChildControl.GetControlManager;
				if (manager == null)
					PrimaryChildControl = null;
			}
			if (SecondaryChildControl != null)
			{
				ControlManager manager = SecondaryChildControl.GetControlManager;
				if (manager == null)
					SecondaryChildControl = null;
			}

			// With a primary control the manager's own OnMouseMove is skipped, so mousePosition is
			// stored here to keep the cursor quad drawn in DoRenderUI following the mouse.
			if (PrimaryChildControl != null)
			{
				PrimaryChildControl.OnMouseMove(PrimaryChildControl.ScreenToLocal(mouse));
				mousePosition = mouse;
				return;
			}
			OnMouseMove(mouse);
		}

		public bool DoMouseWheel(int delta)
		{
			if (PrimaryChildControl != null)
			{
				ControlManager manager = PrimaryChildControl.GetControlManager;
				if (manager == null)
					PrimaryChildControl = null;
			}
			if (SecondaryChildControl != null)
			{
				ControlManager manager = SecondaryChildControl.GetControlManager;
				if (manager == null)
					SecondaryChildControl = null;
			}

			if (SecondaryChildControl != null)
				return SecondaryChildControl.OnMouseWheel(delta);
			return OnMouseWheel(delta);
		}

		public void DoTick(float delta)
		{
			if (PrimaryChildControl != null)
			{
				ControlManager manager = PrimaryChildControl.GetControlManager;
				if (manager == null)
					PrimaryChildControl = null;
			}
			if (SecondaryChildControl != null)
			{
				ControlManager manager = SecondaryChildControl.GetControlManager;
				if (manager == null)
					SecondaryChildControl = null;
			}

			// Unlike input, ticking always goes to the manager itself; the checks above only clear
			// dead references.
			OnTick(delta);
		}

		public void DoRender()
		{
			// Resetting first means a cursor chosen during one frame lasts only until the next
			// DoRender.
			CurrentCursor = DefaultCursor;
			OnRenderWithChilds();
		}

		public void DoRenderUI(Engine.Renderer.GuiRenderer renderer)
		{
			// The tree is rendered in two calls, with the second argument false and then true; the
			// cursor quad is added after both.
			OnRenderUIWithChilds(renderer, false, false);
			OnRenderUIWithChilds(renderer, true, false);

			if (this is ScreenControlManager)
			{
				if (EngineApp.Instance.MouseRelativeMode)
					CurrentCursor = null;
			}

			// In relative mouse mode no cursor is drawn. Only screen managers also clear
			// CurrentCursor, so other managers keep the value.
			if (EngineApp.Instance.MouseRelativeMode)
				return;

			if (CurrentCursor != null && CurrentCursor != "")
			{
				Texture texture = TextureManager.Instance.Load(CurrentCursor, Texture.Type.Type2D, 0);
				if (texture != null)
				{
					Vec2i textureSize = texture.SourceSize;
					// The size is the texture's pixel size over ScreenTextureBaseSize, giving
					// screen units: a 32x32 texture with a base of 1024x768 gives about (0.031,
					// 0.042), centred on the mouse.
					Vec2 mult = textureSize.ToVec2() / ControlsWorld.Instance.ScreenTextureBaseSize;
					Rect rect = new Rect(-mult / 2.0f, mult / 2.0f);
					rect = rect + MousePosition;
					renderer.AddQuad(rect, new Rect(0, 0, 1, 1), texture, new ColorValue(1, 1, 1), true);
				}
			}
		}

		public string DefaultCursor
		{
			set { defaultCursor = value; }
			get { return defaultCursor; }
		}

		public string CurrentCursor
		{
			set { currentCursor = value; }
			get { return currentCursor; }
		}

		/// <summary>
		/// Moving to the centre and sending left and right button-up events lets any control still
		/// holding the mouse finish its press before both references are cleared.
		/// </summary>
		public void LostManagerFocus()
		{
			DoMouseMove(new Vec2(0.5f, 0.5f));
			DoMouseUp(MouseButtons.Left);
			DoMouseUp(MouseButtons.Right);

			PrimaryChildControl = null;
			SecondaryChildControl = null;
		}

		public abstract void PlaySound(string name);

		/// <summary>
		/// The stale-reference check runs only inside the Do* methods, so this can return true for
		/// a control that has since left the tree.
		/// </summary>
		public bool IsControlFocused()
		{
			return SecondaryChildControl != null;
		}

	}/// end of ControlManager

}
