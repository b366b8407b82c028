/*
 * Saves all tunes of a Vehicle into a CalibrationPackage and loads them back, storing each tune as
 * JsonTuneFile bytes. Every constructor calls Init to set _password, and Save and LoadAsync both
 * pass its string form, so the two use the same value.
 */
using Calibrations;
using Ixravo.Security;
using System;
using System.Threading.Tasks;

namespace PowerCal.Tunes
{
    public class VehicleFile
    {
        private Guid _password;

        public VehicleFile(Vehicle pVehicle)
        {
            if (pVehicle is null)
            {
                throw new ArgumentNullException();
            }

            Vehicle = pVehicle;
            Init();
        }

        public VehicleFile()
        {
            Vehicle = null;
            Init();
        }

        public Vehicle Vehicle { get; set; }

        private void Init()
        {
            _password = new Guid(0, 0, 0, new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 });
        }

        /// <summary>
        /// Requires Vehicle to be set. Each tune's header is added under the tune's name and its
        /// bytes with its module type, and the package is written once at the end.
        /// </summary>
        public void Save(string psFileName)
        {
            CalibrationPackage package = new CalibrationPackage();

            foreach (Tune tune in Vehicle.Tunes)
            {
                var lJsonTune = new JsonTuneFile(tune);
                package.Header.Add(tune.Name, lJsonTune.Header);
                package.Add(lJsonTune.Write(), tune.ModuleType);
            }

            package.Write(psFileName, _password.ToString());
        }

        public async Task SaveAsync(string psFileName)
        {
            await Task.Run(() =>
            {
                Save(psFileName);
            });
        }

        /// <summary>
        /// While loading, Vehicle holds an empty Vehicle, and the filled one replaces it only after
        /// every tune has loaded; if a tune fails, the empty one remains. Tunes are added in the
        /// order of package.Contents.Values.
        /// </summary>
        public async Task LoadAsync(string psFilename)
        {
            var lNewVehicle = new Vehicle();
            CalibrationPackage package = new CalibrationPackage();
            package.Open(psFilename, _password.ToString());
            Vehicle = new Vehicle();
            foreach (byte[] tuneData in package.Contents.Values)
            {
                JsonTuneFile lJsonTune = new JsonTuneFile();
                await lJsonTune.LoadAsync(tuneData);
                lNewVehicle.AddTune(lJsonTune.Tune);
            }

            Vehicle = lNewVehicle;
        }
    }
}
