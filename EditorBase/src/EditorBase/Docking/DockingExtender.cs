using WeifenLuo.WinFormsUI.Docking;

namespace EditorBase.Docking
{
	/// <summary>
	/// The instance constructor does nothing; all work happens in the static ApplySchema.
	/// </summary>
	public class DockingExtender
	{
		public DockingExtender()
		{
		}

		/// <summary>
		/// Replaces the caption, auto-hide strip and pane strip factories on the extender of this
		/// panel's theme, so panes created afterwards use the custom types. Call it before panes are
		/// created.
		/// </summary>
		public static void ApplySchema(DockPanel dockPanel)
		{
			DockPanelExtender extender = dockPanel.Theme.Extender;

			extender.DockPaneCaptionFactory = new DefaultDockPaneCaptionFactory();
			extender.AutoHideStripFactory = new DefaultAutoHideStripFactory();
			extender.DockPaneStripFactory = new DefaultDockPaneStripFactory();
		}

		#region Factories

		class DefaultDockPaneStripFactory : DockPanelExtender.IDockPaneStripFactory
		{
			public DockPaneStripBase CreateDockPaneStrip(DockPane pane)
			{
				return new DockPaneStrip(pane);
			}
		}

		class DefaultAutoHideStripFactory : DockPanelExtender.IAutoHideStripFactory
		{
			public AutoHideStripBase CreateAutoHideStrip(DockPanel panel)
			{
				return new AutoHideStrip(panel);
			}
		}
		
		class DefaultDockPaneCaptionFactory : DockPanelExtender.IDockPaneCaptionFactory
		{
			public DockPaneCaptionBase CreateDockPaneCaption(DockPane pane)
			{
				return new DockPaneCaption(pane);
			}
		}
		#endregion
	}
}
