/*
 * Five log levels, compared by their integer values in the tests.
 */
namespace Framework.Sellarel.Log.Client
{
    /// <summary>
    /// 日志级别
    /// </summary>
    public enum LogLevelTypeEnum
    {
        Debug,
        Info,
        Event,
        Error,
        Fatal
    }
}
