namespace Intel.DSA.CommonCore.Controllers.Computer
{
    /// <summary>
    /// The process-wide services every part of DSA shares.
    /// </summary>
    public static class Global
    {
        public static RegistryController Registry { get; set; } = new RegistryController();
    }
}
