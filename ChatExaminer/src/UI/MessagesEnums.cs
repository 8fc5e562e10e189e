namespace ChatExaminer.UI
{
	/// <summary>
	/// Which messages the filter keeps by time: all, those of a date, of the last week, or of a
	/// period.
	/// </summary>
	public enum MessagesPeriodEnum
	{
		All,
		Date,
		Week,
		Period
	}

	/// <summary>
	/// Which messages the filter keeps by direction: received, sent, or both.
	/// </summary>
	public enum MessagesDirectionEnum
	{
		In,
		Out,
		InOut
	}
}
