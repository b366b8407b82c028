using Calibrations;
using Calibrations.CalibrationItems;
using Calibrations.Images;
using PowerCal.Model.Enums;
using PowerCal.Tunes;
using System;
using System.IO;
using System.Linq;

namespace OpenCalibration
{
    /// <summary>
    /// Opens a binary calibration with its template through the loader, prints a few items, raises the idle speed
    /// (when the calibration has it) and saves a cal file of the change, and a JSON tune.
    /// Arguments: [calibration file] [template folder] [output folder]; by default the E38AB image and template
    /// shipped beside the program, and the program's folder.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string calibrationFile = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "E38AB12345678.bin");
            string templateFolder = args.Length > 1 ? args[1] : AppContext.BaseDirectory;
            string outputFolder = args.Length > 2 ? args[2] : AppContext.BaseDirectory;

            CalibrationImageLoader loader = new BinaryCalibrationImageLoader(null, templateFolder);
            ICalibrationImage image = loader.Load(calibrationFile);
            var tune = new Tune { Name = image.CalibrationId, Calibration = image.LoadCalibration(), FixedCalibration = image.LoadCalibration() };
            Console.WriteLine($"{tune.Name}: template {tune.Calibration.TemplateName} {tune.Calibration.TemplateVersion}, {tune.Calibration.CalibrationItems.Count} items");

            foreach (var item in tune.Calibration.CalibrationItems.OrderBy(i => i.Address))
            {
                switch (item)
                {
                    case Scalar scalar:
                        Console.WriteLine($"  {scalar.Name} = {scalar.Value.ToString(scalar.DisplayFormat)}");
                        break;
                    case StringScalar text:
                        Console.WriteLine($"  {text.Name} = \"{text.Value}\"");
                        break;
                    case Function function:
                        Console.WriteLine($"  {function.Name} = [{string.Join(", ", ((Column<double>)function.ValueColumn).Values.Select(v => v.Value))}]");
                        break;
                    case Calibrations.CalibrationItems.Map map:
                        Console.WriteLine($"  {map.Name} ({map.RowCount} x {map.ColumnCount}) = " + string.Join(" | ", map.Values.Rows.Cast<System.Data.DataRow>().Select(r => string.Join(" ", r.ItemArray))));
                        break;
                }
            }

            if (tune.Calibration.FindCalibrationItem("IDLE_RPM") is Scalar idle)
            {
                idle.Value += 50;
                Console.WriteLine($"Changed {idle.Name} to {idle.Value}");

                var calFile = new CalFile { Comments = "Idle raised by 50 rpm" };
                calFile.Items.Add(new CalFileItem(idle.Id, idle, tune.FixedCalibration.FindCalibrationItem(idle.Id), ModificationSaveType.PreserveDifference));
                string calPath = Path.Combine(outputFolder, tune.Name + ".cal");
                if (!calFile.Save(calPath))
                {
                    Console.Error.WriteLine("Could not save " + calPath);
                    return 1;
                }
                Console.WriteLine("Saved the cal file " + calPath);
            }
            else
            {
                Console.WriteLine("No IDLE_RPM scalar: nothing changed, no cal file");
            }

            string tunePath = Path.Combine(outputFolder, tune.Name + ".tune");
            File.WriteAllBytes(tunePath, new JsonTuneFile(tune).Write());
            Console.WriteLine("Saved the JSON tune " + tunePath);
            return 0;
        }
    }
}
