using System;

namespace RennoVia.Controls.Wizard
{
	/// <summary>
	/// A page that WizardControl can show: identified by its symbolic name, told when it is
	/// entered, left, and when Next, Back or Cancel is pressed on it.
	/// </summary>
	public interface IWizardPage
	{
		int SymbolicName { get; set; }
		bool VisibleWizardPage { get; set; }
		WizardControl Wizard { get; set; }
		void OnEnterPage(EventArgs args);
		void OnLeavePage(EventArgs args);
		void OnNext(EventArgs args, ref int pageNext);
		void OnBack(EventArgs args, ref int pageBack);
		void OnCancel(EventArgs args);
	}

	/// <summary>
	/// The buttons of WizardControl.
	/// </summary>
	public enum WizardButtons
	{
		Next,
		Back,
		Cancel,
		Finish
	}
}
