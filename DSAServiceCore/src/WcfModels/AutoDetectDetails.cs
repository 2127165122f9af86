namespace DSAServiceCore.WcfModels
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// When the last scan ran and how many updates it found (-1 while counting).
    /// </summary>
    [DataContract]
    public class AutoDetectDetails
    {
        [DataMember]
        public DateTime? LastScanTime { get; set; }

        [DataMember]
        public int NumberUpdatesAvailable { get; set; }
    }
}
