using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Ionic.Zip;
using PowerCal.Interfaces.Enums;
using PowerCal.Interfaces.Services;

namespace DalsaLor
{
    [Obsolete]
    public class ChipmasterRevolutionWebService : IOriService, ITemplateService
    {
        private readonly string LoginString = "&login=Powercal&password=YOUR_PASSWORD";
        private readonly string DeviceIdbase = "&device_id=";
        private readonly string UrlBase = System.Configuration.ConfigurationManager.AppSettings["ChipmasterServerUrl"] ?? "http://download.vendor.example/downloader.php?";

        private string QueryString { get; set; }
        private string ParamString { get; set; }
        private string DeviceIdString { get { return DeviceIdbase + RandomIdGenerator.Next(); } }
        private Random RandomIdGenerator { get; set; }
        private IOnlineStatusMessageService Status{ get; set; }

        private string URL
        {
            get { return UrlBase + QueryString + ParamString + LoginString + DeviceIdString; }
        }

        public ChipmasterRevolutionWebService(IOnlineStatusMessageService pMessageService)
        {
            Status = pMessageService;
            RandomIdGenerator = new Random();
        }

        public Stream GetOri(string oriName)
        {
            QueryString = "query=download_frg";
            ParamString = "&calid=" + oriName;
            var encodedOri = string.Empty;

            var ms = new MemoryStream();

            using (var response = PerformWebRequest(URL))
            {
                using (var receiveStream = response.GetResponseStream())
                {
                    using (var readStream = new StreamReader(receiveStream, Encoding.Latin1))
                    {
                        string str;

                        while ((str = readStream.ReadLine()) != null)
                        {
                            if (str.Contains("size:"))
                            {
                                break;
                            }

                            if (str.Contains("No matching files found"))
                            {
                                Status?.SetOnlineStatus(OnlineStatus.Connected);
                                throw new FileNotFoundException("Server could not find " + oriName);
                            }

                            if (str.Contains("ERROR"))
                            {
                                Status?.SetOnlineStatus(OnlineStatus.Offline);
                                Status?.SetToolTipMessage("Server did not respond");
                                throw new Exception("An error occured communicating with the template server");
                            }
                        }

                        encodedOri = readStream.ReadToEnd();
                    }
                }
            }

            if (string.IsNullOrEmpty(encodedOri))
            {
                Status?.SetOnlineStatus(OnlineStatus.Connected);
                throw new FileNotFoundException("File was not found on server", oriName);
            }

            using (var encMs = new MemoryStream(Encoding.Latin1.GetBytes(encodedOri)))
            {
                using (var zip = ZipFile.Read(encMs))
                {
                    if (zip.Entries.Count != 1)
                    {
                        throw new Exception("Ori file " + oriName + " is in the wrong format");
                    }

                    using (var crStream = zip.First().OpenReader())
                    {
                        crStream.CopyTo(ms);
                    }
                }
            }

            Status?.SetOnlineStatus(OnlineStatus.Connected);

            return ms;
        }

        public Stream GetTemplate(string templateName, string localVersion, string localEncryptionVersion)
        {
            QueryString = "query=rev_template_download_cmd";
            ParamString = "&param=" + templateName + ".tpl -ev:" + localEncryptionVersion + " -fv:" + localVersion + " -i:";
            var encodedTemplate = string.Empty;
            var found = false;

            try
            {
                using (var response = PerformWebRequest(URL))
                {
                    using (var receiveStream = response.GetResponseStream())
                    {
                        if (receiveStream != null)
                        {
                            using (var readStream = new StreamReader(response.GetResponseStream(), Encoding.Latin1))
                            {
                                string str;

                                while ((str = readStream.ReadLine()) != null)
                                {
                                    if (str.Contains("size:"))
                                    {
                                        found = true;
                                        encodedTemplate = readStream.ReadToEnd();
                                        break;
                                    }

                                    if (str.Trim() == "OK")
                                    {
                                        break;
                                    }

                                    if (str.Contains("not found"))
                                    {
                                        Status?.SetOnlineStatus(OnlineStatus.Connected);
                                        throw new FileNotFoundException("Server could not find " + templateName + ".tpl");
                                    }

                                    if (str.Contains("ERROR"))
                                    {
                                        throw new Exception("An error occured communicating with the template server");
                                    }
                                }
                            }
                        }
                        else
                        {
                            throw new Exception("Template Server did not respond.");
                        }
                    }
                }

                Status?.SetOnlineStatus(OnlineStatus.Connected);
                return found
                    ? new MemoryStream(Encoding.Latin1.GetBytes(encodedTemplate))
                    : null;
            }
            catch (FileNotFoundException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                Status?.SetOnlineStatus(OnlineStatus.Offline);
                Status?.SetToolTipMessage("Server did not respond");
                throw e;
            }
        }

        private HttpWebResponse PerformWebRequest(string url)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.ContentType = "text/html";
            return (HttpWebResponse)request.GetResponse();
        }
    }
}
