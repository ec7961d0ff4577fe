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
			string text = StringHelpers.DecodeBase64Unicode("");
			this.comboBox.Items.Add(text);
			foreach (string item in this.GetFontNames())
			{
				this.comboBox.Items.Add(item);
			}
			this.comboBox.SelectedIndex = 0;
			if (font != null)
			{
				for (int index = 0; index < this.comboBox.Items.Count; index++)
				{
					string text2 = (string)this.comboBox.Items[index];
					if (text2 == font.Name)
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
			string text = StringHelpers.DecodeBase64Unicode("RgBvAG4AdABzAA==");
			string text2 = StringHelpers.DecodeBase64Unicode("KgAuAGYAbwBuAHQAZABlAGYA");
			string[] array = VirtualDirectory.GetFiles(text, text2, SearchOption.AllDirectories);
			foreach (string path in array)
			{
				string text3 = "";
				try
				{
					Stream stream = VirtualFile.Open(path);
					StreamReader streamReader = new StreamReader(stream);
					while (text3 != null)
					{
						if (text3.Trim() == "")
						{
							text3 = streamReader.ReadLine();
							continue;
						}
						if (!text3.Trim().StartsWith(StringHelpers.DecodeBase64Unicode("LwAvAA==")))
						{
							break;
						}
						text3 = streamReader.ReadLine();
					}
					streamReader.Dispose();
					stream.Close();
				}
				catch (Exception ex)
				{
					Engine.Log.Warning(ex.Message);
				}
				if (!string.IsNullOrEmpty(text3))
				{
					list.Add(text3);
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
			this.textBox.Enabled = this.comboBox.SelectedIndex != 0;
			if (!this.textBox.Enabled)
			{
				this.textBox.Text = EngineApp.Instance.ScreenGuiRenderer.DefaultFont.Height.ToString();
			}
		}
	}
}
