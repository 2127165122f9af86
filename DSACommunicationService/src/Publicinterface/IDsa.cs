namespace Publicinterface
{
    using System.ServiceModel;
    using DSACommunicationService;

    /// <summary>
    /// The "Dsa" WCF service of the tray, the helper and the web UI.
    /// </summary>
    [ServiceContract]
    public interface IDsa : IInstall, INotification, ISettings
    {
    }
}
