using System.Diagnostics;

namespace Bralera.Utils
{
    /// <summary>Sets up tracing once per process; the handlers call Init before their work.</summary>
    public static class LogHelper
    {
        private static bool initialised;

        public static void Init()
        {
            if (initialised)
                return;
            Trace.AutoFlush = true;
            initialised = true;
        }
    }
}
