/*
 * A Windows Forms button that paints its own background, image, text and border, picking the
 * border style from the tracked hover and left-press flags and the Checked value. While the
 * private State is anything but Normal, pressing the left button raises a click at once and starts
 * a repeat timer that keeps raising clicks while the pointer stays held inside. OnClick drops
 * every click not tagged with the ClickArgs singleton during that mode, so only those repeated
 * clicks reach handlers. Releasing the button or disabling the control moves State to Disabled,
 * which stops the timer.
 */
using System.Windows.Forms;
using System.Drawing;

namespace App.Controls
{
	internal partial class ImageButton : Button
	{
		/// <summary>
		/// Set by the mouse handlers; together they choose the border style and decide whether a
		/// repeat tick raises a click.
		/// </summary>
		private bool mouseOver = false;
		private bool mouseDown = false;
		private bool isChecked = false;

		private Image imageEnabled = null;
		private Image imageDisabled = null;

		private ToolTip toolTip = null;

		private ImageState state;
		private System.Windows.Forms.Timer repeatTimer;
		private System.ComponentModel.IContainer components = new System.ComponentModel.Container();

		private int borderWidth = 1;
		private int imageIndexEnabled = -1;
		private int imageIndexDisabled = -1;
		private bool drawBackground = true;
		private string toolTipText = "";
		private Color borderColor = Color.Empty;
		/// <summary>
		/// Milliseconds before the first repeated click; the default of 500 is followed by ticks
		/// every 100.
		/// </summary>
		private int enabledInterval = 500;
		private int disabledInterval = 100;

		public ImageButton() : base() { Initialize(null, null); }

		public ImageButton(Image imageEnabled) : base()
		{
			Initialize(imageEnabled, null);
		}

