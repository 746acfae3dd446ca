// Stand-in for XLabs.Forms' HybridWebView: a plain Forms WebView that keeps the named callbacks the page
// registers (RegisterCallback). In the real control a page's JavaScript calls them; here the phone does,
// through CallCallback (its `js NAME` command). LoadFinished follows the WebView's Navigated event.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace XLabs.Forms.Controls
{
    public class HybridWebView : WebView
    {
        private readonly Dictionary<string, Action<string>> _callbacks = new Dictionary<string, Action<string>>();

        public HybridWebView()
        {
            Navigated += (sender, args) => LoadFinished?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Raised when a page has loaded (after Navigated).</summary>
        public event EventHandler LoadFinished;

        /// <summary>Keeps <paramref name="action"/> under <paramref name="name"/>; a second one replaces the first.</summary>
        public void RegisterCallback(string name, Action<string> action)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
            lock (_callbacks) _callbacks[name] = action ?? throw new ArgumentNullException(nameof(action));
        }

        /// <summary>
        /// Calls the callback registered under <paramref name="name"/> with <paramref name="arg"/>, as the
        /// page's JavaScript would. Returns false when no callback has that name.
        /// </summary>
        public bool CallCallback(string name, string arg)
        {
            Action<string> action;
            lock (_callbacks)
            {
                if (name == null || !_callbacks.TryGetValue(name, out action)) return false;
            }
            action(arg);
            return true;
        }

        /// <summary>Runs a script in the page: handed to WebView.Eval, which the renderer (the phone) receives.</summary>
        public void InjectJavaScript(string script) => Eval(script);
    }
}
