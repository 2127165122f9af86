namespace DSAExternalService.ClientModels
{
    /// <summary>
    /// Data class for the device information returned by the WCF external api.
    /// </summary>
    public class Device
    {
        /// <summary>
        /// Same value as UpdatedDriver.Id; 0 means no matching update record.
        /// </summary>
        public uint Id { get; set; }

        public string Name { get; set; }

        public string Category { get; set; }

        public string CurrentDriverVersion { get; set; }

        /// <summary>
        /// Currently always a copy of CurrentDriverVersion.
        /// </summary>
        public string UnmodifiedCurrentDriverVersion { get; set; }

        public AvailableUpdate UpdatedDriver { get; set; }
    }
}
