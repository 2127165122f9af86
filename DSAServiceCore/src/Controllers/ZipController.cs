namespace DSAServiceCore.Controllers
{
    using System.IO;
    using System.IO.Compression;

    /// <summary>
    /// Reads the text entries of a zip archive.
    /// </summary>
    public class ZipController
    {
        private readonly Stream _stream;

        public ZipController(Stream stream)
        {
            _stream = stream;
        }

        /// <summary>
        /// The entry's UTF-8 text, or null when the archive has no entry of that name.
        /// </summary>
        public string ReadEntryText(string entryName)
        {
            _stream.Position = 0;
            using (ZipArchive archive = new ZipArchive(_stream, ZipArchiveMode.Read, true))
            {
                ZipArchiveEntry entry = archive.GetEntry(entryName);
                if (entry == null)
                {
                    return null;
                }

                using (StreamReader reader = new StreamReader(entry.Open()))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
