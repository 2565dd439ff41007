/*
 * Checks that the installer's Register writes three sets of keys to the machine's real registry:
 * an Internet Explorer extension entry, a browser helper object entry and the COM class entry. It
 * then checks that Unregister removes all three.
 */
using System.IO;
using Microsoft.Win32;
using MiniFeedInstaller;
using Xunit;

namespace MiniFeedTests
{
    public class InstallerTests
    {
        private const string Extension = @"Software\Microsoft\Internet Explorer\Extensions\{15F90419-6802-488D-A3DC-79E424621437}";
        private const string BrowserHelperObject = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Browser Helper Objects\{69838AD0-3DDE-11DB-8AF6-B622A1EF5492}";
        /// <summary>
        /// The same Guid names the browser helper object key, so the helper entry and the COM class
        /// entry refer to one class.
        /// </summary>
        private const string Clsid = @"CLSID\{69838AD0-3DDE-11DB-8AF6-B622A1EF5492}";

        [Fact]
        public void RegisterPutsTheAddOnInInternetExplorerAndUnregisterTakesItOut()
        {
            Program.Register();

            using (RegistryKey extension = Registry.LocalMachine.OpenSubKey(Extension))
            {
                string dir = Path.GetDirectoryName(typeof(Program).Assembly.Location);
                // The options program is expected in the same directory as the installer assembly.
                Assert.Equal(Path.Combine(dir, "MiniFeedOptions.exe"), extension.GetValue("Exec"));
                Assert.Equal("{1FBA04EE-3024-11d2-8F1F-0000F87ABD16}", extension.GetValue("CLSID"));
                Assert.Equal("MiniFeed Helper", extension.GetValue("MenuText"));
            }
            // Only the key's presence is checked, not any value under it.
            Assert.NotNull(Registry.LocalMachine.OpenSubKey(BrowserHelperObject));
            using (RegistryKey server = Registry.ClassesRoot.OpenSubKey(Clsid + @"\InprocServer32"))
            {
                Assert.Equal("mscoree.dll", server.GetValue(""));
                Assert.Equal("MiniFeedBHO.MiniFeed", server.GetValue("Class"));
            }

            Program.Unregister();

            Assert.Null(Registry.LocalMachine.OpenSubKey(Extension));
            Assert.Null(Registry.LocalMachine.OpenSubKey(BrowserHelperObject));
            // The whole CLSID tree has to be gone, not just its InprocServer32 subkey.
            Assert.Null(Registry.ClassesRoot.OpenSubKey(Clsid));
        }
    }
}
