/*
 * Keeps a string's characters in a SecureString and converts implicitly to and from string,
 * rebuilding a managed string on each read.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Ixravo.Templates
{
    public class EncryptedString
    {
        SecureString secureString { get; set; }
        /// <summary>
        /// A null argument throws NullReferenceException in the foreach.
        /// </summary>
        public EncryptedString(string str)
        {
            secureString = new SecureString();
            foreach (var c in str)
            {
                secureString.AppendChar(c);
            }
        }
        public static implicit operator string(EncryptedString eStr)
        {
            return eStr.ToString();
        }
        public static implicit operator EncryptedString(string str)
        {
            return new EncryptedString(str);
        }
        /// <summary>
        /// Copies the characters into an unmanaged buffer, builds a managed string from it, and
        /// zero-fills and frees the buffer in finally even if conversion fails.
        /// </summary>
        public override string ToString()
        {
            IntPtr unmanagedString = IntPtr.Zero;
            try
            {
                unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                return Marshal.PtrToStringUni(unmanagedString);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
            }
        }
    }
}
