// Stand-in of the POS front's plug-in API (Resto.Front.Api.V5): only what the plug-in calls.
using System;
using System.Collections.Generic;

namespace Resto.Front.Api.V5.UI
{
    public class Button
    {
        public Button(string caption, Action<IViewManager, IReceiptPrinter, IProgressBar> callback)
        {
            Caption = caption;
            Callback = callback;
        }

        public string Caption { get; }
        public Action<IViewManager, IReceiptPrinter, IProgressBar> Callback { get; }
    }

    public enum ButtonWidth
    {
        Middle
    }

    public interface IViewManager
    {
        // The index of the chosen item, or -1 when none is chosen.
        int ShowChooserPopup(string title, IReadOnlyList<string> items, int selectedIndex, ButtonWidth buttonWidth);
    }

    public interface IReceiptPrinter
    {
    }

    public interface IProgressBar
    {
    }
}
