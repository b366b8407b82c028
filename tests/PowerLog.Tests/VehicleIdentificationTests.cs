using DataAcquisition.Lorsatix.Vin;
using Devices.Common.Interfaces;
using Xunit;

namespace PowerLog.Tests
{
    public class VehicleIdentificationTests
    {
        private class ControlUnit : IControlUnitInfo
        {
            public string Protocol { get; set; }
        }

        [Fact]
        public void VinDecodesToItsMakerEngineAndYear()
        {
            var info = VinDecoder.Singleton.GetVinInfo(" 1gc4k0e89ff123456 ");

            Assert.Equal(("1GC4K0E89FF123456", "1GC", "GM", "Chevrolet", '8', 2015), (info.Vin, info.WMI, info.OEM, info.Make, info.Engine, info.Year));
            Assert.Null(VinDecoder.Singleton.GetVinInfo("1GC4K0E89"));
            Assert.Null(VinDecoder.Singleton.GetVinInfo("ZZZ4K0E89FF123456").OEM);
        }

        [Fact]
        public void ControllerTypeAndSetNamesFollowTheVin()
        {
            var duramax = VinDecoder.Singleton.GetVinInfo("1GC4K0E89FF123456");
            Assert.Equal(EcuType.E86, VehicleControllerTypeIdent.GetControllerTypeByVin(duramax));
            Assert.Equal(new[] { "GM_GENERAL" }, VehicleSetNames.GetVehicleSetNamesFromVin(duramax));

            var gmc2017 = VinDecoder.Singleton.GetVinInfo("1GT42VCY0HF123456");
            Assert.Equal(EcuType.E41, VehicleControllerTypeIdent.GetControllerTypeByVin(gmc2017));

            var cummins = VinDecoder.Singleton.GetVinInfo("1D7KS28C06J123456");
            Assert.Equal(EcuType.CM849, VehicleControllerTypeIdent.GetControllerTypeByVin(cummins));
            Assert.Equal(new[] { "DCX_NGC_33" }, VehicleSetNames.GetVehicleSetNamesFromVin(cummins));
            Assert.Equal(new[] { "CM84X" }, VehicleSetNames.GetVehicleControllersSetNames(new[] { new ControlUnit { Protocol = " j1850vpw" } }, cummins));
            Assert.Empty(VehicleSetNames.GetVehicleControllersSetNames(new[] { new ControlUnit { Protocol = "ISO15765" } }, cummins));

            Assert.Equal(new[] { "EXT_SENSORS" }, VehicleSetNames.GetExternalSetNames());
        }
    }
}
