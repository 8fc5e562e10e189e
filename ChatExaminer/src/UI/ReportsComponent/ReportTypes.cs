namespace ChatExaminer.UI.ReportsComponent
{
	/// <summary>
	/// The form of a report.
	/// </summary>
	public enum ReportScheme
	{
		Undefined,
		HTML,
		XML
	}

	/// <summary>
	/// What a report holds: the whole workspace, the items marked for export, or the bookmarked
	/// items.
	/// </summary>
	public enum ReportMode
	{
		Undefined,
		All,
		Selected,
		BookMarks
	}

	public delegate void ModeChangedEventHandler(ReportManager sender, ReportMode mode);
	public delegate void SelSchemeChangedEventHandler(ReportManager sender, ReportScheme scheme);
	public delegate void TargetChangedEventHandler(ReportManager sender, string target);
	public delegate void ReportedEventHandler(ReportManager sender);
}
