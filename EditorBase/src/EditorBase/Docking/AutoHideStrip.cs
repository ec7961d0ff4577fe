/*
 * Paints and hit-tests the tabs of auto-hidden panes on all four sides of the dock panel.
 * GetTabBounds is the single source of tab rectangles: it walks a side's panes in order and adds
 * up measured text widths, and both HitTest and OnPaint go through it, so clicks match what is
 * drawn. The constructor subscribes to the panel's Layout event and Dispose unsubscribes, so the
 * z-order check runs only while the strip is alive.
 */
using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace EditorBase.Docking
{
	/// <summary>
	/// The tabs of the auto-hidden panes along the four sides of the dock panel.
	/// </summary>
	public class AutoHideStrip : AutoHideStripBase
	{
		/// <summary>
		/// Added once to the font height for the strip's thickness, and twice, once per end, to
		/// each tab's length.
		/// </summary>
		const int TabPadding = 6;

		/// <summary>
		/// HitTest checks the sides in this order and returns the first tab containing the point.
		/// </summary>
		static readonly DockState[] autoHideStates = { DockState.DockTopAutoHide, DockState.DockBottomAutoHide,
			DockState.DockLeftAutoHide, DockState.DockRightAutoHide };

		public AutoHideStrip(DockPanel panel)
			: base(panel)
		{
			SetStyle(ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
				ControlStyles.OptimizedDoubleBuffer, true);
			// Removed again in Dispose, so the panel stops calling into a disposed strip.
			panel.Layout += DockPanel_Layout;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				DockPanel.Layout -= DockPanel_Layout;
			base.Dispose(disposing);
		}

		/// <summary>
		/// The strip covers the whole panel, and the base class clips it to the tabs with a window
		/// region. Mono's windows ignore regions, so the strip keeps itself behind the dock windows.
		/// </summary>
		void DockPanel_Layout(object sender, LayoutEventArgs e)
		{
			// In WinForms the last child index is the back of the z-order, so SendToBack runs only
			// when the strip is not already there.
			if (Parent != null && Parent.Controls.GetChildIndex(this) != Parent.Controls.Count - 1)
				SendToBack();
		}

		protected override int MeasureHeight()
		{
			return Font.Height + TabPadding;
		}

		protected override IDockContent HitTest(Point point)
		{
			foreach (DockState state in autoHideStates)
			{
				foreach (Pane pane in GetPanes(state))
				{
					foreach (Tab tab in pane.AutoHideTabs)
					{
						if (GetTabBounds(tab).Contains(point))
							return tab.Content;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Tabs follow each other along their side's strip, each as long as its text.
		/// </summary>
		protected override Rectangle GetTabBounds(Tab tab)
		{
			DockState state = tab.Content.DockHandler.DockState;
			Rectangle strip = GetTabStripRectangle(state);
			bool vertical = state == DockState.DockLeftAutoHide || state == DockState.DockRightAutoHide;
			// Tabs start at the strip's top on the left and right sides and at its left end on the
			// top and bottom sides. For example, if the strip starts at X 0 and the first tab's
			// text measures 24, that tab spans 0 to 36 and the next one starts at 36.
			int offset = vertical ? strip.Y : strip.X;
			foreach (Pane pane in GetPanes(state))
			{
				foreach (Tab current in pane.AutoHideTabs)
				{
					int length = TextRenderer.MeasureText(current.Content.DockHandler.TabText, Font).Width + TabPadding * 2;
					if (current == tab)
						return vertical ? new Rectangle(strip.X, offset, strip.Width, length) : new Rectangle(offset, strip.Y, length, strip.Height);
					offset += length;
				}
			}
			// A tab not found on its own side gives an empty rectangle, which contains no point.
			return Rectangle.Empty;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			e.Graphics.Clear(SystemColors.AppWorkspace);
			using (StringFormat verticalFormat = new StringFormat(StringFormatFlags.DirectionVertical))
			{
				verticalFormat.Alignment = StringAlignment.Center;
				verticalFormat.LineAlignment = StringAlignment.Center;
				foreach (DockState state in autoHideStates)
				{
					e.Graphics.FillRectangle(SystemBrushes.Control, GetTabStripRectangle(state));
					foreach (Pane pane in GetPanes(state))
					{
						foreach (Tab tab in pane.AutoHideTabs)
						{
							Rectangle bounds = GetTabBounds(tab);
							// One pixel is taken off the width and height so the right and bottom
							// edges of the outline stay inside the bounds.
							e.Graphics.DrawRectangle(SystemPens.ControlDark, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
							string text = tab.Content.DockHandler.TabText;
							// Side tabs use GDI+ vertical text, because TextRenderer has no
							// vertical direction flag.
							if (state == DockState.DockLeftAutoHide || state == DockState.DockRightAutoHide)
								e.Graphics.DrawString(text, Font, SystemBrushes.ControlText, bounds, verticalFormat);
							else
								TextRenderer.DrawText(e.Graphics, text, Font, bounds, SystemColors.ControlText);
						}
					}
				}
			}
		}

		protected override void OnRefreshChanges()
		{
			Invalidate();
		}
	}
}
