using System;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using PowerCal.Interfaces.Services;

namespace DalsaLor
{
    public class PowerCalWebService : IOriService, ITemplateService
    {
        protected static readonly HttpClient HttpClient = new HttpClient();

        protected string FileServiceUrl { get; }
        protected Func<JwtSecurityToken> GetUserJwt { get; }

        public PowerCalWebService(string powerCalServerApiUrl, Func<JwtSecurityToken> getUserJwt)
        {
            FileServiceUrl = powerCalServerApiUrl + "api/files/";
            GetUserJwt = getUserJwt;
        }

        public Stream GetOri(string oriName)
        {
            var requestUrl = FileServiceUrl + "DownloadOriFile/" + oriName;
            return SendFileRequest(requestUrl);
        }

        public Stream GetTemplate(string templateName, string localVersion, string localEncryptionVersion)
        {
            var templateFileName = templateName + ".tpl";
            var requestUrl = FileServiceUrl + "GetLatestTemplateFile/" + templateFileName + "?v=" + localVersion;
            return SendFileRequest(requestUrl);
        }

        protected MemoryStream SendFileRequest(string requestUrl) => SendFileRequestAsync(requestUrl).GetAwaiter().GetResult();

        protected async Task<MemoryStream> SendFileRequestAsync(string requestUrl)
        {
            using (var request = new HttpRequestMessage(HttpMethod.Get, requestUrl))
            {
                request.Headers.Authorization = CreateAuthHeader();
                using (var response = await HttpClient.SendAsync(request))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var memoryStream = new MemoryStream();
                        await response.Content.CopyToAsync(memoryStream);
                        memoryStream.Position = 0;
                        return memoryStream;
                    }
                    else if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        throw new FileNotFoundException("File not found on server.");
                    }
                    else
                    {
                        throw new Exception("Failed to retrieve file from server.");
                    }
                }
            }
        }

        protected AuthenticationHeaderValue CreateAuthHeader()
        {
            AuthenticationHeaderValue result = null;
            var jwt = GetUserJwt?.Invoke();

            if (!string.IsNullOrWhiteSpace(jwt?.RawData))
            {
                result = new AuthenticationHeaderValue("Bearer", jwt.RawData);
            }

            return result;
        }
    }
}
