/*
 * Moves the outcome of an event-based asynchronous call into a TaskCompletionSource so it can be
 * awaited.
 */
using System;
using System.Threading.Tasks;
using System.ComponentModel;

namespace IxriLia.App.Data.Helpers
{
    public static class ServiceHelper
    {
        public static void TransferCompletion<T>(TaskCompletionSource<T> taskCompletionSource, AsyncCompletedEventArgs e, Func<T> getResult)
        {
            // Error is checked before Cancelled, and getResult runs only on success. The Try
            // methods ignore any second completion.
            if (e.Error != null)
                taskCompletionSource.TrySetException(e.Error);
            else if (e.Cancelled)
                taskCompletionSource.TrySetCanceled();
            else
                taskCompletionSource.TrySetResult(getResult());
        }
    }
}
