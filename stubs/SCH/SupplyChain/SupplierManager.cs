// Stand-in for the host's supplier manager (SCH): parameter import preferences and part-choice settings,
// read from Data/supply-settings.json (re-read whenever the file changes, so a test can change them), followed by the
// import parameters written to the "IntegratedLibrary" server options ("Import Parameters", ParameterName<n>, ...).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Altium.Edp.SupplyChain.Contracts;
using Newtonsoft.Json;

namespace SCH
{
    public interface ISupplierImportParameterPref
    {
        string Get_ParameterName();
        string Get_ImportName();
        bool Get_Visible();
        bool Get_Exclude();
    }

    public interface ISupplierManager
    {
        int GetImportParameterPreferencesCount();
        ISupplierImportParameterPref GetImportParameterPreferences(int index);
    }

    public static partial class ISupplierManagerHelper
    {
        public static ISupplierImportParameterPref FindImportParameterPreferences(this ISupplierManager manager, string parameterName)
        {
            if (manager == null || string.IsNullOrEmpty(parameterName))
            {
                return null;
            }
            return Enumerable.Range(0, manager.GetImportParameterPreferencesCount())
                .Select(manager.GetImportParameterPreferences)
                .FirstOrDefault(pref => string.Equals(pref.Get_ParameterName(), parameterName, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class SupplierManager : ISupplierManager
    {
        public static SupplierManager Instance { get; } = new SupplierManager();

        public static string SettingsPath
        {
            get => SupplySettings.SettingsPath;
            set => SupplySettings.SettingsPath = value;
        }

        private const string ImportParametersSection = "Import Parameters";

        public int GetImportParameterPreferencesCount() => ImportParameterPreferences().Count;

        public ISupplierImportParameterPref GetImportParameterPreferences(int index) => ImportParameterPreferences()[index];

        private static List<SupplierImportParameterPref> ImportParameterPreferences()
        {
            var preferences = SupplySettings.Current.ImportParameters.ToList();
            var options = DXP.ServerOptions.For("IntegratedLibrary");
            string name;
            while ((name = options.ReadString(ImportParametersSection, "ParameterName" + preferences.Count, null)) != null)
            {
                var index = preferences.Count;
                preferences.Add(new SupplierImportParameterPref
                {
                    ParameterName = name,
                    ImportName = options.ReadString(ImportParametersSection, "ParameterAlias" + index, null),
                    Visible = options.ReadString(ImportParametersSection, "Visible" + index, "True") == bool.TrueString,
                    Exclude = options.ReadString(ImportParametersSection, "Exclude" + index, "False") == bool.TrueString
                });
            }
            return preferences;
        }
    }

    public class SupplierImportParameterPref : ISupplierImportParameterPref
    {
        public string ParameterName { get; set; }
        public string ImportName { get; set; }
        public bool Visible { get; set; } = true;
        public bool Exclude { get; set; }

        public string Get_ParameterName() => ParameterName;
        public string Get_ImportName() => ImportName;
        public bool Get_Visible() => Visible;
        public bool Get_Exclude() => Exclude;
    }

    internal class SupplySettings
    {
        private static readonly object Sync = new object();
        private static SupplySettings current;
        private static (DateTime, long) loadedStamp;
        private static string loadedPath;

        public static string SettingsPath { get; set; } = Path.Combine(PartsCatalog.DataFolder, "supply-settings.json");

        public bool? FullPclControl { get; set; }
        public List<SupplierImportParameterPref> ImportParameters { get; set; } = new List<SupplierImportParameterPref>();

        public static SupplySettings Current
        {
            get
            {
                lock (Sync)
                {
                    var path = SettingsPath;
                    var file = new FileInfo(path);
                    var stamp = file.Exists ? (file.LastWriteTimeUtc, file.Length) : (DateTime.MinValue, -1L);
                    if (current == null || stamp != loadedStamp || path != loadedPath)
                    {
                        current = !file.Exists ? new SupplySettings() : JsonConvert.DeserializeObject<SupplySettings>(File.ReadAllText(path)) ?? new SupplySettings();
                        loadedStamp = stamp;
                        loadedPath = path;
                    }
                    return current;
                }
            }
        }
    }
}
