// Stand-in for the host's process launcher (DXP): CParameterList builds a parameter string (Name=Value|...), and
// Utils.RunCommand runs a host command; the host's commands are not here, so each call is kept in Utils.Commands.
using System.Collections.Generic;

namespace DXP
{
    public static class CParameterList
    {
        private static readonly List<string> parameters = new List<string>();
        public static void ClearAllParameters() => parameters.Clear();
        public static void SetStateAddParameter(string name, string value) => parameters.Add(name + "=" + value);
        public static string GetStateToString() => string.Join("|", parameters);
    }

    public static partial class Utils
    {
        public static readonly List<string> Commands = new List<string>();
        public static void RunCommand(string command, string parameters) => Commands.Add(command + " " + parameters);
    }
}
