namespace DSAExternalService
{
    using Intel.DSA.CommonCore.Controllers;

    /// <summary>
    /// Implements the WCF service. This does not implement any functionality, but rather, its partial
    /// classes implement the various IExternal service interfaces.
    /// </summary>
    public partial class External : LoggingBaseClass, IExternal
    {
    }
}
