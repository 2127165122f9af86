namespace DSAServiceCore.Models
{
    using System;

    /// <summary>
    /// One finished install in the install history.
    /// </summary>
    public class InstallHistoryEntry
    {
        public int UpdateId { get; set; }

        public string Name { get; set; }

        public string Version { get; set; }

        public string Status { get; set; }

        public DateTime Time { get; set; }
    }
}
