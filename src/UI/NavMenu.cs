using System;
using System.Collections;
using System.Windows.Forms;

namespace Torrimex.Obdatra.Common.UI
{
	/// <summary>
	/// A dialog's menu: named panels of buttons, one panel shown at a time.
	/// </summary>
	public class NavMenu : UserControl
	{
		private Hashtable _panels = new Hashtable();

		public NavTheme CurrentTheme
		{
			set { Font = value.GetFont("ButtonFont"); }
		}

		// Adds the button below the panel's others; the first panel is shown first
		public void AddButton(string panelName, string buttonName, MultiButton button)
		{
			Panel panel = (Panel)_panels[panelName];
			if (panel == null)
			{
				panel = new Panel();
				panel.Dock = DockStyle.Fill;
				panel.Visible = (_panels.Count == 0);
				_panels[panelName] = panel;
				Controls.Add(panel);
			}
			button.Name = buttonName;
			button.Height = 70;
			button.Dock = DockStyle.Top;
			panel.Controls.Add(button);
			button.BringToFront();
		}

		public MultiButton GetButton(string panelName, string buttonName)
		{
			return (MultiButton)((Panel)_panels[panelName]).Controls[buttonName];
		}

		public void SetCurrentPanel(string panelName)
		{
			foreach (DictionaryEntry entry in _panels)
			{
				((Panel)entry.Value).Visible = ((string)entry.Key == panelName);
			}
		}
	}
}
