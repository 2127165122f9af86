/*
 * Treats a system as mobile exactly when the battery query reports a battery, so a failed query
 * counts as not mobile.
 */
namespace DSAArcDetect64.Models
{
    public class FormFactor
    {
        public bool IsMobile()
        {
            Battery battery = new Battery();

            if (battery.DoesSystemHaveBattery())
            {
                return true;
            }

            return false;
        }
    }
}
