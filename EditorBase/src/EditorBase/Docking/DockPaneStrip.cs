using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace EditorBase.Docking
{
	/// <summary>
	/// The tab strip of a dock pane: one tab per content in a row, the active one filled.
	/// </summary>
	public class DockPaneStrip : DockPaneStripBase
	{
		const int TabPadding = 6;

		public DockPaneStrip(DockPane pane)
			: base(pane)
		{
			SetStyle(ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
				ControlStyles.OptimizedDoubleBuffer, true);
		}

		protected override int MeasureHeight()
		{
			return Font.Height + TabPadding;
		}

		/// <summary>
		/// The tabs never scroll, so a repaint shows the tab.
		/// </summary>
		protected override void EnsureTabVisible(IDockContent content)
		{
			Invalidate();
		}

		protected override int HitTest(Point point)
		{
			for (int n = 0; n < Tabs.Count; n++)
			{
				if (GetTabBounds(Tabs[n]).Contains(point))
					return n;
			}
			return -1;
		}

		/// <summary>
		/// The tab's outline in screen coordinates, shown while the tab is dragged.
		/// </summary>
		public override GraphicsPath GetOutline(int index)
		{
			GraphicsPath path = new GraphicsPath();
			path.AddRectangle(RectangleToScreen(GetTabBounds(Tabs[index])));
			return path;
		}

		protected override Rectangle GetTabBounds(Tab tab)
		{
			int x = 0;
			foreach (Tab current in Tabs)
			{
				int width = TextRenderer.MeasureText(current.Content.DockHandler.TabText, Font).Width + TabPadding * 2;
				if (current == tab)
					return new Rectangle(x, 0, width, ClientSize.Height);
				x += width;
			}
			return Rectangle.Empty;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			e.Graphics.Clear(SystemColors.Control);
			foreach (Tab tab in Tabs)
			{
				Rectangle bounds = GetTabBounds(tab);
				if (tab.Content == DockPane.ActiveContent)
					e.Graphics.FillRectangle(SystemBrushes.Window, bounds);
				e.Graphics.DrawRectangle(SystemPens.ControlDark, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
				TextRenderer.DrawText(e.Graphics, tab.Content.DockHandler.TabText, Font, bounds, SystemColors.ControlText);
			}
		}

		protected override void OnRefreshChanges()
		{
			Invalidate();
		}
	}
}
