/*
 * Declares the logging calls: three leveled writes that take a free-form payload, and two that
 * take an exception.
 */
using System;

namespace Framework.Sellarel.Log.Client
{
    public interface ILog
    {
        void Debug(string className, string methodName, object content);

        void Info(string area, string title, object content);

        void Event(string area, string title, object content);

        void Error(Exception exception);

        void Fatal(Exception exception);
    }
}
