namespace PowerCal.Interfaces.Enums
{
    /// <summary>
    /// The maker whose controller a calibration (and its template) is for. PCM templates are found by the first
    /// five characters of their name first.
    /// </summary>
    public enum CalibrationOem
    {
        Unknown,
        PCM
    }
}
