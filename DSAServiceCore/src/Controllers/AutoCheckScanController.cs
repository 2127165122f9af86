/*
 * Builds the auto-detect summary from two stored settings. These are the last scan time, which is
 * null when none was recorded, and the number of updates available, which is -1 when missing or
 * unparsable.
 */
namespace DSAServiceCore.Controllers
{
    using DSAServiceCore.Controllers.Computer;
    using DSAServiceCore.WcfModels;

    /// <summary>
    /// Reports the last scan from the settings.
    /// </summary>
    public class AutoCheckScanController
    {
        private readonly SettingsController _settings;

        public AutoCheckScanController(SettingsController settings)
        {
            _settings = settings;
        }

        public AutoDetectDetails GetAutoDetectDetails()
        {
            return new AutoDetectDetails
            {
                LastScanTime = _settings.GetLastScanTime(),
                NumberUpdatesAvailable = _settings.GetNumberUpdatesAvailable()
            };
        }
    }
}
