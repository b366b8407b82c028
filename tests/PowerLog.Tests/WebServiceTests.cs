using DalsaLor;
using PowerCal.Interfaces.Enums;
using PowerCal.Interfaces.Services;
using PowerCalServer;
using System;
using System.Configuration;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace PowerLog.Tests
{
    /// <summary>
    /// The stand-in download server and web API, on the port of the ChipmasterServerUrl setting, serving a folder
    /// with a binary ORI and a template whose server version is 7.
    /// </summary>
    public sealed class FileServerFixture : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        public readonly byte[] Ori = Enumerable.Range(0, 4096).Select(i => (byte)(i * 7 % 256)).ToArray();
        public readonly string Template = "template E38\r\nversion 7\r\n";
        public readonly FileServer Server;

        public FileServerFixture()
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllBytes(Path.Combine(Folder, "12345678.ori"), Ori);
            File.WriteAllText(Path.Combine(Folder, "E38.tpl"), Template);
            File.WriteAllText(Path.Combine(Folder, "E38.tpl.version"), "7");
            Server = new FileServer(Folder, new Uri(ConfigurationManager.AppSettings["ChipmasterServerUrl"]).Port);
            Server.Start();
        }

        public void Dispose()
        {
            Server.Dispose();
            Directory.Delete(Folder, true);
        }
    }

    public class WebServiceTests : IClassFixture<FileServerFixture>
    {
        private readonly FileServerFixture Fixture;

        public WebServiceTests(FileServerFixture fixture)
        {
            Fixture = fixture;
        }

        private class StatusRecorder : IOnlineStatusMessageService
        {
            public OnlineStatus? Status;
            public string Message;

            public void SetOnlineStatus(OnlineStatus status) => Status = status;

            public void SetToolTipMessage(string toolTipMessage) => Message = toolTipMessage;
        }

        private static byte[] Bytes(Stream stream)
        {
            var copy = new MemoryStream();
            stream.Position = 0;
            stream.CopyTo(copy);
            return copy.ToArray();
        }

        private static JwtSecurityToken SignedInUser() =>
            new JwtSecurityToken(new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken("PowerCalServer", "PowerCal")));

#pragma warning disable CS0612 // the Chipmaster service is obsolete, and still the one the calibration dialog uses
        [Fact]
        public void ChipmasterOriComesBackByteForByte()
        {
            var status = new StatusRecorder();
            var service = new ChipmasterRevolutionWebService(status);

            Assert.Equal(Fixture.Ori, Bytes(service.GetOri("12345678.ori")));
            Assert.Equal(OnlineStatus.Online, status.Status);

            Assert.Throws<FileNotFoundException>(() => service.GetOri("87654321.ori"));
            Assert.Equal(OnlineStatus.Online, status.Status);

            Assert.Throws<Exception>(() => service.GetOri(""));
            Assert.Equal((OnlineStatus.Offline, "Server did not respond"), (status.Status.Value, status.Message));
        }

        [Fact]
        public void ChipmasterTemplateIsNullWhenTheLocalOneIsCurrent()
        {
            var service = new ChipmasterRevolutionWebService(null);

            Assert.Null(service.GetTemplate("E38", "7", "2"));
            Assert.Equal(Fixture.Template, Encoding.ASCII.GetString(Bytes(service.GetTemplate("E38", "6", "2"))));
            Assert.Throws<FileNotFoundException>(() => service.GetTemplate("T42", "1", "2"));
        }
#pragma warning restore CS0612

        [Fact]
        public void PowerCalWebServiceSendsTheUsersTokenAndMapsNotFound()
        {
            var service = new PowerCalWebService(Fixture.Server.BaseUrl, SignedInUser);

            Assert.Equal(Fixture.Ori, Bytes(service.GetOri("12345678.ori")));
            Assert.Equal(Fixture.Template, Encoding.ASCII.GetString(Bytes(service.GetTemplate("E38", "6", "2"))));
            Assert.Throws<FileNotFoundException>(() => service.GetOri("87654321.ori"));

            var signedOut = new PowerCalWebService(Fixture.Server.BaseUrl, () => null);
            Assert.Equal("Failed to retrieve file from server.", Assert.Throws<Exception>(() => signedOut.GetOri("12345678.ori")).Message);
        }

        private class NoOri : IOriService
        {
            public Stream GetOri(string oriName) => null;
        }

        [Fact]
        public async Task OriFileServiceReadsTheCacheElseFetchesAndCaches()
        {
            var cache = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "Ori");
            var service = new LorsatixOriFileService(cache) { OriWebService = new PowerCalWebService(Fixture.Server.BaseUrl, SignedInUser) };
            File.WriteAllBytes(Path.Combine(cache, "local.ori"), new byte[] { 1, 2, 3 });

            using (var local = service.GetOri("local.ori"))
            {
                Assert.Equal(new byte[] { 1, 2, 3 }, Bytes(local));
            }
            using (var fetched = await service.GetOriAsync("12345678.ori"))
            {
                Assert.Equal(Fixture.Ori, Bytes(fetched));
            }
            Assert.Equal(Fixture.Ori, File.ReadAllBytes(Path.Combine(cache, "12345678.ori")));

            // nothing from the web service: nothing is cached
            service.OriWebService = new NoOri();
            Assert.Throws<FileNotFoundException>(() => service.GetOri("87654321.ori"));
            Assert.False(File.Exists(Path.Combine(cache, "87654321.ori")));
            Directory.Delete(Path.GetDirectoryName(cache), true);
        }
    }
}
