using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Ixravo.Utils
{
    /// <summary>
    /// Resolves paths on mapped network drives to their UNC form, so that two names of one file compare equal.
    /// </summary>
    public static class NetworkDrives
    {
        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetGetConnection(string localName, StringBuilder remoteName, ref int length);

        /// <summary>
        /// The full path of <paramref name="path"/>, with a mapped drive letter replaced by its network share.
        /// </summary>
        public static string GetUNCPath(string path)
        {
            var fullPath = Path.GetFullPath(path);
            if (OperatingSystem.IsWindows() && fullPath.Length > 2 && fullPath[1] == ':')
            {
                var remoteName = new StringBuilder(512);
                var length = remoteName.Capacity;
                if (WNetGetConnection(fullPath.Substring(0, 2), remoteName, ref length) == 0)
                {
                    return remoteName.ToString().TrimEnd('\\') + fullPath.Substring(2);
                }
            }

            return fullPath;
        }
    }
}
