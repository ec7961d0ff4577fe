/*
 * Draws a tool pane's caption bar, with two small buttons at its right end that act on the owning
 * DockPane. MeasureHeight leaves ButtonGap above and below the taller of the font and a button.
 * OnLayout puts the close button at the far right and the auto-hide button to its left. OnPaint
 * fits the caption text into the space left of the auto-hide button.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using App.Controls;
using WeifenLuo.WinFormsUI.Docking;

namespace EditorBase.Docking
{
	/// <summary>
	/// The caption of a tool window pane: its text, an auto-hide button and a close button.
	/// </summary>
	public class DockPaneCaption : DockPaneCaptionBase
	{
		const int ButtonSize = 16;
		const int ButtonGap = 3;

		ImageButton buttonAutoHide;
		ImageButton buttonClose;

		public DockPaneCaption(DockPane pane)
			: base(pane)
		{
			SetStyle(ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
				ControlStyles.OptimizedDoubleBuffer, true);

			// The button images are resources under hidden names, so the buttons show text.
			buttonAutoHide = new ImageButton();
			buttonAutoHide.Text = "-";
			buttonAutoHide.ToolTipText = "Auto Hide";
			buttonAutoHide.Click += ButtonAutoHide_Click;

			buttonClose = new ImageButton();
			buttonClose.Text = "x";
			buttonClose.ToolTipText = "Close";
			buttonClose.Click += ButtonClose_Click;

			Controls.Add(buttonAutoHide);
			Controls.Add(buttonClose);
		}

		protected override int MeasureHeight()
		{
			// For example, a 13-pixel font gives Math.Max(13, 16) + 6 = 22.
			return Math.Max(Font.Height, ButtonSize) + ButtonGap * 2;
		}

		protected override void OnLayout(LayoutEventArgs e)
		{
			// Centres the buttons vertically; a 22-pixel caption gives y = 3.
			int y = (ClientSize.Height - ButtonSize) / 2;
			buttonClose.Bounds = new Rectangle(ClientSize.Width - ButtonGap - ButtonSize, y, ButtonSize, ButtonSize);
			buttonAutoHide.Bounds = new Rectangle(buttonClose.Left - ButtonGap - ButtonSize, y, ButtonSize, ButtonSize);
			base.OnLayout(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			bool active = DockPane.IsActivated;
			e.Graphics.Clear(active ? SystemColors.ActiveCaption : SystemColors.InactiveCaption);
			// Math.Max keeps the width from going negative in a very narrow caption, and
			// EndEllipsis shortens text that does not fit.
			Rectangle textBounds = new Rectangle(ButtonGap, 0, Math.Max(0, buttonAutoHide.Left - ButtonGap * 2), ClientSize.Height);
			TextRenderer.DrawText(e.Graphics, DockPane.CaptionText, Font, textBounds,
				active ? SystemColors.ActiveCaptionText : SystemColors.InactiveCaptionText,
				TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
		}

		protected override void OnRefreshChanges()
		{
			Invalidate();
		}

		void ButtonAutoHide_Click(object sender, EventArgs e)
		{
			DockPane.DockState = DockHelper.ToggleAutoHideState(DockPane.DockState);
		}

		void ButtonClose_Click(object sender, EventArgs e)
		{
			DockPane.CloseActiveContent();
		}
	}
}
