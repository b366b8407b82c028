/*
 * Keeps an in-memory cache of logging layouts read from ".lgl" files under a working directory,
 * keyed by path, and writes layouts back to disk. The constructor and UpdateWorkingDirectory
 * rebuild the cache by scanning the directory tree. Lookups by name, payload or VIN read only the
 * cache. FindByVin decodes the VIN and tries looser vehicle matches one after another before
 * falling back to the "Default_SAE" layout. Create and Update write through SaveToFileSystem,
 * which updates the cache and the file together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Interfaces;
using DataAcquisition.Lorsatix.Vin;
using Devices.Common.Interfaces;
using PowerCal.Interfaces.Repositories;
using PowerCal.IO;
using PowerCal.Model;

namespace DataLogging.Common.Repositories
{
    public class FileSystemLoggingLayoutRepository : ILoggingLayoutRepository<PowerCalLogLayout>
    {
        private readonly IFileAccessors _fileAccess;
        private readonly IVinDecoder _vinDecoder;
        public string WorkingDirectory { get; private set; }

        public string FileNameExtension { get { return "lgl"; } }

        public string DefaultSaeFileName { get { return "Default_SAE"; } }

        /// <summary>
        /// Cache of parsed layout files. Scanned entries are keyed by the full path returned by
        /// GetFiles. Saved entries are keyed by the path passed to SaveToFileSystem, before its
        /// extension is replaced.
        /// </summary>
        private readonly Dictionary<string, LoggingLayoutMetaDataPayload> _logLayoutDtos = new Dictionary<string, LoggingLayoutMetaDataPayload>();

        public FileSystemLoggingLayoutRepository(IFileAccessors fileAccess, IVinDecoder vinDecoder, string workingDirectory = null)
        {
            // With no directory given, the default is PowerCal\Layouts under the shared Common
            // Documents folder.
            if (workingDirectory == null)
            {
                workingDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "PowerCal", "Layouts");
            }

            _fileAccess = fileAccess ?? throw new ArgumentNullException(nameof(fileAccess));
            _vinDecoder = vinDecoder ?? throw new ArgumentNullException(nameof(vinDecoder));
            WorkingDirectory = workingDirectory;

            // The cache is filled here, so any error from GetFiles or from parsing a file is
            // thrown out of the constructor.
            ScanFileSystemForLayouts();
        }

        public void UpdateWorkingDirectory(string workingDirectory)
        {
            WorkingDirectory = workingDirectory;
            ScanFileSystemForLayouts();
        }

        public void ScanFileSystemForLayouts()
        {
            // The file list is fetched before Clear, so a failing GetFiles leaves the old cache in
            // place. A failure while parsing a file, after Clear, leaves the cache partly rebuilt.
            var fileNames = _fileAccess.GetFiles(WorkingDirectory, "*." + FileNameExtension, SearchOption.AllDirectories);
            _logLayoutDtos.Clear();
            foreach (var fileName in fileNames)
            {
                var powerCalFileSystemLogLayoutInfo = GetLoggingLayoutDtoFromFile(fileName, _fileAccess);
                // Files that deserialize to null are skipped and do not get a cache entry.
                if (powerCalFileSystemLogLayoutInfo != null)
                {
                    _logLayoutDtos[fileName] = powerCalFileSystemLogLayoutInfo;
                }
            }
        }

        public bool Contains(PowerCalLogLayout powerCalLogLayout)
        {
            // Compares each cached payload with the argument using ==.
            return _logLayoutDtos.Values.Any(dto => dto.Payload == powerCalLogLayout);
        }

        public PowerCalLogLayout FindByName(string name)
        {
            // The name must equal the cache key exactly, which for scanned files is the full file
            // path.
            if (!_logLayoutDtos.TryGetValue(name, out var logLayoutDto))
            {
                return null;
            }

            return logLayoutDto.Payload;
        }

        public PowerCalLogLayout FindByVin(IVin vin)
        {
            var vinInfo = _vinDecoder.GetVinInfo(vin.Value);

            // A generation covers the VIN year when MinYear <= year and MaxYear is either absent
            // or >= year. For example, MinYear 2015 with no MaxYear matches 2018.
            var isMinYearEqual = new Func<VehicleGeneration, bool>(v => v.MinYear <= (decimal)vinInfo.Year);

            var isMaxYearEqual = new Func<VehicleGeneration, bool>(v => (!v.MaxYear.HasValue || (v.MaxYear >= (decimal)vinInfo.Year)));

            // Make, Model and Engine must be non-blank and equal with a case-sensitive string
            // Equals. A blank value on the generation never matches.
            var isMakeEqual = new Func<VehicleGeneration, bool>(v => !string.IsNullOrWhiteSpace(v.Make) &&
                                    v.Make.Equals(vinInfo.Make));

            var isModelEqual = new Func<VehicleGeneration, bool>(v => !string.IsNullOrWhiteSpace(v.Model) &&
                v.Model.Equals(vinInfo.Model));

            var isEngineEqual = new Func<VehicleGeneration, bool>(v => !string.IsNullOrWhiteSpace(v.Engine) &&
                v.Engine.Equals(vinInfo.Engine.ToString()));

            // Newest layouts come first, so at each tier the most recently updated match wins. The
            // query is deferred and is sorted again each time a tier enumerates it.
            var localLayoutDtos = _logLayoutDtos.Values.OrderByDescending(dto => dto.MetaData.LastUpdated);

            //Try to find a layout with matching Year, Make, Model, Engine
            var localLayout = localLayoutDtos.FirstOrDefault(dto => dto.MetaData.Vehicles.Where(isMinYearEqual).Where(isMaxYearEqual).Where(isMakeEqual).Where(isModelEqual).Where(isEngineEqual).Any())?.Payload;

            //Try to find a layout with matching Year, Make, Engine
            if (localLayout == null)
            {
                // Second tier: model is ignored.
                localLayout = localLayoutDtos.FirstOrDefault(dto => dto.MetaData.Vehicles.Where(isMinYearEqual).Where(isMaxYearEqual).Where(isMakeEqual)
                    .Where(isEngineEqual).Any())?.Payload;
            }

            //Try to find a layout with matching Year, Make
            if (localLayout == null)
            {
                // Last tier: year and make only.
                localLayout = localLayoutDtos.FirstOrDefault(dto =>
                    dto.MetaData.Vehicles.Where(isMinYearEqual).Where(isMaxYearEqual).Where(isMakeEqual).Any())?.Payload;
            }

            //Default to SAE if no match is found
            if (localLayout == null)
            {
                // This can still be null when no Default_SAE file is cached.
                return GetSaeLayout();
            }

            return localLayout;
        }

        public PowerCalLogLayout GetSaeLayout()
        {
            var filePath = Path.Combine(WorkingDirectory, DefaultSaeFileName);
            // For a working directory "<dir>", this builds "<dir>\Default_SAE.lgl". Only a file
            // directly in that directory matches, not one in a subfolder.
            var saeFilePathWithExtension = Path.ChangeExtension(filePath, FileNameExtension);
            return _logLayoutDtos.Where(dto => dto.Key.Equals(saeFilePathWithExtension)).Select(dto => dto.Value.Payload).FirstOrDefault();
        }

        #region Implementation

        public void Update(PowerCalLogLayout loggingLayout)
        {
            if (loggingLayout == null)
            {
                throw new ArgumentNullException(nameof(loggingLayout));
            }

            // Finds the cache entry whose payload is == to the argument, so the layout must come
            // from this repository's cache.
            var localLayoutDto = _logLayoutDtos.Where(dto => dto.Value.Payload == loggingLayout).Select(dto => new
            {
                dto.Key,
                Value = dto.Value
            }).FirstOrDefault();

            if (localLayoutDto?.Value?.Payload == null)
            {
                throw new ArgumentException("No existing layout files match the provided layout argument.");
            }

            // Writes the cached metadata and the payload back to the entry's own path.
            SaveToFileSystem(localLayoutDto.Key, localLayoutDto.Value);
        }

        public void Create(string name, PowerCalLogLayout loggingLayout, IEnumerable<IVin> vins)
        {
            if (String.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException($"'{nameof(name)}' cannot be null or empty.", nameof(name));
            }

            if (loggingLayout == null)
            {
                throw new ArgumentNullException(nameof(loggingLayout));
            }

            // A null VIN list is treated as empty.
            vins = vins ?? new List<IVin>();

            var creationDate = DateTimeOffset.Now;
            List<VehicleGeneration> vehicleList = new List<VehicleGeneration>();
            foreach (var vin in vins)
            {
                var vinInfo = _vinDecoder.GetVinInfo(vin.Value);
                // Each decoded VIN becomes a generation that starts at its model year and has no
                // MaxYear, so it also covers later years.
                VehicleGeneration vehicle = new VehicleGeneration(vinInfo.Year, null, vinInfo.Make, vinInfo.Model, vinInfo.Engine.ToString(), null);
                vehicleList.Add(vehicle);
            }

            try
            {
                //look for name match meta data and merge it
                var dtoFromFile = GetLoggingLayoutDtoFromFile(name, _fileAccess);

                if (dtoFromFile != null)
                {
                    // An existing file keeps its original creation date, and its vehicles are
                    // merged with the new ones.
                    creationDate = dtoFromFile.MetaData.DateCreated;
                    vehicleList.AddRange(dtoFromFile.MetaData.Vehicles);
                }
            }
            catch
            {
            }

            // Duplicates are removed using VehicleGeneration's own equality.
            vehicleList = vehicleList.Distinct().ToList();

            // The second date, the current time, is the one FindByVin sorts on as LastUpdated.
            var newLayout = new LoggingLayoutMetaDataPayload(new VehicleGenerationMetaData(creationDate, DateTimeOffset.Now, vehicleList), loggingLayout);
            SaveToFileSystem(name, newLayout);
        }

        public static LoggingLayoutMetaDataPayload GetLoggingLayoutDtoFromFile(string fileName, IFileAccessors fileAccess)
        {
            var dtoString = fileAccess.ReadAllText(fileName);
            var dto = LoggingLayoutMetaDataPayload.Deserialize(dtoString);
            return dto;
        }

        private void SaveToFileSystem(string path, LoggingLayoutMetaDataPayload powerCalFileSystemLoggingLayoutDto)
        {
            // The cache is updated before the write, so it holds the new entry even if
            // WriteAllText throws.
            _logLayoutDtos[path] = powerCalFileSystemLoggingLayoutDto;

            // Replaces or adds the extension, so "Name" is written as "Name.lgl".
            path = Path.ChangeExtension(path, FileNameExtension);

            var text = LoggingLayoutMetaDataPayload.Serialize(powerCalFileSystemLoggingLayoutDto);
            _fileAccess.WriteAllText(path, text);
        }

        #endregion Implementation
    }
}
