/*
 * Relays pin selection between model editors. Each listener registers under a model ID, and a
 * change reported for one model is forwarded to every listener registered under another ID. A flag
 * drops notifications raised while forwarding is in progress. Reset empties the listener list, and
 * ClearPinSelection tells all listeners to clear their selection at once.
 */
using SCH;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;

namespace SingleComponentEditor.ViewModel.ModelEditor
{
    /// <summary>
    /// Implementation of IModelEditorSelectionManager
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class ModelEditorSelectionManager : DXP.SupportService, IModelEditorSelectionManager
    {
        /// <summary>
        /// Each entry pairs a listener with the model ID it registered under; a listener appears at
        /// most once.
        /// </summary>
        private List<Tuple<IModelEditorSelectionListener, string>> listeners = new List<Tuple<IModelEditorSelectionListener, string>>();
        private bool isProcessingPinSelectionChanged = false;

        [DispId(523484)]
        public void NotifyPinSelectionChanged(string argNewSelectedPins, string argModelID)
        {
            if (string.IsNullOrEmpty(argModelID))
            {
                return;
            }

            // A listener that reports its own change while being notified would otherwise start
            // another round of forwarding, so such nested calls are dropped.
            if (isProcessingPinSelectionChanged)
            {
                return;
            }

            isProcessingPinSelectionChanged = true;
            try
            {
                foreach (var tuple in listeners)
                {
                    // Listeners registered under the sending model ID are skipped, so the source
                    // is not told of its own change.
                    if (tuple.Item2 != argModelID)
                    {
                        tuple.Item1.PinSelectionChanged(argNewSelectedPins);
                    }
                }
            }
            finally
            {
                isProcessingPinSelectionChanged = false;
            }
        }

        [DispId(523485)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void RegisterSelectionListener(object argListener, string argModelID)
        {
            if (!(argListener is IModelEditorSelectionListener listener))
            {
                return;
            }
            if (string.IsNullOrEmpty(argModelID))
            {
                return;
            }
            // Registering a known listener again is ignored and keeps its first model ID;
            // listeners are compared by reference.
            var isNewListener = !listeners.Exists((Tuple<IModelEditorSelectionListener, string> i) => i.Item1 == listener);

            if (isNewListener)
            {
                listeners.Add(new Tuple<IModelEditorSelectionListener, string>(listener, argModelID));
            }
        }

        [DispId(523486)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void UnregisterSelectionListener(object argListener)
        {
            if (!(argListener is IModelEditorSelectionListener listener))
            {
                return;
            }
            // Only the first entry for the listener is removed, which is its only entry because
            // registration rejects duplicates.
            var tuple = listeners.FirstOrDefault((Tuple<IModelEditorSelectionListener, string> i) => i.Item1 == listener);

            if (tuple != null)
            {
                listeners.Remove(tuple);
            }
        }

        [DispId(523491)]
        public void Reset()
        {
            // ModelChoicesEditorViewModel calls this when it disposes its model editors, before
            // new ones register.
            listeners.Clear();
        }

        [DispId(523492)]
        public void ClearPinSelection()
        {
            // Sends an empty selection to every listener, without the model-ID filter or the
            // re-entrancy guard used by NotifyPinSelectionChanged.
            foreach (var tuple in listeners)
            {
                tuple.Item1.PinSelectionChanged(string.Empty);
            }
        }

        /// <summary>
        /// Reports support for the "ModelEditorSelectionManager" service name as well as any name
        /// the base class supports.
        /// </summary>
        protected override bool SupportsServiceImpl(string argServiceName)
        {
            return (argServiceName == "ModelEditorSelectionManager") || base.SupportsServiceImpl(argServiceName);
        }
    }
}
