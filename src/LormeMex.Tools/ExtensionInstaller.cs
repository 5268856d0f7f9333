/*
 * Exposes extension installation to COM callers. InstallExtension generates an extension id and
 * registers it with the installation found for a provider id. SetExtensionSetting instead loads an
 * assembly file and writes a setting through the first suitable installation type it finds. The
 * two methods keep no shared state, so each call stands alone.
 */
using System;
using System.Reflection;
using LormeMex.Configuration;
using System.Runtime.InteropServices;

namespace LormeMex.Tools
{
    [ComVisible(true),
    Guid("3FAE94A6-74FF-4C21-9E95-8C81E6FE907A"),ProgId("LormeMex.Tools.ExtensionInstaller")]
    public class ExtensionInstaller : IExtensionInstaller
    {
        #region IExtensionInstaller Members
        public Guid InstallExtension(Guid providerId, string extensionName)
        {
            // A new id is made on every call and handed back; callers pass its string form as
            // extensionId to SetExtensionSetting.
            Guid extensionId = Guid.NewGuid();

            ILormeMexInstallation provider = LormeMexInstaller.GetInstallerFromProviderId(providerId);

            provider.RegisterExtension(extensionName, extensionId);

            return extensionId;
        }

        public void SetExtensionSetting(string assemblyFileName, string extensionId, string name, string value)
        {
            //load assembly
            Assembly assembly = Assembly.LoadFile(assemblyFileName);
            
            //find module containing the classes
            foreach (Module module in assembly.GetModules())
            {
                //find clas
                foreach (Type type in module.GetTypes())
                {
                    // Only public, concrete types that implement ILormeMexInstallation qualify;
                    // the first match in module order is used and any later ones are ignored.
                    if (!type.IsNotPublic && !type.IsAbstract && typeof(ILormeMexInstallation).IsAssignableFrom(type))
                    {
                        // Activator.CreateInstance needs a public parameterless constructor,
                        // otherwise it throws.
                        ILormeMexInstallation provider = (ILormeMexInstallation)Activator.CreateInstance(type);

                        // new Guid throws FormatException on a malformed extensionId, which
                        // happens only after the instance is created.
                        provider.SetExtensionSetting(new Guid(extensionId), name, value);

                        return;
                    }
                }
            }

            // Reached only when no module holds a qualifying type, including an assembly with no
            // modules.
            throw new NotSupportedException("Unable To Find Assembly With A Type That Supports ILormeMexInstallation");
        }

        #endregion
    }
}
