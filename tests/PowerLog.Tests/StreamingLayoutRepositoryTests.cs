using Common;
using DataAcquisition.Lorsatix.Vin;
using DataLogging.Common.Repositories;
using DataLogging.Common;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace PowerLog.Tests
{
    public class StreamingLayoutRepositoryTests : IDisposable
    {
        private const string ChevroletVin = "1GC4K0E89FF123456";
        private readonly string _folder = Directory.CreateTempSubdirectory("layouts").FullName;

        public void Dispose() => Directory.Delete(_folder, true);

        private FileSystemLoggingLayoutRepository Repository() => new FileSystemLoggingLayoutRepository(new FileAccessors(), VinDecoder.Singleton, _folder);

        private static PowerCalLogLayout Layout(params string[] pids) => new PowerCalLogLayout { SelectedStreamingPids = new List<string>(pids) };

        [Fact]
        public void LayoutsAreFoundByNameByVinAndElseTheSaeOne()
        {
            var saved = Repository();
            saved.Create(Path.Combine(_folder, "Default_SAE.lgl"), Layout("RPM"), null);
            saved.Create(Path.Combine(_folder, "duramax.lgl"), Layout("RPM", "EGT"), new IVin[] { new Vin(ChevroletVin, Vin.VinDecodeStandard.Standard) });

            var repository = Repository();

            Assert.Equal(new[] { "RPM", "EGT" }, repository.FindByName(Path.Combine(_folder, "duramax.lgl")).SelectedStreamingPids);
            Assert.Null(repository.FindByName(Path.Combine(_folder, "other.lgl")));
            Assert.Equal(new[] { "RPM", "EGT" }, repository.FindByVin(new Vin(" 1gc4k0e89ff654321", Vin.VinDecodeStandard.Standard)).SelectedStreamingPids);
            Assert.Same(repository.GetSaeLayout(), repository.FindByVin(new Vin("1D7KS28C06J123456", Vin.VinDecodeStandard.Standard)));
            Assert.Equal(new[] { "RPM" }, repository.GetSaeLayout().SelectedStreamingPids);
            // A VIN the window can't take falls back to the SAE layout (MainWindowViewModel catches this).
            Assert.Throws<ArgumentException>(() => new Vin("1GC4K0E89", Vin.VinDecodeStandard.Standard));
        }

        [Fact]
        public void LayoutIsUpdatedInPlaceAndReplacedWhenCreatedAgain()
        {
            var path = Path.Combine(_folder, "truck.lgl");
            Repository().Create(path, Layout("RPM"), new IVin[] { new Vin(ChevroletVin, Vin.VinDecodeStandard.Standard) });
            var repository = Repository();

            var layout = repository.FindByName(path);
            layout.SelectedStreamingPids.Add("MAP");
            repository.Update(layout);
            Assert.Equal(new[] { "RPM", "MAP" }, Repository().FindByName(path).SelectedStreamingPids);
            Assert.Throws<ArgumentException>(() => repository.Update(Layout("RPM")));

            repository.Create(path, Layout("ECT"), null);
            Assert.Equal(new[] { "ECT" }, repository.FindByName(path).SelectedStreamingPids);
            // The file keeps the vehicles it was created for.
            Assert.Equal(new[] { "ECT" }, Repository().FindByVin(new Vin(ChevroletVin, Vin.VinDecodeStandard.Standard)).SelectedStreamingPids);
        }
    }
}
