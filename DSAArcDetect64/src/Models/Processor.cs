/*
 * Reads processor details from native code and returns vendor, brand, family and model through out
 * parameters. It reports whether the vendor string equals the expected vendor constant.
 */
namespace DSAArcDetect64.Models
{
    public class Processor
    {
        private const string VendorIntel = @"GenuineIntel";

        private Config Config { get; set; }

        protected DSACoreInterop.Processor ProcessorNative { get; set; }

        public Processor(Config config)
        {
            Config = config;
            ProcessorNative = new DSACoreInterop.Processor();
        }

        public bool IsIntelProcessor(out string vendor, out string brand, out int family, out int model)
        {
            var details = ProcessorNative.GetProcessorDetails();

            vendor = details.Vendor;
            brand = details.Brand;
            family = details.Family;
            model = details.Model;

            // string.Compare with no options is case-sensitive and culture-aware. A null vendor
            // compares as less than the constant, so the result is false.
            return string.Compare(vendor, VendorIntel) == 0;
        }
    }
}
