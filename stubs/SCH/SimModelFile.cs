// Stand-in for the host SDK's simulation model files (SCH): IImplementationFile and the SimModel
// document's access to it; a .SimModel file is kept in the stand-in's own XML:
// <SimModel ModelName ModelType ModelFilename Description><Parameter Name Value/></SimModel>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SCH
{
    public interface IImplementationFile
    {
        string GetModelName();
        void SetModelName(string name);
        void SetModelType(string modelType);
        string GetModelFilename();
        void SetModelFilename(string fileName);
        string GetDescription();
        void SetDescription(string description);
        int GetParameterCount();
        string GetParameterName(int index);
        string GetParameterValue(int index);
        void ClearParameters();
        void SetParameterValueByName(string name, string value);
        void SaveToFile(string filePath);
    }

    // A host document of kind "SimModel" implements this and gives its file (SimImplementationFile.Load).
    public interface ISimModelImplementationDocument
    {
        IImplementationFile GetSimModelFile();
    }

    public class SimImplementationFile : IImplementationFile
    {
        private readonly List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>();
        private string modelName = "";
        private string modelType = "SIM";
        private string modelFilename = "";
        private string description = "";

        public static SimImplementationFile Load(string filePath)
        {
            var file = new SimImplementationFile();
            if (!File.Exists(filePath) || new FileInfo(filePath).Length == 0)
            {
                return file;
            }

            var root = XDocument.Load(filePath).Root;
            if (root?.Name != "SimModel")
            {
                throw new InvalidDataException($"'{filePath}' is not a simulation model file of the stand-in host.");
            }

            file.modelName = (string)root.Attribute("ModelName") ?? "";
            file.modelType = (string)root.Attribute("ModelType") ?? "SIM";
            file.modelFilename = (string)root.Attribute("ModelFilename") ?? "";
            file.description = (string)root.Attribute("Description") ?? "";
            foreach (var p in root.Elements("Parameter"))
            {
                file.SetParameterValueByName((string)p.Attribute("Name"), (string)p.Attribute("Value"));
            }

            return file;
        }

        public string GetModelName() => modelName;
        public void SetModelName(string name) => modelName = name ?? "";
        public void SetModelType(string modelType) => this.modelType = modelType ?? "";
        public string GetModelFilename() => modelFilename;
        public void SetModelFilename(string fileName) => modelFilename = fileName ?? "";
        public string GetDescription() => description;
        public void SetDescription(string description) => this.description = description ?? "";
        public int GetParameterCount() => parameters.Count;
        public string GetParameterName(int index) => parameters[index].Key;
        public string GetParameterValue(int index) => parameters[index].Value;
        public void ClearParameters() => parameters.Clear();

        public void SetParameterValueByName(string name, string value)
        {
            var index = parameters.FindIndex(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase));
            var item = new KeyValuePair<string, string>(name, value ?? "");
            if (index >= 0)
            {
                parameters[index] = item;
            }
            else
            {
                parameters.Add(item);
            }
        }

        public void SaveToFile(string filePath)
        {
            var root = new XElement("SimModel",
                new XAttribute("ModelName", modelName),
                new XAttribute("ModelType", modelType),
                new XAttribute("ModelFilename", modelFilename),
                new XAttribute("Description", description),
                parameters.Select(p => new XElement("Parameter", new XAttribute("Name", p.Key), new XAttribute("Value", p.Value))));
            new XDocument(root).Save(filePath);
        }
    }
}
