using System;
using System.Windows.Forms;

namespace Torrimex.Obdatra.Common.UI
{
	public delegate void NavMessageResponseDelegate(object sender, NavMessageResponseEventArgs e);

	public class NavMessageResponseEventArgs : EventArgs
	{
		private bool _confirmed;

		public NavMessageResponseEventArgs(bool confirmed)
		{
			_confirmed = confirmed;
		}

		public bool Confirmed
		{
			get { return _confirmed; }
		}
	}

	/// <summary>
	/// Shows the program's dialogs, one above the other, and its messages; the main program implements it.
	/// </summary>
	public interface IDialogManager
	{
		NavDialog TopDialog { get; }
		void RegisterDialog(NavDialog dialog);
		void OpenDialog(string key);
		void CloseDialog();
		void ShowMessageOkCancel(string message, string title, NavMessageResponseDelegate response);
		void ShowMessageReturn(string message, string title);
	}

	/// <summary>
	/// The program's application context, whose main form's thread is the GUI thread.
	/// </summary>
	public class SingletonApplicationContext : ApplicationContext
	{
		private static SingletonApplicationContext _instance = new SingletonApplicationContext();
		public static SingletonApplicationContext Instance
		{
			get { return _instance; }
		}

		private SingletonApplicationContext()
		{
		}

		// Runs the delegate on the GUI thread: at once when already there or when there is no main form
		public static void Invoke(Delegate method, bool wait, params object[] args)
		{
			Form mainForm = _instance.MainForm;
			if (mainForm == null || !mainForm.InvokeRequired)
			{
				method.DynamicInvoke(args);
			}
			else if (wait)
			{
				mainForm.Invoke(method, args);
			}
			else
			{
				mainForm.BeginInvoke(method, args);
			}
		}
	}
}
