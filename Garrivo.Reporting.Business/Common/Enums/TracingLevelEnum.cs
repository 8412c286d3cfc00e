/*
 * Levels compared with EventLogManager.TracingLevel; an entry whose level is above the configured
 * one is dropped.
 */
namespace Garrivo.Common.Enums
{
    public enum TracingLevelEnum
    {
        None = 0,
        Basic = 1,
        Detailed = 2
    }
}
