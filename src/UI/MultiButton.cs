/*
 * Provides the button that MenuController places in menus, and the event that it raises. Each
 * click moves on to the next of the button's values and hands that value to the handler inside
 * MultiChangedEventArgs. The shown text is rebuilt from the main text and the additional text
 * whenever either one changes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Torrimex.Obdatra.Common.UI
{
	public enum ButtonState
	{
		Normal,
		UnavailableEnabled
	}

	public delegate void MultiChangedEventHandler(object sender, MultiChangedEventArgs e);

	public class MultiEventTemplate
	{
		private string _domainData;

		public MultiEventTemplate(string domainData)
		{
			_domainData = domainData;
		}

		public string DomainData
		{
			get { return _domainData; }
		}
	}

	public class MultiChangedEventArgs : EventArgs
	{
		private MultiEventTemplate _eventTemplate;

		public MultiChangedEventArgs(MultiEventTemplate eventTemplate)
		{
			_eventTemplate = eventTemplate;
		}

		public MultiEventTemplate EventTemplate
		{
			get { return _eventTemplate; }
		}
	}

	/// <summary>
	/// A menu button with a second line of text, and values that each click moves on through.
	/// While UnavailableEnabled it is drawn greyed and does not call its handler.
	/// </summary>
	public class MultiButton : Button
	{
		private string _text = String.Empty;
		private string _additionalButtonText = String.Empty;
		private string[] _values;
		/// <summary>
		/// Starts at 0, so without SetValue the first click selects the second value. It is -1
		/// after SetValue with a value not in the list, so the next click selects the first value.
		/// </summary>
		private int _valueIndex;
		private ButtonState _state;
		private MultiChangedEventHandler _handler;

		public MultiButton(string text, string[] values, MultiChangedEventHandler handler)
		{
			_values = values;
			_handler = handler;
			Text = text;
		}

		public ButtonState State
		{
			get { return _state; }
			set
			{
				_state = value;
				// Only the text colour changes. Enabled is left as it is, so clicks still arrive
				// and OnClick filters them.
				ForeColor = (value == ButtonState.Normal) ? SystemColors.ControlText : SystemColors.GrayText;
			}
		}

		// Shown above the additional text
		public override string Text
		{
			set
			{
				_text = value;
				// Example: Text "Mode" with additional text "Auto" shows "Mode\nAuto". The getter
				// is inherited, so reading Text returns this combined string.
				base.Text = _text + "\n" + _additionalButtonText;
			}
		}

		public string AdditionalButtonText
		{
			get { return _additionalButtonText; }
			set
			{
				_additionalButtonText = value;
				// Setting Text again rebuilds the combined string from the stored main text.
				Text = _text;
			}
		}

		// Selects and shows the value
		public void SetValue(string domainData)
		{
			_valueIndex = Array.IndexOf(_values, domainData);
			AdditionalButtonText = domainData;
		}

		protected override void OnClick(EventArgs e)
		{
			// Calls the base first, so Click subscribers run even while the button is unavailable.
			base.OnClick(e);
			if (_state != ButtonState.Normal)
			{
				return;
			}

			string domainData = null;
			if (_values.Length > 0)
			{
				// Example: values A, B and C at index 2 wrap to 0 and pass A. With no values, the
				// handler gets null domain data. The shown text is not changed here.
				_valueIndex = (_valueIndex + 1) % _values.Length;
				domainData = _values[_valueIndex];
			}
			_handler(this, new MultiChangedEventArgs(new MultiEventTemplate(domainData)));
		}
	}
}
