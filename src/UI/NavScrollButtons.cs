/*
 * Builds one button for each NavScrollButton value and stacks them as equal-height rows filling
 * the control. Each click raises ButtonClicked with the value kept in that button's Tag.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Torrimex.Obdatra.Common.UI
{
	public enum NavScrollButton
	{
		TopOfList,
		UpOnePage,
		UpOneItem,
		DownOneItem,
		DownOnePage,
		BottomOfList
	}

	public delegate void NavScrollButtonClickedDelegate(object sender, NavScrollButtonClickedEventArgs e);

	public class NavScrollButtonClickedEventArgs : EventArgs
	{
		private NavScrollButton _button;

		public NavScrollButtonClickedEventArgs(NavScrollButton button)
		{
			_button = button;
		}

		public NavScrollButton Button
		{
			get { return _button; }
		}
	}

	/// <summary>
	/// A column of six buttons that scroll a grid, one for each NavScrollButton, top to bottom.
	/// </summary>
	public class NavScrollButtons : UserControl
	{
		private static string[] _texts = new string[] { "Top", "Page Up", "Up", "Down", "Page Down", "End" };

		public event NavScrollButtonClickedDelegate ButtonClicked;

		public NavScrollButtons()
		{
			for (int index = 0; index < _texts.Length; index++)
			{
				Button button = new Button();
				button.Text = _texts[index];
				// The cast works because the enum values run 0 to 5 in the same order as _texts.
				button.Tag = (NavScrollButton)index;
				button.Click += new EventHandler(Button_Click);
				Controls.Add(button);
			}
		}

		public NavTheme CurrentTheme
		{
			set { Font = value.GetFont("ButtonFont"); }
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			// Integer division: a height of 305 gives six buttons of 50 and leaves 5 pixels blank
			// at the bottom.
			int height = ClientSize.Height / _texts.Length;
			// Controls keeps the order of adding, so index here matches _texts and the enum.
			for (int index = 0; index < Controls.Count; index++)
			{
				Controls[index].Bounds = new Rectangle(0, index * height, ClientSize.Width, height);
			}
		}

		private void Button_Click(object sender, EventArgs e)
		{
			if (ButtonClicked != null)
			{
				ButtonClicked(this, new NavScrollButtonClickedEventArgs((NavScrollButton)((Button)sender).Tag));
			}
		}
	}
}
