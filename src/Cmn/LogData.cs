/*
 * Holds the fields of a single log entry, from the event kind and the account and environment it
 * belongs to, to timing, error text and the step reached. Type and Event carry Newtonsoft's
 * StringEnumConverter, so JSON output holds their enum names, not numbers. Every string property
 * starts as an empty string, not null. Clone builds a new instance with each property copied, so
 * the copy can be changed without touching the original.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace InsMan.Cmn
{
    /// <summary>
    /// ログデータ格納クラス
    /// </summary>
    public class LogData
    {
        /// <summary>
        /// StringEnumConverter writes and reads this value by its enum name; renaming a LogType
        /// member changes the serialized text and stops older JSON from reading back.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public LogType Type { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public LogEvent Event { get; set; }
        /// <summary>
        /// The string properties start empty, so a freshly built entry serializes these fields as
        /// "" rather than null.
        /// </summary>
        public string Id { get; set; } = string.Empty;
        public string Pass { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public DataShape DataShape { get; set; }
        public ProductShape ProductShape { get; set; }
        public string EnvName { get; set; } = string.Empty;
        public string EnvDomain { get; set; } = string.Empty;
        public string Ver { get; set; } = string.Empty;
        public string TotalTime { get; set; } = string.Empty;
        public string UniqKey { get; set; } = string.Empty;
        public string Error { get; set; } = string.Empty;
        public string Step { get; set; } = string.Empty;
        public string AntiProduct { get; set; } = string.Empty;

        /// <summary>
        /// Copies each property one by one; a new property must be added here too, or clones will
        /// silently fall back to its default.
        /// </summary>
        public LogData Clone()
        {
            return new LogData
            {
                Type = Type,
                Event = Event,
                Id = Id,
                Pass = Pass,
                Name = Name,
                DataShape = DataShape,
                ProductShape = ProductShape,
                EnvName = EnvName,
                EnvDomain = EnvDomain,
                Ver = Ver,
                TotalTime = TotalTime,
                UniqKey = UniqKey,
                Error = Error,
                Step = Step,
                AntiProduct = AntiProduct
            };
        }
    }
}
