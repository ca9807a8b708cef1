/*
 * Stores, per category, the parameter names last checked in the import dialog. They are kept as a
 * JSON array string in the editor's server options, under a key built from the category, so
 * category "Resistors" uses "LastCheckedParameters_Resistors". A missing option reads back as an
 * empty list.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SingleComponentEditor.ViewModel.PartSearch.ImportFromPartDialog
{
    static class ImprortFromPartOptionsManager
    {
        private const string OptionNameFormat = "LastCheckedParameters_{0}";
        private const string SectionName = "ImprortFromPartOptions";

        public static List<string> GetLastCheckedParameters(string category)
        {
            string serialized = DXP.Utils.ServerOptionsReader("SingleComponentEditor")
                .ReadString(SectionName, string.Format(OptionNameFormat, category), null);
            // Null means nothing was saved for this category yet.
            if (serialized != null)
                return JsonConvert.DeserializeObject<List<string>>(serialized);
            return new List<string>();
        }

        public static void SaveLastCheckedParameters(string category, List<string> parameters)
        {
            DXP.IOptionsWriter optionsWriter = DXP.Utils.ServerOptionsWriter("SingleComponentEditor");
            string serialized = JsonConvert.SerializeObject(parameters);
            optionsWriter.WriteString(SectionName, string.Format(OptionNameFormat, category), serialized);
        }
    }
}
