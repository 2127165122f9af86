/*
 * Defines the shape of the rebar JSON configuration and parses it with System.Text.Json, matching
 * property names case-insensitively. It carries the ArcDevices ID fragments, the chipset series
 * used for matching, and per-OEM tables that map a chipset series to a ReBarSupported level.
 */
using Intel.DSA.CommonCore.Rules.Models;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;

namespace DSAArcDetect64.Models
{
    public class Config
    {
        /// <summary>
        /// Enum values are read from JSON by name, such as "Partial", rather than as numbers.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public enum ReBarSupported
        {
            Never,
            No,
            Partial,
            Yes
        }

        public class OemChipsetCompatibilityConfig
        {
            public string Series { get; set; }
            public ReBarSupported ReBarSupported { get; set; }
        }

        public class OemCompatibilityConfig
        {
            public string Name { get; set; }
            public List<OemChipsetCompatibilityConfig> ChipsetCompatibility { get; set; }
        }


        public List<string> ArcDevices { get; set; }

        public List<ChipsetConfig> IntelChipsets { get; set; }

        public List<OemCompatibilityConfig> OemCompatibility { get; set; }

        public static Config LoadFromJsonStream(Stream utf8Stream)
        {
            JsonSerializerOptions options = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            };

            // Blocks on the async deserializer. A JSON literal null yields a null Config.
            return JsonSerializer.DeserializeAsync<Config>(utf8Stream, options, CancellationToken.None).GetAwaiter().GetResult();
        }
    }
}
