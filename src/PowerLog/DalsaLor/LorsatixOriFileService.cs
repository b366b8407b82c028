using System;
using System.IO;
using System.Threading.Tasks;
using PowerCal.Interfaces.Services;

namespace DalsaLor
{
    public class LorsatixOriFileService : IOriService
    {
        string _sOriPath;

        public LorsatixOriFileService()
        {
            _sOriPath = null;
        }

        public LorsatixOriFileService(string psPath)
        {
            OriFilePath = psPath;
        }

        public string OriFilePath
        {
            get { return _sOriPath; }
            set
            {
                if (!Directory.Exists(value))
                {
                    Directory.CreateDirectory(value);
                }
                _sOriPath = value;
            }
        }

        public IOriService OriWebService { get; set; }

        public Stream GetOri(String oriName)
        {
            var fulloripath = Path.Combine(_sOriPath ?? "", oriName);

            if (File.Exists(fulloripath)) return File.OpenRead(fulloripath);
            if (OriWebService != null)
            {
                using (var ws = OriWebService.GetOri(oriName))
                {
                    if (ws != null)
                    {
                        using (var ls = File.OpenWrite(fulloripath))
                        {
                            ws.Seek(0, SeekOrigin.Begin);
                            ws.CopyTo(ls);
                        }
                    }
                }
            }

            return File.Exists(fulloripath) ? File.OpenRead(fulloripath) : throw new FileNotFoundException("Unable to find Ori", oriName);
        }

        public async Task<Stream> GetOriAsync(string oriName) => await Task.FromResult(GetOri(oriName));
    }
}