		public ImageButton(Image imageEnabled, Image imageDisabled) : base()
		{
			Initialize(imageEnabled, imageDisabled);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		public Color BorderColor
		{
			get
			{
				return borderColor;
			}
			set
			{
				if (borderColor != value)
				{
					borderColor = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Windows Forms designer convention: the property is written to designer code only when a
		/// colour has been set.
		/// </summary>
		private bool ShouldSerializeBorderColor()
		{
			return borderColor != Color.Empty;
		}

		public int BorderWidth
		{
			get
			{
				return borderWidth;
			}
			set
			{
				// Values below 1 are clamped, so 0 or -3 become 1.
				if (value < 1) value = 1;

				if (borderWidth != value)
				{
					borderWidth = value;
					Invalidate();
				}
			}
		}

		public Image ImageEnabled
		{
			// An image assigned directly wins over the ImageList entry at ImageIndexEnabled.
			get
			{
				if (imageEnabled != null) return imageEnabled;

				Image image;
				try
				{
					if (ImageList != null && ImageIndexEnabled != -1)
						image = ImageList.Images[imageIndexEnabled];
					else
						image = null;
				}
				catch
				{
					image = null;
				}

				return image;
			}
			set
			{
				if (imageEnabled != value)
				{
					imageEnabled = value;
					Invalidate();
				}
			}
		}

		private bool ShouldSerializeImageEnabled()
		{
			return (imageEnabled != null);
		}

		public Image ImageDisabled
		{
			get
			{
				// Same lookup as ImageEnabled, using ImageIndexDisabled as the fallback index.
				if (imageDisabled != null) return imageDisabled;

				Image image;
				try
				{
					if (ImageList != null && ImageIndexDisabled != -1)
						image = ImageList.Images[imageIndexDisabled];
					else
						image = null;
				}
				catch
				{
					image = null;
				}

				return image;
			}
			set
			{
				if (imageDisabled != value)
				{
					imageDisabled = value;
					Invalidate();
				}
			}
		}

		public int ImageIndexEnabled
		{
			get
			{
				return imageIndexEnabled;
			}
			set
			{
				if (imageIndexEnabled != value)
				{
					imageIndexEnabled = value;
					Invalidate();
				}
			}
		}

		public int ImageIndexDisabled
		{
			get
			{
				return imageIndexDisabled;
			}
			set
			{
				if (imageIndexDisabled != value)
				{
					imageIndexDisabled = value;
					Invalidate();
				}
			}
		}

		public bool Checked
		{
			get
			{
				return isChecked;
			}
			set
			{
				if (isChecked != value)
				{
					isChecked = value;
					Invalidate();
				}
			}
		}

		public bool DrawBackground
		{
			get
			{
				return drawBackground;
			}
			set
			{
				if (drawBackground != value)
				{
					drawBackground = value;
					Invalidate();
				}
			}
		}

		public bool IsActive()
		{
			// Any state but Normal turns on repeat mode in OnMouseDown and click filtering in
			// OnClick.
			return State != ImageState.Normal;
		}

		public void SetDisabledState(bool value)
		{
			// Passing true enters repeat mode in the Disabled state with the timer stopped; false
			// returns to Normal.
			State = value ? ImageState.Disabled : ImageState.Normal;
		}

		private ImageState State
		{
			get
			{
				return state;
			}
			set
			{
				// Returning early on an unchanged value keeps a second mouse-down while Pressed
				// from restarting the timer.
				if (state == value)
					return;

				state = value;

				if (State == ImageState.Pressed)
				{
					RepeatTimer.Interval = EnabledInterval;
					RepeatTimer.Enabled = true;
					return;
				}

				if (State == ImageState.Hovered)
				{
					// Reached from the first tick after Pressed; the timer stays enabled, so later
					// ticks come at the shorter interval.
					RepeatTimer.Interval = DisabledInterval;
					return;
				}

				// Normal and Disabled both stop repeating.
				RepeatTimer.Enabled = false;
			}
		}

		public int EnabledInterval
		{
			get
			{
				return enabledInterval;
			}
			set
			{
				enabledInterval = value;
			}
		}

		public int DisabledInterval
		{
			get
			{
				return disabledInterval;
			}
			set
			{
				disabledInterval = value;
			}
		}

		private System.Windows.Forms.Timer RepeatTimer
		{
			get
			{
				return repeatTimer;
			}
		}

		public string ToolTipText
		{
			get
			{
				return toolTipText;
			}
			set
			{
				if (toolTipText != value)
				{
					toolTipText = value;
					// Created on first use and owned by components, so Dispose releases it.
					if (toolTip == null)
						this.toolTip = new ToolTip(components);
					toolTip.SetToolTip(this, value);
				}
			}
		}

		private void OnRepeatTimerTick(object sender, System.EventArgs e)
		{
			// Ticks keep coming after the pointer leaves, but clicks resume only once it returns
			// while still held.
			if (mouseDown && mouseOver)
			{
				OnClick(ClickArgs.GetInstance());
			}

			if (State == ImageState.Pressed)
			{
				State = ImageState.Hovered;
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);

			if (e.Button == System.Windows.Forms.MouseButtons.Left)
			{
				if ((!mouseDown) || (!mouseOver))
				{
					mouseDown = true;
					mouseOver = true;
					this.Invalidate();
				}

				// Raises the first click on press rather than release, then starts the repeat
				// timer through the State setter.
				if (IsActive())
				{
					OnClick(ClickArgs.GetInstance());
					State = ImageState.Pressed;
				}
			}
		}

		protected override void OnClick(System.EventArgs e)
		{
			// Ordinary clicks, including the one Button raises on release, are dropped while
			// active so each press isn't counted twice.
			if ((IsActive()) && (!(e is ClickArgs)))
				return;

			base.OnClick(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);

			if (e.Button == System.Windows.Forms.MouseButtons.Left)
			{
				if (mouseOver || mouseDown)
				{
					mouseOver = false;
					mouseDown = false;
					this.Invalidate();
				}

				// Stops repeating but stays active, so the next press again clicks and repeats.
				if (IsActive())
					State = ImageState.Disabled;
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			// Hover is recomputed from the pointer position on every move, which governs repeat
			// clicks and the inset border.
			bool inside = this.ClientRectangle.Contains(new Point(e.X, e.Y));

			if (mouseOver != inside)
			{
				mouseOver = inside;
				this.Invalidate();
			}
		}

		protected override void OnMouseEnter(System.EventArgs e)
		{
			if (!mouseOver)
			{
				mouseOver = true;
				this.Invalidate();
			}
			base.OnMouseEnter(e);
		}

		protected override void OnMouseLeave(System.EventArgs e)
		{
			if (mouseOver)
			{
				mouseOver = false;
				this.Invalidate();
			}
			base.OnMouseLeave(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			PaintBackground(e.Graphics);
			PaintImage(e.Graphics);
			PaintText(e.Graphics);
			PaintBorder(e.Graphics);
		}

		private void PaintBackground(Graphics g)
		{
			using (var brush = new SolidBrush(BackColor))
			{
				g.FillRectangle(brush, this.ClientRectangle);
			}
		}

		private void PaintText(Graphics g)
		{
			var text = this.Text;
			if (text == string.Empty)
				return;

			// The text box is inset by the border on each side: a 100x30 client area with width 2
			// gives a 96x26 box at (2,2).
			var rect = this.ClientRectangle;
			rect.X += BorderWidth;
			rect.Y += BorderWidth;
			rect.Width -= BorderWidth * 2;
			rect.Height -= BorderWidth * 2;

			var format = new StringFormat();

			// Column picks the horizontal Alignment, row picks the vertical LineAlignment.
			switch (this.TextAlign)
			{
				case ContentAlignment.TopLeft:
					format.Alignment = StringAlignment.Near;
					format.LineAlignment = StringAlignment.Near;
					break;
				case ContentAlignment.TopCenter:
					format.Alignment = StringAlignment.Center;
					format.LineAlignment = StringAlignment.Near;
					break;
				case ContentAlignment.TopRight:
					format.Alignment = StringAlignment.Far;
					format.LineAlignment = StringAlignment.Near;
					break;
				case ContentAlignment.MiddleLeft:
					format.Alignment = StringAlignment.Near;
					format.LineAlignment = StringAlignment.Center;
					break;
				case ContentAlignment.MiddleCenter:
					format.Alignment = StringAlignment.Center;
					format.LineAlignment = StringAlignment.Center;
					break;
				case ContentAlignment.MiddleRight:
					format.Alignment = StringAlignment.Far;
					format.LineAlignment = StringAlignment.Center;
					break;
				case ContentAlignment.BottomLeft:
					format.Alignment = StringAlignment.Near;
					format.LineAlignment = StringAlignment.Far;
					break;
				case ContentAlignment.BottomCenter:
					format.Alignment = StringAlignment.Center;
					format.LineAlignment = StringAlignment.Far;
					break;
				case ContentAlignment.BottomRight:
					format.Alignment = StringAlignment.Far;
					format.LineAlignment = StringAlignment.Far;
					break;
			}

			var color = this.ForeColor;
			using (var brush = new SolidBrush(color))
			using (format)
			{
				g.DrawString(text, this.Font, brush, rect, format);
			}
		}

		private void PaintBorder(Graphics g)
		{
			System.Windows.Forms.ButtonBorderStyle bs;

			// Order matters: a disabled control never shows the pressed inset, and a held press
			// outranks Checked or hover.
			if (!Enabled)
			{
				bs = Checked ? System.Windows.Forms.ButtonBorderStyle.Outset : System.Windows.Forms.ButtonBorderStyle.Solid;
			}
			else if ((mouseOver) && (mouseDown))
			{
				bs = System.Windows.Forms.ButtonBorderStyle.Inset;
			}
			else if ((Checked) || (mouseOver))
			{
				bs = System.Windows.Forms.ButtonBorderStyle.Outset;
			}
			else
			{
				bs = System.Windows.Forms.ButtonBorderStyle.Solid;
			}

			Color bc;
			Color btnc;

			// Solid draws every side in BackColor, so the border blends into the background.
			if (bs == System.Windows.Forms.ButtonBorderStyle.Solid)
			{
				bc = BackColor;
				btnc = BackColor;
			}
			else if (bs == System.Windows.Forms.ButtonBorderStyle.Outset)
			{
				// Outset puts BorderColor on the left and top sides; an empty BorderColor leaves
				// all sides in BackColor.
				if (!borderColor.IsEmpty)
				{
					bc = borderColor;
					btnc = BackColor;
				}
				else
				{
					bc = BackColor;
					btnc = BackColor;
				}
			}
			else
			{
				// Inset swaps this, putting BorderColor on the right and bottom sides.
				if (!borderColor.IsEmpty)
				{
					bc = BackColor;
					btnc = borderColor;
				}
				else
				{
					bc = BackColor;
					btnc = BackColor;
				}
			}

			// Arguments go left, top, right, bottom; bc colours left and top, btnc colours right
			// and bottom.
			System.Windows.Forms.ControlPaint.DrawBorder(g, this.ClientRectangle, bc, BorderWidth, bs, bc, BorderWidth, bs, btnc, BorderWidth, bs, btnc, BorderWidth, bs);
		}

		protected override void OnEnabledChanged(System.EventArgs e)
		{
			base.OnEnabledChanged(e);

			// Clearing the flags stops a button disabled mid-press from keeping its inset look or
			// receiving repeat clicks.
			if (!this.Enabled)
			{
				mouseOver = false;
				mouseDown = false;

				if (IsActive())
				{
					// Forcing Disabled stops the repeat timer but keeps the button active.
					if (State != ImageState.Disabled) State = ImageState.Disabled;
				}
			}

			this.Invalidate();
		}

		/// <summary>
		/// The shared instance is the tag OnClick checks by type to let repeat-mode clicks through.
		/// </summary>
		private class ClickArgs : System.EventArgs
		{
			private static ClickArgs instance;

			static ClickArgs()
			{
				instance = new ClickArgs();
			}

			public ClickArgs() { }

			public static ClickArgs GetInstance() { return instance; }
		}

		/// <summary>
		/// Normal means inactive; Pressed runs the timer at EnabledInterval, Hovered at
		/// DisabledInterval, and Disabled stops it.
		/// </summary>
		private enum ImageState
		{
			Normal = 0,
			Pressed = 1,
			Hovered = 2,
			Disabled = 3,
		}
	}
}
