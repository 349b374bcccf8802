using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pma5110Keyfob.Tests
{
    /// <summary>
    /// Sets up the driver stand-in (stubs/ftd2xx) through its environment, and waits while the
    /// calling thread's window messages are handled.
    /// </summary>
    internal static class Board
    {
        public const string Module = "TDA5230 USB Module";
        public const string UwLink = "DAS JTAG over USB Uwlink";

        // The stand-in reads the process environment itself; .NET would drop an empty value.
        [DllImport("libc")]
        private static extern int setenv(string name, string value, int overwrite);

        public static void Plug(string board, string serial = "FTSTUB01", string ports = "AB", int adapters = 1, params string[] script)
        {
            string path = Path.Combine(Path.GetTempPath(), "ftd2xx-stub-script.txt");
            File.WriteAllLines(path, script);
            setenv("FTD2XX_STUB_BOARD", board, 1);
            setenv("FTD2XX_STUB_SERIAL", serial, 1);
            setenv("FTD2XX_STUB_PORTS", ports, 1);
            setenv("FTD2XX_STUB_ADAPTERS", adapters.ToString(), 1);
            setenv("FTD2XX_STUB_SCRIPT", path, 1);
        }

        public static bool Until(Func<bool> condition, int milliseconds = 6000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                {
                    return false;
                }
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }
    }
}
