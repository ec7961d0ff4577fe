using System.Drawing;
using System.Windows.Forms;

namespace FontSelection
{
	internal partial class FontPickerControl
	{
		/// <summary>
		/// The font names' combo box and the height's text box.
		/// </summary>
		void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			comboBox = new ComboBox();
			label = new Label();
			textBox = new TextBox();
			label2 = new Label();
			SuspendLayout();
			label.Location = new Point( 3, 6 );
			label.Size = new Size( 45, 15 );
			label.Text = "Font";
			comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			comboBox.Location = new Point( 51, 3 );
			comboBox.Size = new Size( 140, 21 );
			comboBox.SelectedIndexChanged += comboBox_SelectedIndexChanged;
			label2.Location = new Point( 3, 33 );
			label2.Size = new Size( 45, 15 );
			label2.Text = "Height";
			textBox.Location = new Point( 51, 30 );
			textBox.Size = new Size( 140, 20 );
			Controls.AddRange( new Control[] { label, comboBox, label2, textBox } );
			Size = new Size( 197, 56 );
			ResumeLayout( false );
			PerformLayout();
		}
	}
}
