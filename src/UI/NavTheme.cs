/*
 * Gives the dialogs a fixed look through lookups by name. Unknown colour names fall back to
 * SystemColors.Control, and any font name other than the title font gets the 10-point font.
 */
using System;
using System.Collections;
using System.Drawing;

namespace Torrimex.Obdatra.Common.UI
{
	public enum ThemeDimension
	{
		ScrollbarWidth,
		MenuWidth,
		TitleHeight
	}

	public enum ThemeLocation
	{
		TitlePanelAvailableRegion
	}

	/// <summary>
	/// The fonts, colours, sizes and places with which the dialogs draw themselves.
	/// </summary>
	public class NavTheme
	{
		private Hashtable _colors = new Hashtable();
		private Font _titleFont = new Font(FontFamily.GenericSansSerif, 12F, FontStyle.Bold);
		private Font _font = new Font(FontFamily.GenericSansSerif, 10F);

		public NavTheme()
		{
			_colors["DialogBackColor"] = Color.WhiteSmoke;
			_colors["DialogTitleBackColor"] = Color.SteelBlue;
			_colors["DialogTitleForeColor"] = Color.White;
			_colors["GridTitleBackColor"] = Color.LightSteelBlue;
			_colors["GridTitleForeColor"] = Color.Black;
		}

		public int GetDimension(ThemeDimension dimension)
		{
			// MenuWidth is 160, and every other dimension, ScrollbarWidth and TitleHeight alike,
			// is 60.
			return (dimension == ThemeDimension.MenuWidth) ? 160 : 60;
		}

		// DialogTitleFont, else the plain font
		public Font GetFont(string name)
		{
			return name == "DialogTitleFont" ? _titleFont : _font;
		}

		public Color GetColor(string name)
		{
			object color = _colors[name];
			// Colours are stored boxed in the Hashtable and are unboxed here.
			return color == null ? SystemColors.Control : (Color)color;
		}

		public Point GetLocation(ThemeLocation location)
		{
			// Every location is (0, 0).
			return Point.Empty;
		}
	}
}
