/*
 * Base class for a chain of calibration file loaders, where each loader either handles a file
 * itself or passes it to the next loader in the chain. Every public Load overload funnels into the
 * four-argument Load, which tests IsSupported and then picks the LoadCalibrationImage overload
 * that matches whether an override template was given. If no loader in the chain accepts the file,
 * the last one throws UnsupportedCalibrationFileTypeException. GetSupportedCalibrationTypes walks
 * the same chain, and GetLinkedPids gives derived loaders access to an optional link repository.
 */
using Calibrations.CalibrationItems;
using Calibrations.Exceptions;
using Calibrations.Images;
using System.Collections.Generic;
using System.Linq;

namespace Calibrations
{
    public abstract class CalibrationImageLoader
    {
        /// <summary>
        /// Makes a loader that ends the chain, so a file it rejects causes an exception.
        /// </summary>
        public CalibrationImageLoader(Interfaces.ILinkedPidRepository pLinkedPidRepo)
        {
            next = null;
            linkedPidRepo = pLinkedPidRepo;
        }

        /// <summary>
        /// The given loader is asked only after this one declines a file.
        /// </summary>
        public CalibrationImageLoader(Interfaces.ILinkedPidRepository pLinkedPidRepo, CalibrationImageLoader next)
        {
            this.next = next;
            linkedPidRepo = pLinkedPidRepo;
        }

        public ICalibrationImage Load(string calibrationFilePath)
        {
            return Load(calibrationFilePath, null, Enumerable.Empty<string>());
        }

        public ICalibrationImage Load(string calibrationFilePath, string overrideTemplate)
        {
            return Load(calibrationFilePath, overrideTemplate, Enumerable.Empty<string>());
        }

        public ICalibrationImage Load(string calibrationFilePath, IEnumerable<string> userTemplates)
        {
            return Load(calibrationFilePath, null, userTemplates);
        }

        /// <summary>
        /// Example: for a chain A to B and a file that only B supports, A.IsSupported returns false
        /// and B.Load returns B's image; if neither supports it, B has no next loader and throws.
        /// </summary>
        public virtual ICalibrationImage Load(string calibrationFilePath, string overrideTemplate, IEnumerable<string> userTemplates)
        {
            if (IsSupported(calibrationFilePath, overrideTemplate))
            {
                // Only null selects the overloads without a template, so an empty string is passed
                // on as an override.
                if (overrideTemplate == null)
                    return LoadCalibrationImage(calibrationFilePath, userTemplates);
                else
                    return LoadCalibrationImage(calibrationFilePath, overrideTemplate, userTemplates);
            }
            if (next != null)
                return next.Load(calibrationFilePath, overrideTemplate, userTemplates);
            throw new UnsupportedCalibrationFileTypeException(calibrationFilePath);
        }

        public abstract bool IsSupported(string calibrationFilePath, string template);

        /// <summary>
        /// Recurses down the chain, so for A to B the array lists A's types, then B's, keeping any
        /// duplicates.
        /// </summary>
        public string[] GetSupportedCalibrationTypes()
        {
            if (next == null)
                return SupportedTypes.ToArray();
            return SupportedTypes.Concat(next.GetSupportedCalibrationTypes()).ToArray();
        }

        protected abstract IEnumerable<string> SupportedTypes { get; }

        protected abstract string GetCalibrationType(string calibration);

        protected abstract ICalibrationImage LoadCalibrationImage(string calibrationFilePath);

        protected abstract ICalibrationImage LoadCalibrationImage(string calibrationFilePath, IEnumerable<string> userTemplates);

        protected abstract ICalibrationImage LoadCalibrationImage(string calibrationFilePath, string overrideTemplate);

        protected abstract ICalibrationImage LoadCalibrationImage(string calibrationFilePath, string overrideTemplate, IEnumerable<string> userTemplates);

        /// <summary>
        /// Returns an empty array when no repository was supplied, so derived loaders can iterate
        /// the result without a null check.
        /// </summary>
        protected virtual IEnumerable<LinkedPidData> GetLinkedPids(string psParamName, string psModule)
        {
            if (linkedPidRepo == null)
                return new LinkedPidData[0];
            return linkedPidRepo.GetPidLinks(psParamName, psModule);
        }

        /// <summary>
        /// Readonly, so the chain order is fixed once the loader is constructed.
        /// </summary>
        public readonly CalibrationImageLoader next;

        protected Interfaces.ILinkedPidRepository linkedPidRepo;
    }
}
