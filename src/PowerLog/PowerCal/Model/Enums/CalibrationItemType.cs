namespace PowerCal.Model.Enums
{
	/// <summary>
	/// Values follow the number of axes: Scalar none, Function one, Map two.
	/// </summary>
	public enum CalibrationItemType
    {
		/// <summary>
		/// scalar value
		/// </summary>
		Scalar,

		/// <summary>
		/// 1 axes information
		/// </summary>
		Function,

		/// <summary>
		/// 2 axes information
		/// </summary>
		Map
	};
}
