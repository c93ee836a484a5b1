/*
 * Shows Android alert dialogs and turns the user's choice into an awaitable MessageResult. It also
 * adds a Report path that sends a bug report before showing an error's detail text.
 */
using System;
using System.Threading.Tasks;

using Android.App;
using Android.Content;

using MobileClient.Core;
using MobileClient.Core.Services.Mvvm.Platform;
using MobileClient.Android.Managers;

namespace MobileClient.Android.Services
{
    class MessageBoxService : MessageBoxServiceBase
    {
        public override Task<MessageResult> ShowMessageAsync (string title, string message, string button1, string button2, string button3)
        {
            // Any button or a cancel can complete the task. TrySetResult lets the first outcome
            // win and silently ignores any later one.
            TaskCompletionSource<MessageResult> tcs = new TaskCompletionSource<MessageResult> ();

            // The dialog is built and shown on the main thread using
            // AndroidSystemManager.CurrentActivity. The task is returned before this runs.
            ApplicationManager.OSManager.RunOnMainThread (delegate
            {
                var dialog = new AlertDialog.Builder (AndroidSystemManager.CurrentActivity).Create ();
                dialog.SetTitle (title);
                dialog.SetMessage (message);

                // A null caption leaves that button out. So with only button1 set, the dialog has
                // one button plus cancel.
                if (button1 != null)
                {
                    dialog.SetButton (button1, delegate
                                      {
                                          tcs.TrySetResult (MessageResult.Button1);
                                      });
                }

                if (button2 != null)
                {
                    dialog.SetButton2 (button2, delegate
                                       {
                                           tcs.TrySetResult (MessageResult.Button2);
                                       });
                }

                if (button3 != null)
                {
                    dialog.SetButton3 (button3, delegate
                                       {
                                           tcs.TrySetResult (MessageResult.Button3);
                                       });
                }

                dialog.CancelEvent += delegate
                                      {
                                          tcs.TrySetResult (MessageResult.Cancel);
                                      };
                dialog.Show ();
            });

            return tcs.Task;
        }

        public override async Task ShowErrorAsync (string title, string message, string messageDetail)
        {
            // When there is no separate detail, or the detail repeats the message, a plain message
            // is enough. For example, message and detail both "Timeout" take this branch.
            if (messageDetail == null || messageDetail == message)
            {
                await base.ShowMessageAsync (title, message);
            }
            else
            {
                // Only Report (Button2) leads further. OK or a cancel ends the method after this
                // one dialog.
                if (await this.ShowMessageAsync (title, message, Core.Resources.CoreResources.OK, Core.Resources.CoreResources.Report, null) == MessageResult.Button2)
                {
                    try
                    {
                        // A failure to send the report is swallowed so the detail is still shown
                        // next.
                        ApplicationManager.Current.SendBugReport (message);
                    }
                    catch (Exception)
                    {
                        // Fail silently
                    }
                    await base.ShowMessageAsync (title, messageDetail);
                }
            }
        }
    }
}
