/*
 * Maps process names to application names read from an XML file beside the program. Where no entry
 * matches, the process name is returned unchanged. Until DeserializeResolvedApplications runs, or
 * when the file is missing, every name resolves to itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Garrivo.Reporting.Business.Utilities
{
    /// <summary>
    /// Each entry is a ResolvedApplication element with ProcessName and ApplicationName attributes,
    /// under a ResolvedApplications root.
    /// </summary>
    public class ResolvedApplication
    {
        [XmlAttribute]
        public string ProcessName { get; set; }

        [XmlAttribute]
        public string ApplicationName { get; set; }
    }

    public static class ApplicationUtilities
    {
        public const string ResolvedApplicationsFileName = "ResolvedApplications.xml";

        /// <summary>
        /// Application names by process name, without regard to case.
        /// </summary>
        public static Dictionary<string, string> ResolvedApplications { get; private set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Reads ResolvedApplications.xml beside the program; a missing file leaves the map empty.
        /// </summary>
        public static void DeserializeResolvedApplications()
        {
            var fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ResolvedApplicationsFileName);
            if (!File.Exists(fileName))
            {
                return;
            }
            using (var stream = File.OpenRead(fileName))
            {
                var applications = (List<ResolvedApplication>)new XmlSerializer(typeof(List<ResolvedApplication>), new XmlRootAttribute("ResolvedApplications")).Deserialize(stream);
                // Entries whose process names differ only in case keep the first one's application
                // name, so WINWORD and winword both resolve to whichever is listed first. The
                // whole map is replaced in one assignment.
                ResolvedApplications = applications.GroupBy(a => a.ProcessName, StringComparer.OrdinalIgnoreCase)
                    .ToDictionary(g => g.Key, g => g.First().ApplicationName, StringComparer.OrdinalIgnoreCase);
            }
        }

        public static string ResolveApplicationName(string processName)
        {
            // A null processName throws ArgumentNullException from TryGetValue.
            return ResolvedApplications.TryGetValue(processName, out var applicationName) ? applicationName : processName;
        }
    }
}
