// Stand-in for the host's client API (DXP): its log manager and loggers, and its UI dialog manager. The host
// shows nothing here: each message is kept in a list (errors, warnings, infos) and a task dialog answers Cancel.
using System.Collections.Generic;

namespace DXP
{
    public enum TaskDialogIcon
    {
        None,
        Information,
        Warning,
        Error,
        Question,
    }

    public enum TaskDialogResult
    {
        Cancel,
        Nr1,
        Nr2,
        Nr3,
    }

    public interface ILogger
    {
        void Info(string message);
        void Warn(string message);
        void Error(string message);
    }

    public interface ILogManager
    {
        ILogger CreateLogger(string name);
    }

    public interface IUIDialogManager
    {
        void ShowError(string message, string caption);
        void ShowWarning(string message, string caption);
        void ShowInfo(string message, string caption);
        TaskDialogResult RunTaskDialog(string title, string text, List<string> buttons, TaskDialogIcon icon);
    }

    public interface IClientAPI
    {
        ILogManager GetLogManager();
        IUIDialogManager GetUIDialogManager();
    }

    public class ClientApi : IClientAPI, ILogManager, ILogger, IUIDialogManager
    {
        public readonly List<string> Log = new List<string>();
        public readonly List<string> Errors = new List<string>();
        public readonly List<string> Warnings = new List<string>();
        public readonly List<string> Infos = new List<string>();

        public ILogManager GetLogManager() => this;
        public IUIDialogManager GetUIDialogManager() => this;
        public ILogger CreateLogger(string name) => this;
        public void Info(string message) => Log.Add("INFO " + message);
        public void Warn(string message) => Log.Add("WARN " + message);
        public void Error(string message) => Log.Add("ERROR " + message);
        /// <summary>
        /// The caption is dropped here, though the host shows it with the message.
        /// </summary>
        public void ShowError(string message, string caption) => Errors.Add(message);
        public void ShowWarning(string message, string caption) => Warnings.Add(message);
        public void ShowInfo(string message, string caption) => Infos.Add(message);
        /// <summary>
        /// The buttons are never offered, so no answer but Cancel can come back, whereas the host
        /// returns the button picked.
        /// </summary>
        public TaskDialogResult RunTaskDialog(string title, string text, List<string> buttons, TaskDialogIcon icon) => TaskDialogResult.Cancel;
    }

    public static class IClientAPI_InterfaceHelper
    {
        public static ILogManager GetLogManager(this IClientAPI api) => api.GetLogManager();
        public static IUIDialogManager GetUIDialogManager(this IClientAPI api) => api.GetUIDialogManager();
    }

    public static class ILogManagerHelper
    {
        public static ILogger CreateLogger(this ILogManager manager, string name) => manager.CreateLogger(name);
    }

    public static partial class IClientHelper
    {
        public static IClientAPI GetClientAPI(this IClient client) => ((Client)client).Api;
    }

    public partial class Client
    {
        public readonly ClientApi Api = new ClientApi();
    }
}
