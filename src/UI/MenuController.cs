using System;
using System.Collections;
using System.Xml;

using Torrimex.Obdatra.Common.UI;
using Torrimex.Toolkit.LanguageTranslation;

namespace Torrimex.Obdatra.UI
{
	public enum ApplicationDialogMenu
	{
		MasterStatusMenu
	}

	/// <summary>
	/// Builds the dialogs' menus from the definitions in Menus.xml, embedded in this library.
	/// </summary>
	public class MenuController
	{
		// Each button names its handler by its position in handlers
		public NavMenu GetMenu(ApplicationDialogMenu menu, ArrayList handlers, string dialogKey)
		{
			XmlDocument document = new XmlDocument();
			document.Load(typeof(MenuController).Assembly.GetManifestResourceStream("Menus.xml"));

			NavMenu navMenu = new NavMenu();
			navMenu.Name = dialogKey;
			foreach (XmlElement button in document.SelectNodes("/menus/menu[@name='" + menu + "']/panel/button"))
			{
				string values = button.GetAttribute("values");
				navMenu.AddButton(
					((XmlElement)button.ParentNode).GetAttribute("name"),
					button.GetAttribute("name"),
					new MultiButton(
						LT.Get(button.GetAttribute("text")),
						values.Length == 0 ? new string[0] : values.Split(','),
						(MultiChangedEventHandler)handlers[Int32.Parse(button.GetAttribute("handler"))]));
			}
			return navMenu;
		}
	}
}
