// Stand-in for the host program's client (DXP): the documents it has open, opened from and saved to files,
// its server modules (the pins panel among them), options, notifications (a document it holds that is modified,
// saved, renamed, shown or closed is told to the server modules) and views. A plain host that lets the plug-in run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DXP
{
    public interface ISupportService
    {
        bool SupportsService(string name);
    }

    public class SupportService : ISupportService
    {
        public bool SupportsService(string name) => SupportsServiceImpl(name);

        protected virtual bool SupportsServiceImpl(string argServiceName) => false;
    }

    public interface IServerView
    {
    }

    public interface IServerModule
    {
    }

    public interface IServerDocument
    {
        string GetFileName();
        string GetKind();
        bool GetModified();
        void SetModified(bool value);
        IServerView GetView(int index);
    }

    public interface IServerDocument2 : IServerDocument
    {
        void SetDisplayName(string name);
        bool DoFileSave(string kind);
    }

    public class ServerDocument : IServerDocument2, IServerView
    {
        private string fileName;

        public ServerDocument(string fileName, string kind)
        {
            this.fileName = fileName;
            Kind = kind;
        }

        public string Kind { get; }

        public string DisplayName { get; private set; }

        public bool Modified { get; private set; }

        public string GetFileName() => fileName;

        public void SetFileName(string value)
        {
            fileName = value;
            Host?.DeliverDocumentNotification(DocumentNotificationCode.NameChanged, this);
        }

        public string GetKind() => Kind;

        public bool GetModified() => Modified;

        public void SetModified(bool value)
        {
            var becomesModified = value && !Modified;
            Modified = value;
            if (becomesModified)
            {
                Host?.DeliverDocumentNotification(DocumentNotificationCode.Modified, this);
            }
        }

        /// <summary>
        /// Every index gives the document itself, acting as its own view, whereas in DXP a
        /// document's views are separate objects.
        /// </summary>
        public IServerView GetView(int index) => this;

        public void SetDisplayName(string name) => DisplayName = name;

        public bool DoFileSave(string kind)
        {
            if (!Save(kind))
            {
                return false;
            }

            Modified = false;
            Host?.DeliverDocumentNotification(DocumentNotificationCode.Saved, this);
            return true;
        }

        private static Client Host => GlobalVars.Client as Client;

        // A document of a kind that the stand-in does not model keeps its file as it is.
        protected virtual bool Save(string kind) => File.Exists(fileName);
    }

    public interface IDocumentNotification
    {
        int Code { get; }
        IServerDocument Document { get; }
    }

    public class DocumentNotification : IDocumentNotification
    {
        public DocumentNotification(int code, IServerDocument document)
        {
            Code = code;
            Document = document;
        }

        public int Code { get; }

        public IServerDocument Document { get; }
    }

    public interface IClient
    {
        IServerDocument GetDocumentByPath(string path);
        IServerDocument OpenDocument(string kind, string path);
        IServerDocument OpenNewDocument(string kind, string templatePath, string path, bool show);
        void ShowDocument(IServerDocument document);
        void CloseDocument(IServerDocument document);
        IServerView GetCurrentView();
        IServerModule GetServerModuleByName(string name);
        bool StartServer(string name);
        void BroadcastNotification(object notification);
        string GetDefaultExtensionForDocumentKind(string kind);
        IInternalOptions GetInternalOptions();
    }

    public partial class Client : IClient
    {
        private readonly List<IServerDocument> documents = new List<IServerDocument>();

        // Opens a file of a document kind into the document object of that kind; areas of the stand-in add theirs.
        public static readonly Dictionary<string, Func<string, IServerDocument>> DocumentOpeners =
            new Dictionary<string, Func<string, IServerDocument>>(StringComparer.OrdinalIgnoreCase)
            {
                ["CMPLIB"] = path => ComponentLib.ComponentLibraryDocument.Load(path),
                ["SCHLIB"] = SCH.LibraryDocuments.OpenSchLib,
                ["PCBLIB"] = SCH.LibraryDocuments.OpenPcbLib,
                ["SimModel"] = SCH.LibraryDocuments.OpenSimModel,
            };

        public static readonly Dictionary<string, string> DefaultExtensions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["CMPLIB"] = "CmpLib", ["SCHLIB"] = "SchLib", ["PCBLIB"] = "PcbLib", ["SimModel"] = "SimModel",
        };

        // The host's own server modules; plug-ins add theirs.
        public readonly Dictionary<string, IServerModule> ServerModules = new Dictionary<string, IServerModule>(StringComparer.OrdinalIgnoreCase)
        {
            [SCH.PinsPanel.ModuleName] = new SCH.PinsPanel(),
        };

        public readonly List<object> Notifications = new List<object>();

        public readonly InternalOptions InternalOptions = new InternalOptions();

        public IServerDocument CurrentDocument { get; private set; }

        public IReadOnlyList<IServerDocument> Documents => documents;

        public IServerDocument GetDocumentByPath(string path) =>
            documents.FirstOrDefault(d => string.Equals(Path.GetFullPath(d.GetFileName()), Path.GetFullPath(path), StringComparison.OrdinalIgnoreCase));

        public IServerDocument OpenDocument(string kind, string path)
        {
            var document = GetDocumentByPath(path);
            if (document != null)
            {
                return document;
            }

            if (!File.Exists(path))
            {
                return null;
            }

            document = DocumentOpeners.TryGetValue(kind ?? string.Empty, out var open) ? open(path) : new ServerDocument(path, kind);
            documents.Add(document);
            return document;
        }

        // Opens the file at the path, or makes it from the template file when it does not exist yet.
        public IServerDocument OpenNewDocument(string kind, string templatePath, string path, bool show)
        {
            if (!File.Exists(path) && File.Exists(templatePath))
            {
                File.Copy(templatePath, path);
            }

            var document = OpenDocument(kind, path);
            if (document == null && DocumentOpeners.TryGetValue(kind ?? string.Empty, out var create))
            {
                document = create(path);
                documents.Add(document);
            }

            if (show && document != null)
            {
                ShowDocument(document);
            }

            return document;
        }

        public void ShowDocument(IServerDocument document)
        {
            CurrentDocument = document;
            DeliverDocumentNotification(DocumentNotificationCode.Activating, document);
        }

        public void CloseDocument(IServerDocument document)
        {
            DeliverDocumentNotification(DocumentNotificationCode.Closed, document);
            documents.Remove(document);
            if (CurrentDocument == document)
            {
                CurrentDocument = null;
            }
        }

        public IServerView GetCurrentView() => CurrentDocument?.GetView(0);

        public IServerModule GetServerModuleByName(string name) => ServerModules.TryGetValue(name, out var module) ? module : null;

        /// <summary>
        /// This only reports whether a module is registered under the name, whereas the DXP client
        /// starts the server.
        /// </summary>
        public bool StartServer(string name) => ServerModules.ContainsKey(name);

        /// <summary>
        /// The notification is only added to Notifications here, whereas the DXP client sends it on
        /// to its server modules.
        /// </summary>
        public void BroadcastNotification(object notification) => Notifications.Add(notification);

        public string GetDefaultExtensionForDocumentKind(string kind) => DefaultExtensions.TryGetValue(kind, out var extension) ? extension : kind;

        public IInternalOptions GetInternalOptions() => InternalOptions;
    }

    // The workspace's preferences: the default template file of a new document of a kind (none unless set).
    public interface IWorkspace
    {
        object DM_Preferences();
    }

    public class Workspace : IWorkspace, SCH.Interop.IWorkspacePreferences
    {
        public readonly Dictionary<string, string> DefaultTemplateFiles = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public object DM_Preferences() => this;

        public string GetDefaultTemplateFile(string documentKind) => DefaultTemplateFiles.TryGetValue(documentKind, out var path) ? path : null;
    }

    public partial class Client
    {
        public readonly Workspace Workspace = new Workspace();
    }

    public static partial class IClientHelper
    {
        public static IWorkspace GetDXPWorkspace(this IClient client) => ((Client)client).Workspace;

        public static IServerDocument GetDocumentByPath(this IClient client, string path) => client.GetDocumentByPath(path);

        public static IServerDocument OpenNewDocument(this IClient client, string kind, string templatePath, string path, bool show) =>
            client.OpenNewDocument(kind, templatePath, path, show);

        public static IServerModule GetServerModuleByName(this IClient client, string name) => client.GetServerModuleByName(name);

        public static IInternalOptions GetInternalOptions(this IClient client) => client.GetInternalOptions();
    }

    public static partial class GlobalVars
    {
        public static IClient Client { get; set; } = new Client();
    }
}
