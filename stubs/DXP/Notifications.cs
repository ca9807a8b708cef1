// Stand-in for the host's notifications (DXP): what the host broadcasts to the server modules of plug-ins
// (document events, vault connection and component type changes, library component events).
namespace DXP
{
    public interface INotificationHandler
    {
        void HandleNotification(object notification);
    }

    public static class DocumentNotificationCode
    {
        public const int Modified = 1;
        public const int Saved = 2;
        public const int NameChanged = 3;
        public const int Activating = 4;
        public const int Closed = 5;
    }

    public enum SystemNotificationKind
    {
        VaultConnectionChanged,
        ComponentTypesChanged,
    }

    public class SystemNotification
    {
        public SystemNotification(SystemNotificationKind kind)
        {
            Kind = kind;
        }

        public SystemNotificationKind Kind { get; }
    }

    public class CustomNotification
    {
        public CustomNotification(string type, int code, object data)
        {
            Type = type;
            Code = code;
            Data = data;
        }

        public string Type { get; }

        public int Code { get; }

        public object Data { get; }
    }

    public partial class Client
    {
        public void DeliverNotification(object notification)
        {
            foreach (var module in ServerModules.Values)
            {
                (module as INotificationHandler)?.HandleNotification(notification);
            }
        }

        // What happens to a document that this host holds reaches the server modules.
        public void DeliverDocumentNotification(int code, IServerDocument document)
        {
            if (documents.Contains(document))
            {
                DeliverNotification(new DocumentNotification(code, document));
            }
        }
    }
}
