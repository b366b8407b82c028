/*
 * Reads and writes lists of PID colors as JSON files. It converts between PidColorViewModel
 * objects and the private PidColor shape, which carries only the PID name, offset and color.
 * Reading builds new view models from the stored values, and writing reduces view models back to
 * those three values.
 */
#nullable enable
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;
using Newtonsoft.Json;
using Ixravo.PowerCal.ViewModels.Pids;

namespace Ixravo.PowerCal.ViewModels.SerializeHelp
{
    public static class PidColorViewModelSerializer
    {
        public static IEnumerable<PidColorViewModel?> DeSerializeFromFile(string filePath)
        {
            using (StreamReader reader = File.OpenText(filePath))
            {
                var serializer = new JsonSerializer();
                // If the JSON root does not deserialize to a List<PidColor>, the as-cast and ?.
                // make the method return null rather than an empty sequence. The Select runs over
                // the list that was already loaded, so enumerating the result later still works
                // after the reader has been disposed.
                return (serializer.Deserialize(reader, typeof(List<PidColor>)) as List<PidColor>)?.
                    Select(pidColor => new PidColorViewModel(pidColor.Color, pidColor.PidName, pidColor.Offset));
            }
        }

        public static void SerializeToFile(string filePath, IEnumerable<PidColorViewModel> pidColorViewModels)
        {
            // Creates the target folder before writing, so a file path in a folder that does not
            // exist yet can still be written.
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            using (StreamWriter writer = File.CreateText(filePath))
            {
                var serializer = new JsonSerializer();

                // This projection is lazy and is only enumerated by Serialize below, while the
                // writer is still open.
                var pidColors = pidColorViewModels.Select(pidColorVm => new PidColor
                {
                    Color = pidColorVm.Color,
                    Offset = pidColorVm.Offset,
                    PidName = pidColorVm.PidName,
                });

                serializer.Serialize(writer, pidColors);
            }
        }

        private class PidColor
        {
            public string? PidName { get; set; }
            public int Offset { get; set; }
            public Color Color { get; set; }
        }
    }
}
