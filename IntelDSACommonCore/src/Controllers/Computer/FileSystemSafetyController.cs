/*
 * Checks paths through FileSystemController before DSA works in them.
 * CreateOrVerifyDsaDirectoriesAndFiles creates the DSA directory and then its five sub-folders in
 * order, and stops at the first one that is missing or is a reparse point. IsFileSafe judges a
 * file first by its containing directory and then by its own attributes.
 */
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Interfaces;
using System.IO;
using System.Linq;

namespace Intel.DSA.CommonCore.Controllers.Computer
{
    /// <summary>
    /// Creates the DSA directory tree and refuses directories and files that are links,
    /// read-only or missing.
    /// </summary>
    public class FileSystemSafetyController : IFileSystemSafety
    {
        private readonly FileSystemController _fileSystem;

        public FileSystemSafetyController(FileSystemController fileSystem)
        {
            _fileSystem = fileSystem;
        }

        public bool CreateOrVerifyDsaDirectoriesAndFiles(ISettingsRead settings)
        {
            return CreateOrVerifyDsaDirectoriesAndFiles(settings.GetDsaDirectory());
        }

        /// <summary>
        /// True when the directory and its sub-folders exist (created when missing) and are safe.
        /// </summary>
        public bool CreateOrVerifyDsaDirectoriesAndFiles(string dsaDirectory)
        {
            // The root comes first, then the sub-folders in the order GetDsaSubDirectories returns
            // them.
            var directories = new[] { dsaDirectory }.Concat(SettingsReadController.GetDsaSubDirectories(dsaDirectory));
            foreach (string directory in directories)
            {
                // Each folder is created before it is checked. The first unsafe one returns false,
                // and the folders after it are neither created nor checked.
                _fileSystem.CreateDirectory(directory);
                if (IsDirectorySafe(directory) != PathSafetyEnum.Success)
                {
                    return false;
                }
            }

            return true;
        }

        public bool CreateOrVerifyFallbackDsaDirectoriesAndFiles()
        {
            return CreateOrVerifyDsaDirectoriesAndFiles(SettingsReadController.FallbackDsaDirectory);
        }

        public PathSafetyEnum IsDirectorySafe(string directory)
        {
            if (!_fileSystem.DirectoryExists(directory))
            {
                return PathSafetyEnum.DirectoryNotFound;
            }

            // Only the reparse-point flag is tested here, which covers symbolic links and
            // junctions; a read-only directory still counts as safe.
            return (_fileSystem.GetAttributes(directory) & FileAttributes.ReparsePoint) != 0 ? PathSafetyEnum.DirectoryIsLink : PathSafetyEnum.Success;
        }

        /// <summary>
        /// A file that does not exist yet is safe when its directory is.
        /// </summary>
        public PathSafetyEnum IsFileSafe(string file)
        {
            // GetFullPath runs first so that a bare name like "a.txt" resolves against the current
            // directory rather than giving an empty directory name.
            PathSafetyEnum directorySafety = IsDirectorySafe(Path.GetDirectoryName(Path.GetFullPath(file)));
            if (directorySafety != PathSafetyEnum.Success || !_fileSystem.FileExists(file))
            {
                // An unsafe directory's result is passed through unchanged. A safe directory with
                // no such file gives FileSafe, since a new file there would not be a link.
                return directorySafety == PathSafetyEnum.Success ? PathSafetyEnum.FileSafe : directorySafety;
            }

            FileAttributes attributes = _fileSystem.GetAttributes(file);
            if ((attributes & FileAttributes.ReparsePoint) != 0)
            {
                return PathSafetyEnum.FileIsLink;
            }

            if ((attributes & FileAttributes.ReadOnly) != 0)
            {
                return PathSafetyEnum.FileIsReadOnly;
            }

            // The checks run in the order link, read-only, then directory or device, so a
            // read-only link reports FileIsLink.
            return (attributes & (FileAttributes.Directory | FileAttributes.Device)) != 0 ? PathSafetyEnum.FileIsNotRegular : PathSafetyEnum.FileSafe;
        }
    }
}
