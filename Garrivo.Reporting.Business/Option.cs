/*
 * Keeps the Options table in one process-wide map from OptionEnum to its raw text, which typed
 * getters parse with the invariant culture, giving a default when a value is missing or does not
 * parse. LoadOptions refills the map from the database. UpdateOption writes a row and then the
 * map, so reads see the new value without a reload. Until LoadOptions has run against a configured
 * database, every getter gives its missing value.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using Garrivo.Reporting.Base;
using Garrivo.Reporting.Model;
using Garrivo.Reporting.Model.Enumerations;

namespace Garrivo.Reporting.Business
{
    /// <summary>
    /// The Options table, read through a cache that LoadOptions fills.
    /// </summary>
    public static class Option
    {
        private static readonly ConcurrentDictionary<OptionEnum, string> _options = new ConcurrentDictionary<OptionEnum, string>();

        public static void LoadOptions()
        {
            // Without a configured connection the map keeps what it already held, which at first
            // is nothing.
            if (!TSLProperties.Configured())
            {
                return;
            }
            using (var context = new TSLDbContext())
            {
                var rows = context.Options.ToList();
                // Cleared only after the rows are read, so a query that throws leaves the old
                // cache in place. A row deleted from the table is dropped from the map.
                _options.Clear();
                foreach (var row in rows)
                {
                    _options[(OptionEnum)row.OptionID] = row.OptionValue;
                }
            }
        }

        public static string GetOption(OptionEnum option)
        {
            return _options.TryGetValue(option, out var value) ? value : null;
        }

        public static bool GetOption_Bool(OptionEnum option)
        {
            // A missing or unparsable value gives false. bool.TryParse accepts "true" and "false"
            // in any case.
            return bool.TryParse(GetOption(option), out var value) && value;
        }

        public static DateTime GetOption_DateTime(OptionEnum option)
        {
            return DateTime.TryParse(GetOption(option), CultureInfo.InvariantCulture, DateTimeStyles.None, out var value) ? value : DateTime.MinValue;
        }

        public static int GetOption_Int(OptionEnum option, int valueWhenMissing)
        {
            return int.TryParse(GetOption(option), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : valueWhenMissing;
        }

        /// <summary>
        /// The collecting interval, CollectingInterval seconds (60 when missing).
        /// </summary>
        public static TimeSpan GetInterval()
        {
            // For example, "300" gives five minutes, and a missing or non-integer value gives 60
            // seconds.
            return TimeSpan.FromSeconds(GetOption_Int(OptionEnum.CollectingInterval, 60));
        }

        public static void UpdateOption(OptionEnum option, string value)
        {
            using (var context = new TSLDbContext())
            {
                // Find looks the row up by its primary key, the option's enum number, and a new
                // row is added when none exists.
                var row = context.Options.Find((int)option);
                if (row == null)
                {
                    context.Options.Add(new OptionRow { OptionID = (int)option, OptionValue = value });
                }
                else
                {
                    row.OptionValue = value;
                }
                context.SaveChanges();
            }
            // Set only after SaveChanges returns, so a save that throws leaves the cached value
            // unchanged.
            _options[option] = value;
        }
    }
}
