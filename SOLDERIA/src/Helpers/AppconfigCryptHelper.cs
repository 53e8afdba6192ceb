/*
 * Encrypts and decrypts strings with Windows DPAPI in the current user's scope plus a fixed
 * entropy, using Base64 text on the outside. EncryptString turns the SecureString into plain text,
 * then UTF-16 bytes, then protected bytes, then Base64. DecryptString runs the same chain
 * backwards into a read-only SecureString.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace SOLDERIA.Helpers
{
    public static class AppconfigCryptHelper
    {
        private static byte[] entropy = Encoding.Unicode.GetBytes("<DPAPI_ENTROPY>");

        public static string EncryptString(SecureString input)
        {
            string encryptedData = Convert.ToBase64String(ProtectedData.Protect(Encoding.Unicode.GetBytes(AppconfigCryptHelper.ToInsecureString(input)), entropy, DataProtectionScope.CurrentUser));
            return encryptedData;
        }

        public static SecureString DecryptString(string encryptedData)
        {
            SecureString secure = new SecureString();
            try
            {
                // Unprotect throws when the text was protected by another Windows user or with
                // different entropy, and the catch below turns that into an empty result.
                byte[] decryptedData = ProtectedData.Unprotect(Convert.FromBase64String(encryptedData), entropy, DataProtectionScope.CurrentUser);

                return AppconfigCryptHelper.ToSecureString(Encoding.Unicode.GetString(decryptedData));
            }
            catch
            {
                // Any failure, such as bad Base64, the wrong user or the wrong entropy, yields an
                // empty SecureString that is still writable, instead of an exception.
                return secure;
            }
        }

        public static SecureString ToSecureString(string input)
        {
            SecureString secure = new SecureString();
            foreach (char c in input)
            {
                secure.AppendChar(c);
            }
            secure.MakeReadOnly();
            return secure;
        }

        public static string ToInsecureString(SecureString input)
        {
            string returnValue = string.Empty;
            IntPtr ptr = Marshal.SecureStringToBSTR(input);
            try
            {
                returnValue = Marshal.PtrToStringBSTR(ptr);
            }
            finally
            {
                // ZeroFreeBSTR wipes the unmanaged copy even if the conversion throws, while the
                // returned managed string stays in memory.
                Marshal.ZeroFreeBSTR(ptr);
            }

            return returnValue;
        }
    }
}
