/*
 * Static helpers for user feedback. Two of them build an Acr.UserDialogs AlertConfig from a title,
 * message and OK text and show it, one awaitable and one not. The third shows a long
 * CommunityToolkit toast.
 */
using Acr.UserDialogs;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Monitor_Mobile.MVVM.Models
{
    public class showAlert
    {
        /// <summary>
        /// Completes when UserDialogs completes the alert task.
        /// </summary>
        public static async Task AlertAsync(string title, string message, string okButton)
        {
            AlertConfig config = new AlertConfig();
            config.Title = title;
            config.Message = message;
            config.OkText = okButton;

            await UserDialogs.Instance.AlertAsync(config);
        }

        /// <summary>
        /// Calls the synchronous UserDialogs Alert and returns without waiting for the user.
        /// </summary>
        public static void Alert(string title, string message, string okButton)
        {            
            AlertConfig config = new AlertConfig();
            config.Title = title;
            config.Message = message;
            config.OkText = okButton;

            UserDialogs.Instance.Alert(config);
        }

        /// <summary>
        /// Declared async void, so callers cannot await it. Any exception from making or showing
        /// the toast is caught here and written to the console rather than passed to the caller.
        /// </summary>
        public static async void messageToast(string text)
        {
            try
            {
                var cancellationTokenSource = new CancellationTokenSource();
                // Uses the long duration and a text size of 14. The token source is never
                // cancelled, so the toast stays up for its full duration.
                var toast = Toast.Make(text, ToastDuration.Long, 14);

                await toast.Show(cancellationTokenSource.Token);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
