using System;
using System.EnterpriseServices.Internal;

namespace MiniFeedInstaller
{
    internal class Program
    {
        /// <summary>
        /// Names only the menu entry key; it is not the MiniFeed class Guid.
        /// </summary>
        public static string guid = "{15F90419-6802-488D-A3DC-79E424621437}";

        static void Main(string[] args)
        {
            var key = ConsoleKey.NoName;
            while (key != ConsoleKey.C)
            {
                Console.Write("[I]nstall/[U]ninstall/[C]ancel: ");
                key = Console.ReadKey().Key;
                Console.WriteLine();
                switch (key)
                {
                    case ConsoleKey.I:
                        Register();
                        key = ConsoleKey.C;
                        break;
                    case ConsoleKey.U:
                        Unregister();
                        key = ConsoleKey.C;
                        break;
                }
            }
        }

        public static void Register()
        {
            Console.WriteLine("Installing...");
            // HKLM writes need administrator rights.
            var ie_key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Internet Explorer\Extensions\" + guid);
            // MiniFeedOptions.exe and MiniFeedBHO.dll must sit in the installer's own folder.
            var dir = System.IO.Path.GetDirectoryName(typeof(Program).Assembly.Location);
            var exec = System.IO.Path.Combine(dir, "MiniFeedOptions.exe");
            var dll = System.IO.Path.Combine(dir, "MiniFeedBHO.dll");

            ie_key.SetValue("Exec", exec, Microsoft.Win32.RegistryValueKind.String);
            ie_key.SetValue("CLSID", "{1FBA04EE-3024-11d2-8F1F-0000F87ABD16}", Microsoft.Win32.RegistryValueKind.String);
            ie_key.SetValue("MenuText", "MiniFeed Helper", Microsoft.Win32.RegistryValueKind.String);
            ie_key.Close();
            var pub = new Publish();
            // Registration also calls MiniFeed.Register through its ComRegisterFunction, which
            // adds the Browser Helper Objects key.
            pub.RegisterAssembly(dll);
            Console.WriteLine("Done.");
        }

        public static void Unregister()
        {
            Console.WriteLine("Uninstalling...");
            var dir = System.IO.Path.GetDirectoryName(typeof(Program).Assembly.Location);
            var dll = System.IO.Path.Combine(dir, "MiniFeedBHO.dll");

            var ie_key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Internet Explorer\Extensions");
            // With false, no exception is thrown if the entry is already absent.
            ie_key.DeleteSubKey(guid, false);
            ie_key.Close();

            var pub = new Publish();
            pub.UnRegisterAssembly(dll);
            Console.WriteLine("Done.");
        }
    }
}
