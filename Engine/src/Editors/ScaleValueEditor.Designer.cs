using System;
using System.Drawing;
using System.Windows.Forms;

namespace Editors
{
	partial class ScaleValueEditor
	{
		/// <summary>
		/// The type's combo box lists the ScaleType members in their order, then the X and Y
		/// text boxes.
		/// </summary>
		void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			comboBoxType = new ComboBox();
			label1 = new Label();
			label2 = new Label();
			label3 = new Label();
			textBoxX = new TextBox();
			textBoxY = new TextBox();
			SuspendLayout();
			label1.Location = new Point( 3, 6 );
			label1.Size = new Size( 40, 15 );
			label1.Text = "Type";
			comboBoxType.DropDownStyle = ComboBoxStyle.DropDownList;
			comboBoxType.Items.AddRange( Enum.GetNames( typeof( Engine.UISystem.EControl.ScaleType ) ) );
			comboBoxType.Location = new Point( 46, 3 );
			comboBoxType.Size = new Size( 140, 21 );
			comboBoxType.SelectedIndexChanged += comboBoxType_SelectedIndexChanged;
			label2.Location = new Point( 3, 33 );
			label2.Size = new Size( 40, 15 );
			label2.Text = "X";
			textBoxX.Location = new Point( 46, 30 );
			textBoxX.Size = new Size( 140, 20 );
			textBoxX.TextChanged += textBoxX_TextChanged;
			label3.Location = new Point( 3, 59 );
			label3.Size = new Size( 40, 15 );
			label3.Text = "Y";
			textBoxY.Location = new Point( 46, 56 );
			textBoxY.Size = new Size( 140, 20 );
			textBoxY.TextChanged += textBoxY_TextChanged;
			Controls.AddRange( new Control[] { label1, comboBoxType, label2, textBoxX, label3, textBoxY } );
			Size = new Size( 192, 82 );
			ResumeLayout( false );
			PerformLayout();
		}
	}
}
