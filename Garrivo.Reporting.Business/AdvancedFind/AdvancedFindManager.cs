using System.Collections.Generic;

namespace Garrivo.Reporting.Business.AdvancedFind
{
    /// <summary>
    /// The filter fields that reports know, each with the column it filters on.
    /// </summary>
    public static class AdvancedFindManager
    {
        public const string ServerField = "Server";
        public const string UserField = "User";

        public static Dictionary<string, string> FieldColumns { get; } = new Dictionary<string, string>();

        public static void Init()
        {
            FieldColumns[ServerField] = "TerminalServerID";
            FieldColumns[UserField] = "UserID";
        }
    }
}
