/*
 * Locates, downloads and reads versions of template files kept in one base folder. SetBaseFolder,
 * used by the constructor and the BaseFolder setter, creates the folder and stores an absolute
 * path ending in a separator, so the other methods build file paths by plain concatenation.
 * GetTemplatePath and DownloadTemplate share a PCM rule: a name longer than five characters is
 * tried first as its five-character prefix and then in full, and request.TemplateName is rewritten
 * along the way. Downloads come from the optional TemplateUpdateService and are saved as .tpl
 * files; GetTemplateVersion reads versions back from .tpl or .xml files.
 */
using PowerCal.Interfaces.Enums;
using PowerCal.Interfaces.Services;
using Ixravo.Templates.Exceptions;
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using Templates;
using Templates.Interfaces;
using Templates.Parsers;
using Templates.Requests;

namespace Ixravo.Templates
{
    public class BasicTemplateRepository : IServiceTemplateRepo, ITemplateRepository
    {
        #region Data Members and Properties

        /// <summary>
        /// Searched in array order by GetTemplatePath, so when both NAME.xml and NAME.tpl exist the
        /// .xml file wins.
        /// </summary>
        private string[] validTemplateExtensions;
        private string _sBaseFolder;

        public BasicTemplateRepository(string psBaseTemplateFolder)
        {
            TemplateUpdateService = null;
            validTemplateExtensions = new[] {".xml", ".tpl"};
            SetBaseFolder(psBaseTemplateFolder);
        }


        /// <summary>
        /// Left null by the constructor; while null, DownloadTemplate fetches nothing and only
        /// reports a file already present at its target path.
        /// </summary>
        public ITemplateService TemplateUpdateService { get; set; }

        /// <summary>
        /// A folder from which to retrieve template files
        /// </summary>
        public string BaseFolder
        {
            get { return _sBaseFolder; }
            set { SetBaseFolder(value); }
        }

        /// <summary>
        /// Only path lookup, download and version reading work here; Parser, GetTemplate and
        /// CanParseTemplate refuse or decline every request.
        /// </summary>
        public IParseTemplate Parser => throw new NotSupportedException();

        #endregion

        #region ITemplateRepository Members

        public bool CanParseTemplate(TemplateRequest request)
        {
            return false;
        }

        public Template GetTemplate(TemplateRequest request)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Returns the absolute path of the first existing file, or null. For a PCM request named
        /// "ABCDE123" it tries BaseFolder+"ABCDE.xml", then "ABCDE.tpl", then "ABCDE123.xml" and
        /// "ABCDE123.tpl"; afterwards request.TemplateName holds the prefix if a prefix file was
        /// found, otherwise the full name.
        /// </summary>
        public string GetTemplatePath(TemplateRequest request)
        {
            string filePath = null;

            string sPrimaryPart = null;
            if (request.Oem == CalibrationOem.PCM)
            {
                if (request.TemplateName?.Length > 5)
                {
                    sPrimaryPart = request.TemplateName;
                    request.TemplateName = request.TemplateName.Substring(0, 5);
                }
            }
            // An override path is returned, made absolute, without an existence check;
            // TemplateExists adds that check.
            if (!string.IsNullOrWhiteSpace(request.OverrideTemplateFilepath))
            {
                filePath = request.OverrideTemplateFilepath;
            }
            else
            {
                foreach (var extension in validTemplateExtensions)
                {
                    if (File.Exists(BaseFolder + request.TemplateName + extension))
                    {
                        filePath = BaseFolder + request.TemplateName + extension;
                        break;
                    }
                }
                if (string.IsNullOrWhiteSpace(filePath) && !string.IsNullOrWhiteSpace(sPrimaryPart))
                {
                    request.TemplateName = sPrimaryPart;
                    foreach (var extension in validTemplateExtensions)
                    {
                        if (File.Exists(BaseFolder + request.TemplateName + extension))
                        {
                            filePath = BaseFolder + request.TemplateName + extension;
                            break;
                        }
                    }
                }
            }
            if (!string.IsNullOrWhiteSpace(filePath))
            {
                filePath = Path.GetFullPath(filePath);
            }
            return filePath;
        }
        public bool TemplateExists(TemplateRequest request)
        {
            var path = GetTemplatePath(request);
            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }
            return File.Exists(path);
        }

