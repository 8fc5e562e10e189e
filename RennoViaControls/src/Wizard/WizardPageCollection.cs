using System.Windows.Forms;
using System;
using RennoVia.Controls.Common;


namespace RennoVia.Controls.Wizard
{
	/// <summary>
	/// Strongly typed collection of WizardPage
	/// </summary>
	public class WizardPageCollection : CollectionWithEvents
	{
		/// <summary>
		/// Add a WizardPage to Collection
		/// </summary>
		public IWizardPage Add(IWizardPage value)
		{
			// Returns the same instance so calls can be chained, for example "var p =
			// pages.Add(new InteriorPage());".
			base.List.Add(value);
			return value;
		}

		/// <summary>
		/// Add a range of WizardPages to Collection
		/// </summary>
		public void AddRange(IWizardPage[] values)
		{
			foreach(IWizardPage value in values)
				this.Add(value);
		}

		/// <summary>
		///  Remove a WizardPage to Collection
		/// </summary>
		/// <param name="value"></param>
		public void Remove(IWizardPage value)
		{
			base.List.Remove(value);
		}

		/// <summary>
		/// Insert a WizardPage at a position in Collection
		/// </summary>
		/// <param name="index"></param>
		/// <param name="value"></param>
		public void Insert(int index, IWizardPage value)
		{
			base.List.Insert(index, value);
		}

		/// <summary>
		/// Test if the collection contain a specific WizardPage
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public bool Contains(IWizardPage value)
		{
			return(base.List.Contains(value));
		}

		/// <summary>
		/// Indicate the index of a WizardPage in the collection
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public int IndexOf(IWizardPage value)
		{
			return base.List.IndexOf(value);
		}

		/// <summary>
		/// Get a specific WizardPage from this index
		/// </summary>
		public IWizardPage this[int index]
		{
			get 
			{
				// Out-of-range indexes give null instead of throwing: -1 matches an IndexOf miss,
				// and a value of Count or more means past the end. Other negative values still
				// reach List and throw.
				if ( index==-1 ) return null;
				if ( index>=base.Count ) return null;
				else
					return base.List[index] as IWizardPage;
			} 
		}
	}
}
