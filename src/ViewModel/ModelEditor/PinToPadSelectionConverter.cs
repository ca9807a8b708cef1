/*
 * Sits between the real selection manager and one preview listener. Pin selections going to the
 * listener are turned into pads, and pad selections going to the manager are turned back into
 * pins, using the map fetched from the delegate at each event. A null or empty map passes
 * selections through unchanged. It registers itself with the manager in place of the listener,
 * ignores further registrations until unregistration, and forwards Reset and ClearPinSelection
 * unchanged.
 */
using SCH;

namespace SingleComponentEditor.ViewModel.ModelEditor;

public class PinToPadSelectionConverter(IModelEditorSelectionManager manager, System.Func<string> pinMapAsStringSource)
    : IModelEditorSelectionManager, IModelEditorSelectionListener
{
    private IModelEditorSelectionListener listener;

    void IModelEditorSelectionListener.PinSelectionChanged(string argNewSelectedPins)
    {
        if (listener == null)
        {
            return;
        }

        var mapAsString = pinMapAsStringSource();
        var translatedArg = string.IsNullOrEmpty(mapAsString) ? argNewSelectedPins : PinMapAsString.PinsToPads(mapAsString, argNewSelectedPins);

        listener.PinSelectionChanged(translatedArg);
    }

    void IModelEditorSelectionManager.NotifyPinSelectionChanged(string argNewSelectedPins, string argModelID)
    {
        var mapAsString = pinMapAsStringSource();
        var translatedArg = string.IsNullOrEmpty(mapAsString) ? argNewSelectedPins : PinMapAsString.PadsToPins(mapAsString, argNewSelectedPins);

        manager.NotifyPinSelectionChanged(translatedArg, argModelID);
    }

    void IModelEditorSelectionManager.RegisterSelectionListener(object argListener, string argModelID)
    {
        if (listener != null)
        {
            return;
        }
        listener = (IModelEditorSelectionListener)argListener;
        manager.RegisterSelectionListener(this, argModelID);
    }

    void IModelEditorSelectionManager.UnregisterSelectionListener(object argListener)
    {
        manager.UnregisterSelectionListener(this);
        listener = null;
    }

    void IModelEditorSelectionManager.Reset()
    {
        manager.Reset();
    }

    void IModelEditorSelectionManager.ClearPinSelection()
    {
        manager.ClearPinSelection();
    }
}
