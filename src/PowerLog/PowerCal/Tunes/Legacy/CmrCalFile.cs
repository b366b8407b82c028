/*
 * Collects tune-data overlays from a legacy cal file through a reader class. It exposes them as
 * Items and also, through ICalFile, as ITuneItemModifier values.
 */
using Calibrations;
using PowerCal.Tunes.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PowerCal.Tunes.Legacy
{
    public class CmrCalFile : ICalFile
    {
        private IList<CmrTuneDataOverlay> overlayList;

        public CmrCalFile()
        {
            overlayList = new List<CmrTuneDataOverlay>();
        }

        /// <summary>
        /// Keeps the caller's list rather than copying it, so overlays added by Read also appear in
        /// that list.
        /// </summary>
        public CmrCalFile(IList<CmrTuneDataOverlay> pList)
        {
            if (pList is null)
            {
                throw new ArgumentNullException();
            }

            overlayList = pList;
        }

        public IEnumerable<CmrTuneDataOverlay> Items => overlayList;
        IEnumerable<ITuneItemModifier> ICalFile.Items => overlayList;
        public string Version { get; private set; }
        public string Description { get; private set; }

        /// <summary>
        /// Appends to the existing list without clearing it, so repeated reads accumulate. It
        /// returns the total item count, or -1 when the reader reports failure. On failure, Version
        /// and Description keep their previous values.
        /// </summary>
        public int Read(string psFileName)
        {
            var lReader = new NorvoRix.Security.CmrCalFileDecryptor();
            if (lReader.ReadCalFile(psFileName) == -1)
            {
                return -1;
            }

            Version = lReader.Version;
            Description = lReader.Description;

            foreach (var overlay in lReader.TuneDataOverlayList)
            {
                overlayList.Add(overlay);
            }

            return overlayList.Count;
        }

        /// <summary>
        /// Returns true only if the list holds at least one overlay after reading.
        /// </summary>
        public bool Load(string fileName)
        {
            return (Read(fileName) > 0);
        }

        public async Task<bool> LoadAsync(string fileName)
        {
            return await Task.FromResult(Load(fileName));
        }
    }
}
