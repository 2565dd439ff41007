// Stand-in for System.EnterpriseServices.Internal.Publish of the .NET Framework, which Mono does
// not implement: only the two members that MiniFeedInstaller calls. It registers for COM, for
// real, each public COM-visible class with a Guid in the assembly at the given path.
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace System.EnterpriseServices.Internal
{
    public class Publish
    {
        public void RegisterAssembly(string AssemblyPath)
        {
            Assembly assembly = Assembly.LoadFrom(AssemblyPath);

            foreach (Type type in this.ComClasses(assembly))
            {
                // Unlike the .NET Framework's registration, this stub writes only these CLSID
                // values: no RuntimeVersion, no version subkey and no top-level ProgId key
                // pointing back to the CLSID.
                RegistryKey clsid = Registry.ClassesRoot.CreateSubKey(this.ClsidKey(type));
                clsid.SetValue("", type.FullName);

                RegistryKey server = clsid.CreateSubKey("InprocServer32");
                server.SetValue("", "mscoree.dll");
                server.SetValue("ThreadingModel", "Both");
                server.SetValue("Class", type.FullName);
                server.SetValue("Assembly", assembly.FullName);
                server.SetValue("CodeBase", assembly.CodeBase);

                ProgIdAttribute progId = (ProgIdAttribute)Attribute.GetCustomAttribute(type, typeof(ProgIdAttribute));
                clsid.CreateSubKey("ProgId").SetValue("", (progId != null) ? progId.Value : type.FullName);

                this.CallFunction(type, typeof(ComRegisterFunctionAttribute));
            }
        }

        public void UnRegisterAssembly(string AssemblyPath)
        {
            foreach (Type type in this.ComClasses(Assembly.LoadFrom(AssemblyPath)))
            {
                this.CallFunction(type, typeof(ComUnregisterFunctionAttribute));
                Registry.ClassesRoot.DeleteSubKeyTree(this.ClsidKey(type), false);
            }
        }

        private IEnumerable<Type> ComClasses(Assembly assembly)
        {
            foreach (Type type in assembly.GetExportedTypes())
            {
                ComVisibleAttribute visible = (ComVisibleAttribute)Attribute.GetCustomAttribute(type, typeof(ComVisibleAttribute))
                    ?? (ComVisibleAttribute)Attribute.GetCustomAttribute(assembly, typeof(ComVisibleAttribute));

                // Classes without an explicit Guid attribute are skipped here, while the framework
                // registers them under a generated Guid.
                if (type.IsClass && !type.IsAbstract && type.IsDefined(typeof(GuidAttribute), false) && ((visible == null) || visible.Value))
                {
                    yield return type;
                }
            }
        }

        private string ClsidKey(Type type)
        {
            return @"CLSID\" + type.GUID.ToString("B").ToUpperInvariant();
        }

        private void CallFunction(Type type, Type attribute)
        {
            foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
            {
                if (method.IsDefined(attribute, false))
                {
                    method.Invoke(null, new object[] { type });
                }
            }
        }
    }
}
