/*
 * Vault failures form one hierarchy: ServerException, ItemNotFoundException and
 * DataFolderException all derive from VaultException, so one catch of VaultException covers each
 * of them. The last two take only a message.
 */
using System;

namespace SingleComponentEditor.Infrastructure.Exceptions
{
    [Serializable]
    public class VaultException : Exception
    {
        public VaultException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }

    [Serializable]
    public class ServerException : VaultException
    {
        public ServerException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }

    [Serializable]
    public class ItemNotFoundException : VaultException
    {
        public ItemNotFoundException(string message) : base(message)
        {
        }
    }

    [Serializable]
    public class DataFolderException : VaultException
    {
        public DataFolderException(string message) : base(message)
        {
        }
    }
}
