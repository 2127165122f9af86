namespace DSAServiceCore.Controllers
{
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;
    using DSAServiceCore.Models;
    using Intel.DSA.CommonCore.Controllers.Computer;

    /// <summary>
    /// Keeps the last download of each data URI in the DSA data directory, in a file named by the
    /// SHA-256 of the URI's text.
    /// </summary>
    public class DownloadCacheController
    {
        public DownloadCache GetBytes(Uri uri)
        {
            string path = GetCachePath(uri);
            return File.Exists(path) ? new DownloadCache { Content = File.ReadAllBytes(path) } : null;
        }

        public void Store(Uri uri, byte[] content)
        {
            string path = GetCachePath(uri);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, content);
        }

        private static string GetCachePath(Uri uri)
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(uri.AbsoluteUri));
                string name = BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant() + ".cache";
                return Path.Combine(new SettingsReadController().GetDsaDataDirectory(), name);
            }
        }
    }
}
