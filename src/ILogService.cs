/*
 * Contract for logging exceptions and turning an exception into a message string.
 */
using System;


public interface ILogService
{
    public void Log(Exception exception);

    string GetExceptionMessage(Exception exception);
}
