/*
 * Source and severity values stored with each ServiceLog row.
 */
namespace Garrivo.Reporting.Base.Enums
{
    public enum ServiceLogSourceEnum
    {
        Collector = 1
    }

    public enum ServiceLogTypeEnum
    {
        Info = 1,
        Warning = 2,
        Error = 3
    }
}
