/*
 * Reads hardware serials and ids through WMI queries and joins them into one string. It also
 * encodes text as Base64, or as AES cipher text given in Base64.
 */
using System;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace Launcher.Utils
{
    /// <summary>
    /// The machine's ids, read from WMI, as the sign-in sends them.
    /// </summary>
    public class HWID
    {
        /// <summary>
        /// Each property runs a new WMI query on every read; nothing is cached.
        /// </summary>
        public string BIOS => Identifier("Win32_BIOS", "SerialNumber");
        public string CPU => Identifier("Win32_Processor", "ProcessorId");
        public string HDD => Identifier("Win32_DiskDrive", "SerialNumber");
        public string SCSI => Identifier("Win32_SCSIController", "DeviceID");

        public string SimpleBuild()
        {
            // A missing id gives an empty part, so with no ids found the result is "---".
            return string.Join("-", BIOS, CPU, HDD, SCSI);
        }

        public string Base64Encode(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// AES-256 CBC with PKCS7 padding; the cipher text comes out in Base64.
        /// </summary>
        public string EncryptString(string text, byte[] key, byte[] iv)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform encryptor = aes.CreateEncryptor(key, iv))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                // Aes.Create defaults to CBC with PKCS7 padding. The cipher text is the UTF-8
                // length rounded up to the next multiple of 16, with a whole extra block when the
                // length already is one: 10 bytes give 16 (24 Base64 characters), and 16 bytes
                // give 32 (44 characters).
                return Convert.ToBase64String(encryptor.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        private static string Identifier(string wmiClass, string property)
        {
            using (var searcher = new ManagementObjectSearcher($"SELECT {property} FROM {wmiClass}"))
            {
                foreach (ManagementObject obj in searcher.Get())
                {
                    // The first instance with a non-null value wins, trimmed; with none, the
                    // result is empty.
                    if (obj[property] != null)
                        return obj[property].ToString().Trim();
                }
            }
            return "";
        }
    }
}
