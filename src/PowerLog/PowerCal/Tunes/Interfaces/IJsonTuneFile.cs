using Calibrations;
using System.Xml.Serialization;

namespace PowerCal.Tunes.Interfaces
{
    /// <summary>
    /// An instance of a tune file that is an editable tune, with an original ("fixed") 
    /// calibration both embedded in the file.
    /// </summary>
    public interface IJsonTuneFile
    {
        /// <summary>
        /// All modifications to the fixed calibration are performed on this object.
        /// </summary>
        IJsonCalibration TuneCalibration { get; }

        /// <summary>
        /// Typically The Factory unmodified calibration this tune uses as it's baseline.
        /// </summary>
        IJsonCalibration FixedCalibration { get; }

        TuneHeader Header { get; }

        /// <summary>
        /// The deserialized calibration items.
        /// </summary>
        Tune Tune { get; }

        void Load(Tune pTune);
    }
}
