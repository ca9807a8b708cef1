// Stand-in for the host's options (DXP): server options readers and writers and the options manager, kept in memory
// per server, section and name; the command launcher records the commands it is asked to run.
using System;
using System.Collections.Generic;

namespace DXP
{
    public interface IGlobalVarsEx
    {
    }

    public interface IOptionsReader
    {
        string ReadString(string section, string name, string defaultValue);
    }

    public interface IOptionsWriter
    {
        void WriteString(string section, string name, string value);
        void WriteBoolean(string section, string name, bool value);
    }

    public interface IOptionsManager
    {
        IOptionsWriter GetOptionsWriter(string serverName);
    }

    public interface IServerOptions
    {
        void ReloadOptions();
    }

    public interface ICommandLauncher
    {
        void LaunchCommand(string command, ref string parameters, object window);
    }

    public class ServerOptions : IOptionsReader, IOptionsWriter
    {
        private static readonly Dictionary<string, ServerOptions> Servers = new Dictionary<string, ServerOptions>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static ServerOptions For(string serverName)
        {
            lock (Servers)
            {
                if (!Servers.TryGetValue(serverName, out var options))
                {
                    Servers[serverName] = options = new ServerOptions();
                }
                return options;
            }
        }

        public string ReadString(string section, string name, string defaultValue)
        {
            lock (values)
            {
                return values.TryGetValue(section + "|" + name, out var value) ? value : defaultValue;
            }
        }

        public void WriteString(string section, string name, string value)
        {
            lock (values)
            {
                values[section + "|" + name] = value;
            }
        }

        public void WriteBoolean(string section, string name, bool value) => WriteString(section, name, value.ToString());
    }

    public class OptionsManager : IOptionsManager
    {
        public IOptionsWriter GetOptionsWriter(string serverName) => ServerOptions.For(serverName);
    }

    public class CommandLauncher : ICommandLauncher
    {
        public static readonly List<string> LaunchedCommands = new List<string>();

        public void LaunchCommand(string command, ref string parameters, object window) => LaunchedCommands.Add(command + " " + parameters);
    }

    public static partial class Utils
    {
        public static IOptionsReader ServerOptionsReader(string serverName) => ServerOptions.For(serverName);

        public static IOptionsWriter ServerOptionsWriter(string serverName) => ServerOptions.For(serverName);
    }

    public static partial class IClientHelper
    {
        public static IOptionsManager GetOptionsManager(this IClient client) => new OptionsManager();

        public static ICommandLauncher GetCommandLauncher(this IClient client) => new CommandLauncher();
    }

    public static partial class IOptionsManagerHelper
    {
        public static IOptionsWriter GetOptionsWriter(this IOptionsManager manager, string serverName) => manager.GetOptionsWriter(serverName);
    }
}
