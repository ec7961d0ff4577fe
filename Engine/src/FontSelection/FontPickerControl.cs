/*
 * A font chooser made of a combo box of font names and a text box holding the height. The first
 * combo entry stands for no font. The names are taken from font definition files found through the
 * virtual file system. The constructor selects the given font's name and height, or the first
 * entry and the default renderer font's height. SelectedFont turns the current choice into a font
 * loaded through the font manager, or gives null for the first entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using Engine;
using Engine.FileSystem;
using Engine.Renderer;

namespace FontSelection
{
	internal partial class FontPickerControl : UserControl
	{
		private IContainer components;

		private ComboBox comboBox;

		private Label label;

		private TextBox textBox;

		private Label label2;

		public FontPickerControl(Engine.Renderer.Font font)
		{
			this.InitializeComponent();
			string noFont = StringHelpers.DecodeBase64Unicode("");
			// This entry sits at index 0, which SelectedFont and the selection handler treat as no
			// font.
			this.comboBox.Items.Add(noFont);
			foreach (string item in this.GetFontNames())
			{
				this.comboBox.Items.Add(item);
			}
			this.comboBox.SelectedIndex = 0;
			if (font != null)
			{
				// There is no break, so if a name appears more than once, the last matching entry
				// is selected.
				for (int index = 0; index < this.comboBox.Items.Count; index++)
				{
					string name = (string)this.comboBox.Items[index];
					if (name == font.Name)
					{
						this.comboBox.SelectedIndex = index;
					}
				}
			}
			if (font != null)
			{
				this.textBox.Text = font.Height.ToString();
				return;
			}
			this.textBox.Text = EngineApp.Instance.ScreenGuiRenderer.DefaultFont.Height.ToString();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.components != null)
				{
					this.components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private List<string> GetFontNames()
		{
			List<string> list = new List<string>();
			string folder = StringHelpers.DecodeBase64Unicode("RgBvAG4AdABzAA==");
			string pattern = StringHelpers.DecodeBase64Unicode("KgAuAGYAbwBuAHQAZABlAGYA");
			string[] files = VirtualDirectory.GetFiles(folder, pattern, SearchOption.AllDirectories);
			foreach (string path in files)
			{
				string line = "";
				try
				{
					Stream stream = VirtualFile.Open(path);
					StreamReader streamReader = new StreamReader(stream);
					// Blank lines and lines that begin with the decoded marker are skipped. The
					// first other line is kept as the font name. If the file runs out first, line
					// becomes null.
					while (line != null)
					{
						if (line.Trim() == "")
						{
							line = streamReader.ReadLine();
							continue;
						}
						if (!line.Trim().StartsWith(StringHelpers.DecodeBase64Unicode("LwAvAA==")))
						{
							break;
						}
						line = streamReader.ReadLine();
					}
					streamReader.Dispose();
					stream.Close();
				}
				catch (Exception ex)
				{
					Engine.Log.Warning(ex.Message);
				}
				// A null or empty result adds nothing, so such a file contributes no name.
				if (!string.IsNullOrEmpty(line))
				{
					list.Add(line);
				}
			}
			return list;
		}

		public Engine.Renderer.Font SelectedFont()
		{
			if (this.comboBox.SelectedIndex <= 0)
			{
				return null;
			}
			// If the height text does not parse, the default font's height is used.
			float height = EngineApp.Instance.ScreenGuiRenderer.DefaultFont.Height;
			try
			{
				height = float.Parse(this.textBox.Text);
			}
			catch
			{
			}
			string name = (string)this.comboBox.SelectedItem;
			return FontManager.Instance.LoadFont(name, height);
		}

		private void comboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Choosing the no-font entry disables the height box and resets it to the default
			// height.
			this.textBox.Enabled = this.comboBox.SelectedIndex != 0;
			if (!this.textBox.Enabled)
			{
				this.textBox.Text = EngineApp.Instance.ScreenGuiRenderer.DefaultFont.Height.ToString();
			}
		}
	}
}
