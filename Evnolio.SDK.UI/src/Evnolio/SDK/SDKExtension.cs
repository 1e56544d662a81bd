/*
 * Extends EvnolioSDK with a method that builds an InfoDialog from the SDK and calls ShowDialog on
 * it.
 */
using Evnolio.SDK.UI.Dialogs;
using System;

namespace Evnolio.SDK
{
    public static class SDKExtension
    {
        public static void ShowUpdatePrompt(this EvnolioSDK sdk, IntPtr mainWindowHandle = default(IntPtr))
        {
            var infoDialog = new InfoDialog(sdk);
            // A zero handle, the default, skips SetOwner.
            if (mainWindowHandle != default(IntPtr)) infoDialog.SetOwner(mainWindowHandle);
            infoDialog.ShowDialog();
        }
    }
}
