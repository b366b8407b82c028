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
		Save,

		/// <summary>
		/// stores a difference to the value given after the modification
		/// </summary>
		PreserveDifference,

		/// <summary>
		/// store a percentage difference to the value given after the modification
		/// </summary>
		PreserveChange,

		/// <summary>
		/// writes the value into the open table at once (a legacy overlay)
		/// </summary>
		ImmediateTableWrite,

		/// <summary>
		/// stores the value in the file only
		/// </summary>
		FileSaveOnly
	}
}
