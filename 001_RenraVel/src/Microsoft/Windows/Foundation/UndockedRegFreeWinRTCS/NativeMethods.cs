/*
 * Imports one native export from Microsoft.WindowsAppRuntime.dll, bound by its exact name and
 * returning an int.
 */
namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS
{
    using System.Runtime.InteropServices;

    internal static class NativeMethods
    {
        [DllImport("Microsoft.WindowsAppRuntime.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        internal static extern int WindowsAppRuntime_EnsureIsLoaded();
    }
}
