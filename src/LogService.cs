/*
 * Records Unity error messages and caught exceptions into one log text kept by the storage
 * service. The constructor hooks Unity's log callback and Dispose unhooks it. Each accepted entry
 * is added by reading the stored text, appending a header line, the message and the stack trace,
 * and writing the whole text back.
 */
using System;
using System.Text;
using Controls;
using Extensions;
using Options;
using Storage;
using UnityEngine;
using Zenject;

public class LogService : ILogService, IDisposable
{
    [Inject] private IStorageService _storageService;
    [Inject] private DevOptions _devOptions;

    private string _lastCondition;

    public LogService()
    {
        Application.logMessageReceived += OnLogMessageReceived;
    }

    private void OnLogMessageReceived(string condition, string stacktrace, LogType type)
    {
        // Messages containing "forced", such as those from LogForce, skip the filter. All others
        // must be errors that differ from the last accepted condition and must not come from
        // ImGui.
        if (!condition.SafeContains("forced"))
        {
            if (type != LogType.Error || condition == _lastCondition ||
                condition.Contains("cimgui assembly") || stacktrace.Contains("ImGuiNET"))
            {
                return;
            }
        }

        _lastCondition = condition;
        Log(condition, stacktrace);
    }

    private void Log(string message, string stacktrace)
    {
        _storageService.TryReadLogs(out string logs);
        var stringBuilder = new StringBuilder(logs);
        // A blank line separates entries only when earlier logs exist.
        if (stringBuilder.Length > 0)
        {
            stringBuilder.Append('\n');
            stringBuilder.Append('\n');
        }

        stringBuilder.Append(DateTime.Now.ToString("[yyyy.MM.dd HH:mm:ss]"));
        stringBuilder.Append($", frame {Time.frameCount}");
        stringBuilder.Append(", version v" + Application.version);
        stringBuilder.Append('\n');
        stringBuilder.Append(message);
        stringBuilder.Append('\n');
        stringBuilder.Append(stacktrace);

        _storageService.WriteLogs(stringBuilder.ToString());
    }

    public void Dispose()
    {
        Application.logMessageReceived -= OnLogMessageReceived;
    }

    public void Log(Exception exception)
    {
        // Storing the message makes the duplicate check drop the same text if it also reaches
        // Unity's log callback.
        _lastCondition = exception.Message;
        var message = GetExceptionMessage(exception);
        Log(message, exception.StackTrace);
    }

    public static void LogForce(object message, UnityEngine.Object context = null)
    {
        Debug.Log($"[forced]: {message}", context);
    }

    public string GetExceptionMessage(Exception exception)
    {
        var exceptionMessage = exception?.Message ?? string.Empty;
        // Walks the inner-exception chain, joining the messages with newlines: outer "A" wrapping
        // "B" gives "A\nB", and null gives an empty string.
        while (exception != null)
        {
            exception = exception.InnerException;
            exceptionMessage += exception != null ? "\n" + exception.Message : string.Empty;
        }

        return exceptionMessage;
    }
}
