/*
 * Starts the WinUI application on an STA thread, creating App inside the XAML startup callback.
 */
using System;
using WinRT;
using Microsoft.UI.Xaml;
using Microsoft.UI.Dispatching;

namespace RenraVel.WinUI
{
    public static class Program
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2509")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute()]
        [STAThread]
        static void Main(string[] args)
        {
            // COM wrapper support is set up before Application.Start, since the XAML framework is
            // reached through WinRT interop.
            WinRT.ComWrappersSupport.InitializeComWrappers();
            global::Microsoft.UI.Xaml.Application.Start((p) => {
                // Installing the dispatcher-queue context makes awaited continuations resume on
                // the UI thread.
                var context = new global::Microsoft.UI.Dispatching.DispatcherQueueSynchronizationContext(
                    global::Microsoft.UI.Dispatching.DispatcherQueue.GetForCurrentThread());
                global::System.Threading.SynchronizationContext.SetSynchronizationContext(context);
                new App();
            });
        }
    }
}
