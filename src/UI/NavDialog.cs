/*
 * Lays out the control as a back panel with a centred title label along its top, plus an optional
 * menu in a strip at the right edge. Setting CurrentTheme applies the theme's colours and title
 * font, then reruns the layout. No layout happens while the theme is null, because the menu width
 * and title height both come from it. Derived dialogs place their contents inside
 * _availableRegion, below DialogContentsTop.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Torrimex.Obdatra.Common.UI
{
	/// <summary>
	/// A dialog that the dialog manager shows by its key: its title above its contents,
	/// and its menu beside them.
	/// </summary>
	public class NavDialog : UserControl
	{
		private string _key;
		private NavLabel _labelDialogTitle = new NavLabel();
		private NavMenu _dialogMenu;

		protected NavTheme _currentTheme;
		protected Panel _backPanel = new Panel();
		/// <summary>
		/// Client rectangle of the back panel, recomputed by each themed OnResize; until then it is
		/// Rectangle.Empty.
		/// </summary>
		protected Rectangle _availableRegion;

		public NavDialog(string key)
		{
			_key = key;
			_labelDialogTitle.TextAlign = ContentAlignment.MiddleCenter;
			_backPanel.Controls.Add(_labelDialogTitle);
			Controls.Add(_backPanel);
		}

		public string Key
		{
			get { return _key; }
		}

		public string DialogTitle
		{
			get { return _labelDialogTitle.Text; }
			set { _labelDialogTitle.Text = value; }
		}

		public NavMenu DialogMenu
		{
			get { return _dialogMenu; }
			set
			{
				// This keeps only the current menu as a child. The new menu gets its bounds at the
				// next OnResize, for example the one that a theme change runs.
				Controls.Remove(_dialogMenu);
				_dialogMenu = value;
				Controls.Add(_dialogMenu);
			}
		}

		public NavTheme CurrentTheme
		{
			get { return _currentTheme; }
			set
			{
				_currentTheme = value;
				RefreshTheme();
				// Called directly so that the new dimensions take effect even when the size has
				// not changed.
				OnResize(EventArgs.Empty);
			}
		}

		protected int DialogContentsTop
		{
			// With NavTheme's title height of 60 and the title at the panel's top, contents start
			// at y 60.
			get { return _labelDialogTitle.Bottom; }
		}

		protected virtual void RefreshTheme()
		{
			if (_currentTheme != null)
			{
				_backPanel.BackColor = _currentTheme.GetColor("DialogBackColor");
				_labelDialogTitle.BackColor = _currentTheme.GetColor("DialogTitleBackColor");
				_labelDialogTitle.ForeColor = _currentTheme.GetColor("DialogTitleForeColor");
				_labelDialogTitle.Font = _currentTheme.GetFont("DialogTitleFont");
			}
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);

			if (_currentTheme == null)
			{
				return;
			}

			int menuWidth = 0;
			if (_dialogMenu != null)
			{
				menuWidth = _currentTheme.GetDimension(ThemeDimension.MenuWidth);
				// For a client width of 800 and a menu width of 160, the menu spans x 640 to 800
				// and the back panel gets the first 640. With no menu, the panel takes the whole
				// width.
				_dialogMenu.Bounds = new Rectangle(ClientSize.Width - menuWidth, 0, menuWidth, ClientSize.Height);
			}
			_backPanel.Bounds = new Rectangle(0, 0, ClientSize.Width - menuWidth, ClientSize.Height);
			_availableRegion = _backPanel.ClientRectangle;
			_labelDialogTitle.Bounds = new Rectangle(
				_availableRegion.Left,
				_availableRegion.Top,
				_availableRegion.Width,
				_currentTheme.GetDimension(ThemeDimension.TitleHeight));
		}
	}

	/// <summary>
	/// A dialog that shows only its title, while the program is busy.
	/// </summary>
	public class NavBusyDialog : NavDialog
	{
		public NavBusyDialog(string key)
			: base(key)
		{
		}
	}

	public class NavLabel : Label
	{
	}
}
