using System.Configuration;

namespace Garrivo.Reporting.Base
{
    public static class TSLProperties
    {
        /// <summary>
        /// The TSL connection string of the running program's configuration.
        /// </summary>
        public static string ConnectionString
        {
            get { return ConfigurationManager.ConnectionStrings["TSL"]?.ConnectionString; }
        }

        public static bool Configured()
        {
            return !string.IsNullOrEmpty(ConnectionString);
        }
    }
}
