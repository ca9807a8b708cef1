/*
 * Adapts the host's IEDM_AsyncCallback to a .NET event: each ReceiveResult raises OnRecieveResult
 * with the raw result wrapped in event args.
 */
using System;
using DXP;

namespace SingleComponentEditor.Infrastructure.Callbacks
{
    public class AsyncCallbackEventArgs : EventArgs
    {
        public AsyncCallbackEventArgs(object result)
        {
            Result = result;
        }

        public object Result { get; }
    }

    public class AsyncCallbackDXP : IEDM_AsyncCallback
    {
        public event EventHandler<AsyncCallbackEventArgs> OnRecieveResult;

        public void ReceiveResult(object argResult)
        {
            // With no subscribers the result is dropped.
            OnRecieveResult?.Invoke(this, new AsyncCallbackEventArgs(argResult));
        }
    }
}
