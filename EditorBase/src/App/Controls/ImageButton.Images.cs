using System.Windows.Forms;
using System.Drawing;

namespace App.Controls
{
	internal partial class ImageButton
	{
		/// <summary>
		/// Sets the images and makes the repeat timer; the button paints itself.
		/// </summary>
		private void Initialize(Image imageEnabled, Image imageDisabled)
		{
			this.imageEnabled = imageEnabled;
			this.imageDisabled = imageDisabled;

			repeatTimer = new System.Windows.Forms.Timer(components);
			repeatTimer.Tick += OnRepeatTimerTick;

			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
		}

		/// <summary>
		/// Draws the image centred: the disabled one while the button is disabled, when it has one.
		/// </summary>
		private void PaintImage(Graphics g)
		{
			Image image = !Enabled && ImageDisabled != null ? ImageDisabled : ImageEnabled;
			if (image == null)
				return;
			g.DrawImage(image, (ClientSize.Width - image.Width) / 2, (ClientSize.Height - image.Height) / 2, image.Width, image.Height);
		}
	}
}
