/*
 * Adds extension methods to the SDK that show the login dialog and the update prompt.
 * ShowLoginDialog builds an EvnolioDialog, wires its join link and login button to the SDK, and
 * blocks in ShowDialog until the window closes. The handlers write the result into a captured
 * local, which is returned after the window closes. A failed login switches the same window to its
 * error view through ShowExceptionDialog, and the retry button switches it back.
 */
namespace Evnolio.SDK
{
    using System;
    using System.Diagnostics;
    using Evnolio.SDK.Exceptions;
    using Evnolio.SDK.Extension;
    using Evnolio.SDK.Extension.Properties;
    using Evnolio.SDK.Types;

    public static class SDKExtension
    {
        /// <summary>
        /// Returns the logged-in user without showing anything if there is one. Otherwise it
        /// returns the user from a successful login, or null if the window is closed without one.
        /// </summary>
        public static User ShowLoginDialog(this IEvnolioSDK sdk)
        {
            if (sdk.CurrentUser != null)
            {
                return sdk.CurrentUser;
            }

            // Captured by the login handler below, and stays null unless sdk.Login returns.
            User user = null;
            EvnolioDialog evnolioDialog = new EvnolioDialog();
            evnolioDialog.HyperLink = EvnolioLinkSDKExtension.GetRegisterUri(sdk);
            LoginInputControl loginControl = evnolioDialog.LoginControl;
            loginControl.ForgotPswLink = EvnolioLinkSDKExtension.GetForgetUri(sdk);
            if (loginControl != null)
            {
                loginControl.LoginText = "This file uses a Evnolio plugin to send data to and from\nEvnolio  projects  and  keys. Log in  to  your  account  to\nenable these features across all plugins.";
                evnolioDialog.JoinClick += (o, e) =>
                {
                    Process.Start(EvnolioLinkSDKExtension.GetRegisterUri(sdk).AbsoluteUri);
                };
                loginControl.LoginClick += (o, e) =>
                {
                    // Only invalid credentials and network failures are caught and shown; any
                    // other exception from Login propagates out of the click handler.
                    try
                    {
                        // Only a checked box (true) counts; null or false from the tri-state check
                        // box both mean not remembered. The window closes only on success, which
                        // ends ShowDialog.
                        user = sdk.Login(loginControl.UserName, loginControl.Password, loginControl.RememberMeChecked == true);
                        evnolioDialog.Close();
                    }
                    catch (InvalidCredentialsException)
                    {
                        ShowExceptionDialog(evnolioDialog, Resources.InvalidCredentialsMessage);
                    }
                    catch (NetworkException)
                    {
                        ShowExceptionDialog(evnolioDialog, Resources.NetworkExceptionMessage);
                    }
                };
                // Starts the window in the login view before the modal loop begins.
                evnolioDialog.IsErrorDialog = false;
                evnolioDialog.ShowDialog();
            }

            return user;
        }

        /// <summary>
        /// With a non-default handle the prompt is owned by that window. The call blocks until the
        /// prompt closes.
        /// </summary>
        public static void ShowUpdatePrompt(this IEvnolioSDK sdk, IntPtr mainWindowHandle = default(IntPtr))
        {
            UpdatePrompt updatePrompt = new UpdatePrompt(sdk);
            if (mainWindowHandle != default(IntPtr))
            {
                updatePrompt.SetOwner(mainWindowHandle);
            }

            updatePrompt.ShowDialog();
        }

        /// <summary>
        /// Swaps the login view for the error view in the same window rather than opening a new
        /// one. The retry handler restores the login view, and the typed user name and password are
        /// left in place.
        /// </summary>
        private static void ShowExceptionDialog(EvnolioDialog evnolioDialog, string message)
        {
            ErrorTextControl errorPresenter = evnolioDialog.ErrorControl;
            errorPresenter.ErrorText = message;
            errorPresenter.TryAgainClick += (o1, e1) =>
            {
                evnolioDialog.IsErrorDialog = false;
            };
            
            evnolioDialog.IsErrorDialog = true;
            errorPresenter.Focus();
        }
    }
}
