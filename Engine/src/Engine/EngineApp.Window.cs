using System.Drawing;
using System.Windows.Forms;
using Engine.Platform;

namespace Engine
{
	public partial class EngineApp
	{
		/// <summary>
		/// Makes the render window: a new form unless the host set <see cref="WindowControl"/> (a
		/// child control when only <see cref="ParentWindowControl"/> is set), with the title, video
		/// mode size and location; wires the input and window handlers and shows it.
		/// </summary>
		bool CreateWindow()
		{
			if( windowControl == null )
			{
				if( parentWindowControl != null )
				{
					windowControl = new Control();
					windowControl.Dock = DockStyle.Fill;
					parentWindowControl.Controls.Add( windowControl );
				}
				else
				{
					Form newForm = new Form();
					newForm.KeyPreview = true;
					// (-1, -1) leaves the placement to the system.
					if( defWindowLocation.X != -1 || defWindowLocation.Y != -1 )
					{
						newForm.StartPosition = FormStartPosition.Manual;
						newForm.Location = new Point( defWindowLocation.X, defWindowLocation.Y );
					}
					windowControl = newForm;
				}
			}

			windowControl.Text = windowTitle;
			windowControl.ClientSize = new Size( videoMode.Size.X, videoMode.Size.Y );

			windowControl.Resize += WindowControl_Resize;
			windowControl.KeyDown += WindowControl_KeyDown;
			windowControl.KeyPress += WindowControl_KeyPress;
			windowControl.KeyUp += WindowControl_KeyUp;
			windowControl.MouseDown += WindowControl_MouseDown;
			windowControl.MouseUp += WindowControl_MouseUp;
			windowControl.MouseDoubleClick += WindowControl_MouseDoubleClick;
			windowControl.MouseMove += WindowControl_MouseMove;
			windowControl.MouseWheel += WindowControl_MouseWheel;

			Form form = windowControl as Form;
			if( form != null )
			{
				form.Activated += WindowControl_Activated;
				form.Deactivate += WindowControl_Deactivate;
				form.FormClosing += delegate( object sender, FormClosingEventArgs e ) { e.Cancel = !OnClose(); };
			}

			// A fullscreen start is applied by the first idle pass, as a later switch is.
			needToSetVideoMode = fullScreen;

			if( windowShow )
				windowControl.Show();

			if( useSystemMouseDeviceForRelativeMode )
				SystemMouseDevice.Init( (int)windowControl.Handle );

			return true;
		}
	}
}
