using System.IO;
using Garrivo.Reporting.Model.Enumerations;

namespace Garrivo.Reporting.Business.Containers
{
    /// <summary>
    /// Writes a report container's data in an export format.
    /// </summary>
    public interface IContainersFactory
    {
        void Export(ReportContainer container, ExportFormatEnum format, Stream stream);
    }

    public static class ContainerFactory
    {
        public static IContainersFactory Current { get; private set; }

        public static void RegisterContainersFactory(IContainersFactory factory)
        {
            Current = factory;
        }
    }
}
