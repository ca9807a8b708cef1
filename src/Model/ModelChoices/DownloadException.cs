/*
 * Exception that only forwards a message and the causing inner exception to Exception, adding no
 * state or behaviour of its own.
 */
using System;
using System.Collections.Concurrent;

using DevExpress.Mvvm.POCO;

using SCH;

using SingleComponentEditor.Infrastructure;
using SingleComponentEditor.Infrastructure.Helpers;

namespace SingleComponentEditor.Model.ModelChoices;

public class DownloadException : Exception
{
    public DownloadException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
