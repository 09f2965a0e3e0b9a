using System;
using System.Runtime.InteropServices;
using System.Text;
using Velopack;

namespace IxraTix.App
{
    public static class Program
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetCurrentPackageFamilyName(ref uint length, StringBuilder? name);

        [STAThread]
        public static void Main(string[] args)
        {
            // VelopackApp.Build().Run() handles installer hooks (install/uninstall/update).
            // Skip it when running from an MSIX container — it can crash the process.
            if (!IsRunningAsPackaged())
                VelopackApp.Build().Run();

            var app = new App();
            app.InitializeComponent();
            app.Run();
        }

        internal static bool IsRunningAsPackaged()
        {
            uint length = 0;
            // Probing with no buffer is enough: only an unpackaged process gets the no-package
            // code; any other result, such as a too-small buffer, counts as packaged.
            return GetCurrentPackageFamilyName(ref length, null) != 15700; // APPMODEL_ERROR_NO_PACKAGE
        }
    }
}
