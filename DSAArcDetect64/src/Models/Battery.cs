/*
 * Wraps the interop battery query so that any exception is swallowed and reported as false,
 * meaning no battery.
 */
namespace DSAArcDetect64.Models
{
    public class Battery
    {
        protected DSACoreInterop.Battery BatteryInterop { get; set; }

        public Battery()
        {
            BatteryInterop = new DSACoreInterop.Battery();
        }

        public bool DoesSystemHaveBattery()
        {
            try
            {
                return BatteryInterop.DoesSystemHaveBattery();
            }
            catch { }

            return false;
        }
    }
}
