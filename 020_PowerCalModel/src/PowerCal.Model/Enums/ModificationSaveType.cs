namespace PowerCal.Model.Enums
{
	/// <summary>
	/// Describes how the value for a simple item should be stored in hte &lt;CHANGE NAME="xy" VALUE="z"/&gt; tag
	/// </summary>
	public enum ModificationSaveType
	{
		/// <summary>
		/// stores the value that is currently given without reference to a base
		/// </summary>
		Absolute,

		/// <summary>
		/// stores a difference to the value given after the modification
		/// </summary>
		Diff,

		/// <summary>
		/// store a percentage difference to the value given after the modification
		/// </summary>
		Percentage
	}
}