        public async Task<string> DownloadTemplateAsync(TemplateRequest pRequest, ITemplateVersion pVersionDetails)
        {
            return await Task.Run(() => { return DownloadTemplate(pRequest, pVersionDetails); });
        }

        /// <summary>
        /// Saves the service's stream as BaseFolder + name + ".tpl" and returns that path if the
        /// file exists afterwards, otherwise null. A null version is requested as template "0.0"
        /// and encryption "0.0". Errors while fetching or copying are swallowed and a file this
        /// call began writing is deleted; if nothing is downloaded but a file already sits at the
        /// target, its path is still returned.
        /// </summary>
        public string DownloadTemplate(TemplateRequest pRequest, ITemplateVersion pVersionDetails)
        {
            var targetFile = BaseFolder + pRequest.TemplateName + ".tpl";
            string primaryPart = null;
            if (pVersionDetails == null)
            {
                pVersionDetails = new TemplateVersionDetails(0, 0, 0, 0);
            }
            if (pRequest.Oem == CalibrationOem.PCM)
            {
                if (pRequest.TemplateName?.Length > 5)
                {
                    primaryPart = pRequest.TemplateName;
                    pRequest.TemplateName = pRequest.TemplateName.Substring(0, 5);
                    targetFile = BaseFolder + pRequest.TemplateName + ".tpl";
                }
            }

            bool fileCreated = false;
            try
            {
                var strm = TemplateUpdateService?.GetTemplate(pRequest.TemplateName, pVersionDetails.TemplateVersion, pVersionDetails.EncryptionVersion);
                if (strm != null)
                {
                    fileCreated = true;
                    using (var sw = File.Create(targetFile))
                        strm.CopyTo(sw);
                    strm.Close();
                    strm.Dispose();
                }
                else if (!string.IsNullOrWhiteSpace(primaryPart))
                {
                    // Only when the service returned nothing for the prefix is the full name
                    // requested and saved under the full name.
                    pRequest.TemplateName = primaryPart;
                    targetFile = BaseFolder + pRequest.TemplateName + ".tpl";
                    strm = TemplateUpdateService?.GetTemplate(pRequest.TemplateName, pVersionDetails.TemplateVersion, pVersionDetails.EncryptionVersion);
                    if (strm != null)
                    {
                        fileCreated = true;
                        using (var sw = File.Create(targetFile))
                            strm.CopyTo(sw);
                        strm.Close();
                        strm.Dispose();
                    }
                }
            }
            catch (Exception)
            {
                if (fileCreated)
                {
                    try
                    {
                        if (File.Exists(targetFile))
                            File.Delete(targetFile);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            if (!string.IsNullOrWhiteSpace(targetFile))
            {
                Path.GetFullPath(targetFile);
            }
            if (!File.Exists(targetFile))
            {
                targetFile = null;
            }
            return targetFile;
        }

        #endregion

        #region Utility Members
        /// <summary>
        /// Throws ArgumentException for a null or blank folder. The trailing separator matters
        /// because other methods append file names by concatenation: folder "T" plus "ABCDE.tpl"
        /// would otherwise become "TABCDE.tpl" beside T instead of a file inside it.
        /// </summary>
        private void SetBaseFolder(string psBaseFolder)
        {
            if (string.IsNullOrWhiteSpace(psBaseFolder) || psBaseFolder.Length == 0)
                throw new ArgumentException("Invalid path");

            //if the directory doesn't exist, create it
            if (Directory.Exists(psBaseFolder))
            {
                _sBaseFolder = psBaseFolder.Trim();
            }
            else
            {
                Directory.CreateDirectory(psBaseFolder);
                _sBaseFolder = psBaseFolder.Trim();
            }

            //Add on a backslash to the end of the path if one wasn't provided
            if (_sBaseFolder[_sBaseFolder.Length - 1] != Path.DirectorySeparatorChar)
                _sBaseFolder += Path.DirectorySeparatorChar;
            if (!string.IsNullOrWhiteSpace(_sBaseFolder))
            {
                _sBaseFolder = Path.GetFullPath(_sBaseFolder);
            }
        }
        /// <summary>
        /// Chooses the reader by extension, ignoring case: .xml files are read as XML, any other
        /// existing file as a binary .tpl header. A missing file gives
        /// default(TemplateVersionDetails), all four bytes zero.
        /// </summary>
        public ITemplateVersion GetTemplateVersion(string psTemplatePath)
        {
            if (!File.Exists(psTemplatePath))
            {
                return default(TemplateVersionDetails);
            }
            if (string.Compare(Path.GetExtension(psTemplatePath), ".xml", true) == 0)
            {
                return GetXmlFileDetails(psTemplatePath);
            }
            return GetTplFileDetails(psTemplatePath);
        }
        /// <summary>
        /// Reads at most the first six bytes, looping because Stream.Read may return fewer than
        /// asked. Bytes 4 and 5 become the template major and minor version, bytes 1 and 2 the
        /// encryption major and minor; bytes 0 and 3 are not used. A file shorter than six bytes
        /// leaves the unread positions at zero.
        /// </summary>
        private TemplateVersionDetails GetTplFileDetails(string psTplPath)
        {
            TemplateVersionDetails ret;
            using (Stream stream = File.OpenRead(psTplPath))
            {
                byte[] version = new byte[6];
                int toRead = version.Length;
                int read = 0;
                while (toRead > 0)
                {
                    read = stream.Read(version, version.Length - toRead, toRead);
                    if (read == 0)
                        break;
                    toRead -= read;
                }
                ret = new TemplateVersionDetails(version[4], version[5], version[1], version[2]);
            }
            return ret;
        }
        /// <summary>
        /// Parses the root element's Version attribute with the invariant culture. For "2.13" the
        /// major is (byte)2.13 = 2 and the minor byte.Parse("13") = 13, so "2.5" and "2.50" give
        /// minors 5 and 50. A missing or non-numeric attribute gives 0.0; a fractional part above
        /// 255 makes byte.Parse throw OverflowException. Encryption versions are always zero here.
        /// </summary>
        private TemplateVersionDetails GetXmlFileDetails(string psXmlPath)
        {
            var doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(psXmlPath);
            TemplateVersionDetails ret;
            string versionText = doc.DocumentElement.GetAttribute("Version");
            if (double.TryParse(versionText, NumberStyles.Float, CultureInfo.InvariantCulture, out double parsedVersionValue))
            {
                ret = new TemplateVersionDetails((byte)parsedVersionValue, byte.Parse(versionText.Contains('.') ? versionText.Split('.')[1] : "0"), 0, 0);
            }
            else
            {
                ret = new TemplateVersionDetails(0, 0, 0, 0);
            }
            return ret;
        }
        /// <summary>
        /// Immutable four-byte version; TemplateVersion and EncryptionVersion format each pair as
        /// "major.minor", e.g. 2 and 13 give "2.13", the form DownloadTemplate passes to the update
        /// service.
        /// </summary>
        public struct TemplateVersionDetails:ITemplateVersion
        {
            public TemplateVersionDetails(byte pMajor, byte pMinor, byte pEncMajor, byte pEncMinor)
            {
                MajorVersion = pMajor;
                MinorVersion = pMinor;
                EncryptionMajorVersion = pEncMajor;
                EncryptionMinorVersion = pEncMinor;
            }
            public byte MajorVersion { get; }
            public byte MinorVersion { get; }
            public byte EncryptionMajorVersion { get; }
            public byte EncryptionMinorVersion { get; }
            public string TemplateVersion => string.Format("{0}.{1}", MajorVersion, MinorVersion);
            public string EncryptionVersion => string.Format("{0}.{1}", EncryptionMajorVersion, EncryptionMinorVersion);
        }
        #endregion
    }
}
