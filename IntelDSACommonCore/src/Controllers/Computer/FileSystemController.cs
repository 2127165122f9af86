using System.IO;

namespace Intel.DSA.CommonCore.Controllers.Computer
{
    /// <summary>
    /// The file system operations the safety checks build on.
    /// </summary>
    public class FileSystemController
    {
        public void CreateDirectory(string directory) => Directory.CreateDirectory(directory);

        public bool DirectoryExists(string directory) => Directory.Exists(directory);

        public bool FileExists(string file) => File.Exists(file);

        public FileAttributes GetAttributes(string path) => File.GetAttributes(path);
    }
}
