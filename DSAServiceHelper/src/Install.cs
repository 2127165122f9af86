using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.WcfModels;
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;

namespace DSAServiceHelper
{
    /// <summary>
    /// Starts the installer of a downloaded update once the package in the download directory
    /// matches the size and hashes of its install detail.
    /// </summary>
    internal class Install
    {
        private readonly ILogging _logging;

        /// <summary>
        /// Failures reach the caller as exceptions, which it logs and records itself.
        /// </summary>
        public Install(ILogging logging, ITelemetry telemetry)
        {
            _logging = logging;
        }

        /// <summary>
        /// Returns the started installer's process id; throws when the package is missing or does
        /// not match.
        /// </summary>
        public int Start(int updateId, InstallDetail installDetail)
        {
            if (installDetail == null)
            {
                throw new ArgumentNullException(nameof(installDetail), $"No install detail for update {updateId}");
            }

            string package = Path.Combine(new SettingsReadController().GetDsaDownloadDirectory(), installDetail.FileName);
            var packageFile = new FileInfo(package);
            if (!packageFile.Exists)
            {
                throw new FileNotFoundException($"Package of update {updateId} not found", package);
            }

            if (packageFile.Length != installDetail.FileSize)
            {
                throw new InvalidDataException($"Package {package} has {packageFile.Length} bytes, expected {installDetail.FileSize}");
            }

            CheckHash(package, SHA256.Create(), installDetail.FileHash);
            CheckHash(package, SHA1.Create(), installDetail.FileHashSha1);

            _logging.TraceInformation($"Starting {package} {installDetail.InstallOptions} for update {updateId}", GetType(), nameof(Start));
            var process = Process.Start(new ProcessStartInfo(package, installDetail.InstallOptions ?? string.Empty)
            {
                UseShellExecute = false,
                WorkingDirectory = packageFile.DirectoryName
            });
            return process.Id;
        }

        /// <summary>
        /// An empty expected hash is not checked.
        /// </summary>
        private static void CheckHash(string package, HashAlgorithm algorithm, string expected)
        {
            using (algorithm)
            using (var stream = File.OpenRead(package))
            {
                if (string.IsNullOrEmpty(expected))
                {
                    return;
                }

                string actual = BitConverter.ToString(algorithm.ComputeHash(stream)).Replace("-", string.Empty);
                if (!actual.Equals(expected, StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidDataException($"Package {package} has hash {actual}, expected {expected}");
                }
            }
        }
    }
}
