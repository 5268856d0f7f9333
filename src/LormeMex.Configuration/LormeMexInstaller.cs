using System;
using System.Collections.Generic;
using System.Text;
using LormeMex.Configuration.Interop;
using System.Reflection;
using Microsoft.Win32;
using System.IO;
using System.Configuration;
using System.Security;
using System.Globalization;

namespace LormeMex.Configuration
{
	/// <summary>
	/// Helper class for registering a LormeMex Provider.
	/// </summary>
	public sealed class LormeMexInstaller
	{
		#region Internal configuration manipulating functions

		/// <summary>
		/// Add a provider to the configuration
		/// </summary>
		/// <param name="providerName">Display Name of the Provider
		/// (Not Localized, but may not be necessary to localize as they are used by tech-savvy users)</param>
		/// <param name="providerShortName">The Shortname of the Provider</param>
		/// <param name="providerAssembly">String version of the assembly identifier for the provider</param>
		/// <param name="provider">Guid identifier for the provider</param>
		/// <param name="credentials">Guid identifier for credentials provider</param>
		/// <param name="license">License of the application</param>
		static internal void RegisterProvider(
			string providerName,
			string providerShortName,
			string providerAssembly,
			Guid provider,
			Guid credentials,
			string license
			)
		{
			// On Vista and later an unelevated process cannot write under HKLM, so refuse early
			// with a clear error instead of failing partway through the writes.
			if (LormeMex.Configuration.Interop.VistaTools.IsVista() && !LormeMex.Configuration.Interop.VistaTools.IsElevated())
				throw new SecurityException(
					String.Format(
						CultureInfo.CurrentCulture,
						"Elevated permissions required to call the RegisterProvider method in {0}",
						System.Reflection.Assembly.GetExecutingAssembly().FullName));

			using (RegistryKey local = Registry.LocalMachine)
			{
				using (RegistryKey software = local.OpenSubKey("SOFTWARE", RegistryKeyPermissionCheck.ReadWriteSubTree))
				{
					// Same path that the RegistryKey property returns, built one level at a time
					// so each missing level gets created.
					using (RegistryKey key = software.CreateSubKey(String.Format(CultureInfo.InvariantCulture, "{0}\\LormeMex\\1.0", "BackDoor Software"), RegistryKeyPermissionCheck.ReadWriteSubTree))
					{
						using (RegistryKey providers = key.CreateSubKey("Providers", RegistryKeyPermissionCheck.ReadWriteSubTree))
						{
							// The subkey name is the bare upper-case GUID with no braces, while
							// the Provider value written below has braces. Lookups elsewhere must
							// use the same bare upper-case form.
							using (RegistryKey providerkey = providers.CreateSubKey(provider.ToString().ToUpper(CultureInfo.InvariantCulture), RegistryKeyPermissionCheck.ReadWriteSubTree))
							{
								providerkey.SetValue(String.Empty, providerName);
								providerkey.SetValue("ShortName", providerShortName);
								providerkey.SetValue("Assembly", providerAssembly);

								// The doubled braces in the format string emit literal braces, so
								// an all-zero id would be written as
								// {00000000-0000-0000-0000-000000000000}.
								providerkey.SetValue("Provider", String.Format(CultureInfo.InvariantCulture, "{{{0}}}", provider.ToString().ToUpper(CultureInfo.InvariantCulture)));

								// An empty credentials GUID means there is no credentials
								// provider, and the value is left out entirely rather than written
								// as zeros.
								if (credentials != Guid.Empty)
								{
									providerkey.SetValue("Credentials", String.Format(CultureInfo.InvariantCulture, "{{{0}}}", credentials.ToString().ToUpper(CultureInfo.InvariantCulture)));
								}

								// The version and maker come from the provider's own assembly,
								// loaded by the name stored above, as LoadInstaller loads it.
								Assembly assembly = Assembly.Load(providerAssembly);
								AssemblyName name = assembly.GetName();

								if (name.Version != null)
								{
									providerkey.SetValue("Version", name.Version.ToString());
								}

								// Indexing [0] assumes the provider assembly carries an
								// AssemblyCompanyAttribute. If it does not, this throws after the
								// name, assembly and id values are already stored.
								AssemblyCompanyAttribute companyAttribute =
										(AssemblyCompanyAttribute)assembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false)[0];
								if (!String.IsNullOrEmpty(companyAttribute.Company))
								{
									providerkey.SetValue("Manufacturer", companyAttribute.Company);
								}

								// Line breaks are stripped so the license is stored as a
								// single-line string value.
								license = license.Replace("\r", "");
								license = license.Replace("\n", "");
								providerkey.SetValue("License", license);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Remove a provider from the configuration
		/// </summary>
		/// <param name="provider">Guid identifier for the provider</param>
		static internal void UnregisterProvider(Guid provider)
		{
			using (RegistryKey local = Registry.LocalMachine)
			{
				// This deletes the subkey named by provider.ToString(), which is lower-case.
				// RegisterProvider created it upper-case, but registry key names are
				// case-insensitive, so both refer to the same key.
				using (RegistryKey providersKey = local.OpenSubKey(String.Format(CultureInfo.InvariantCulture, "{0}\\Providers", RegistryKey), RegistryKeyPermissionCheck.ReadWriteSubTree))
				{
					providersKey.DeleteSubKeyTree(provider.ToString());
				}
			}

			List<string> extensions = new List<string>();
			using (RegistryKey user = Registry.CurrentUser)
			{
				using (RegistryKey extensionsKey = user.CreateSubKey(String.Format(CultureInfo.InvariantCulture, "{0}\\Extensions", RegistryKey), RegistryKeyPermissionCheck.ReadWriteSubTree))
				{
					// Matching extensions are collected first and removed afterwards, so the
					// subkeys are not deleted while this key is still being enumerated.
					foreach (string extension in extensionsKey.GetSubKeyNames())
					{
						using (RegistryKey extensionkey = extensionsKey.OpenSubKey(extension, RegistryKeyPermissionCheck.ReadWriteSubTree))
						{
							// This compares against the bare upper-case GUID, which is the form
							// RegisterExtension stores in the Provider value.
							if ((string)extensionkey.GetValue("Provider") == provider.ToString().ToUpper(CultureInfo.InvariantCulture))
							{
								extensions.Add(extension);
							}
						}
					}
				}
				// Each removal goes through UnregisterExtension, which repeats the elevation check
				// and cleans the CLSID, Approved, Cached and Namespace entries as well.
				foreach (string extension in extensions)
				{
					UnregisterExtension(new Guid(extension));
				}
			}
		}

		/// <summary>
		/// Remove all LormeMex providers from the configuration.
		/// </summary>
		public static void UnregisterAllProviders()
		{
			try
			{
				// A ConfigurationErrorsException from the configuration stops the loop silently.
				// Providers not yet reached at that point stay registered.
				foreach (Guid guid in LormeMexConfig.Providers())
					UnregisterProvider(guid);
			}
			catch (ConfigurationErrorsException)
			{ }
		}

		/// <summary>
		/// Add an extension to the configuration
		/// </summary>
		/// <param name="providerName">extension provider Name</param>
		/// <param name="extensionName">extension Name</param>
		/// <param name="extension">guid identifier for the extension</param>
		/// <param name="provider">guid identifier for the provider</param>
		static internal void RegisterExtension(string providerName, string extensionName, Guid extension, Guid provider)
		{
			string providerLocation = String.Empty;

			if (LormeMex.Configuration.Interop.VistaTools.IsVista() && !LormeMex.Configuration.Interop.VistaTools.IsElevated())
				throw new SecurityException(
					String.Format(
						CultureInfo.CurrentCulture,
						"Elevated permissions required to call the RegisterProvider method in {0}",
						System.Reflection.Assembly.GetExecutingAssembly().FullName));

			using (RegistryKey local = Registry.LocalMachine)
			{
				// The Location value under the product key is the in-process server path that
				// every extension shares. Registration cannot continue without it.
				using (RegistryKey infokey = local.OpenSubKey(RegistryKey, RegistryKeyPermissionCheck.ReadSubTree))
				{
					if (infokey == null)
						throw new SecurityException(String.Format(CultureInfo.CurrentCulture, "Error unable to open registry key: [{0}] with read permissions.", RegistryKey));

					providerLocation = (string)infokey.GetValue("Location");

					if (String.IsNullOrEmpty(providerLocation))
						throw new FileNotFoundException(String.Format(CultureInfo.CurrentCulture, "Error unable to get the value of the [Location] property from registry key: [{0}] with read permissions.", RegistryKey));
				}
			}

			using (RegistryKey classes = Registry.ClassesRoot)
			{
				using (RegistryKey clsidKeyRoot = classes.OpenSubKey("CLSID", RegistryKeyPermissionCheck.ReadWriteSubTree))
				{
					// The extension GUID is registered as a COM class under HKCR\CLSID using the
					// braced upper-case form that the shell expects.
					using (RegistryKey extKey = clsidKeyRoot.CreateSubKey(String.Format(CultureInfo.InvariantCulture, "{{{0}}}", extension.ToString().ToUpper(CultureInfo.InvariantCulture)), RegistryKeyPermissionCheck.ReadWriteSubTree))
					{
						extKey.SetValue(String.Empty, extensionName);
						extKey.SetValue("InfoTip", providerName);
						extKey.SetValue("System.ItemTypeText", "Virtual Drive");
						extKey.SetValue("PreviewDetails", "prop:*System.Title;*System.DateModified;*System.Size");
						extKey.SetValue("TileInfo", "prop:*System.Title;*System.Size");

						// Explorer loads the extension in-process from the shared Location, using
						// the apartment threading model.
						using (RegistryKey inProc = extKey.CreateSubKey("InprocServer32", RegistryKeyPermissionCheck.ReadWriteSubTree))
						{
							inProc.SetValue(string.Empty, providerLocation);
							inProc.SetValue("ThreadingModel", "Apartment");
						}
						using (RegistryKey defaultIcon = extKey.CreateSubKey("DefaultIcon", RegistryKeyPermissionCheck.ReadWriteSubTree))
						{
							// A trailing backslash is appended only when missing, so the icon path
							// never ends up with a doubled separator. For example, C:\Windows
							// becomes C:\Windows\system32\shell32.dll,9.
							string systemRoot = Environment.GetEnvironmentVariable("SystemRoot");
							if (systemRoot[systemRoot.Length - 1] != '\\')
								systemRoot += '\\';
							defaultIcon.SetValue(string.Empty, string.Format(CultureInfo.InvariantCulture, "{0}system32\\shell32.dll,9", systemRoot));
						}
						using (RegistryKey shellFolder = extKey.CreateSubKey("ShellFolder", RegistryKeyPermissionCheck.ReadWriteSubTree))
						{
							int attributes = 0;
							// SFGAO_HASSUBFOLDER is 0x80000000, which does not fit in a positive
							// int, so the cast needs unchecked. The other flags fit without it.
							attributes |= unchecked((int) SFGAOF.SFGAO_HASSUBFOLDER);
							attributes |= (int) SFGAOF.SFGAO_HASPROPSHEET;
							attributes |= (int) SFGAOF.SFGAO_FOLDER;
							attributes |= (int) SFGAOF.SFGAO_DROPTARGET;
							attributes |= (int) SFGAOF.SFGAO_STORAGE;
							attributes |= (int) SFGAOF.SFGAO_CANRENAME;
							attributes |= (int) SFGAOF.SFGAO_CANDELETE;

							// The value is stored as a DWORD bit mask. A negative int keeps the
							// same bits.
							shellFolder.SetValue("Attributes", attributes, RegistryValueKind.DWord);
							shellFolder.SetValue("wantsFORPARSING", string.Empty);
						}
						// This records which provider backs the extension, in braced upper-case
						// form.
						using (RegistryKey providerKey = extKey.CreateSubKey("LormeMexProvider", RegistryKeyPermissionCheck.ReadWriteSubTree))
						{
							providerKey.SetValue(string.Empty, String.Format(CultureInfo.InvariantCulture, "{{{0}}}", provider.ToString().ToUpper(CultureInfo.InvariantCulture)));
						}
						using (RegistryKey shellEx = extKey.CreateSubKey("shellex", RegistryKeyPermissionCheck.ReadWriteSubTree))
						{
							using (RegistryKey propSheetHandlers = shellEx.CreateSubKey("PropertySheetHandlers", RegistryKeyPermissionCheck.ReadWriteSubTree))
							{
								// An empty subkey is enough to register the extension itself as
								// its own property sheet handler.
								using (RegistryKey propSheetExt = propSheetHandlers.CreateSubKey(String.Format(CultureInfo.InvariantCulture, "{{{0}}}", extension.ToString().ToUpper(CultureInfo.InvariantCulture)), RegistryKeyPermissionCheck.ReadWriteSubTree)) { }
							}
						}
					}
				}
			}

			using (RegistryKey user = Registry.CurrentUser)
			{
				using (RegistryKey software = user.CreateSubKey("Software", RegistryKeyPermissionCheck.ReadWriteSubTree))
				{
					using (RegistryKey microsoft = software.CreateSubKey("Microsoft", RegistryKeyPermissionCheck.ReadWriteSubTree))
					{
						using (RegistryKey windows = microsoft.CreateSubKey("Windows", RegistryKeyPermissionCheck.ReadWriteSubTree))
						{
							using (RegistryKey currentVersion = windows.CreateSubKey("CurrentVersion", RegistryKeyPermissionCheck.ReadWriteSubTree))
							{
								try
								{
									// The Approved and Cached writes are best effort. Both keys are
									// created when missing; a FileNotFoundException is swallowed so
									// the Namespace entry is still written.
									using (RegistryKey extKey = currentVersion.CreateSubKey("Shell Extensions\\Approved", RegistryKeyPermissionCheck.ReadWriteSubTree))
									{
										extKey.SetValue(String.Format(CultureInfo.InvariantCulture, "{{{0}}}", extension.ToString().ToUpper(CultureInfo.InvariantCulture)), extensionName);
									}
									using (RegistryKey extKey = currentVersion.CreateSubKey("Shell Extensions\\Cached", RegistryKeyPermissionCheck.ReadWriteSubTree))
									{
										// Each Cached value name is the extension GUID followed by
										// an interface IID and a flag. The literal IIDs and the
										// 0x401 suffix must stay identical in UnregisterExtension,
										// or the values will not be found for deletion.
										extKey.SetValue(String.Format(CultureInfo.InvariantCulture, "{{{0}}} {{000214E6-0000-0000-C000-000000000046}} 0x401", extension.ToString().ToUpper(CultureInfo.InvariantCulture)), 1);
										extKey.SetValue(String.Format(CultureInfo.InvariantCulture, "{{{0}}} {{000214E8-0000-0000-C000-000000000046}} 0x401", extension.ToString().ToUpper(CultureInfo.InvariantCulture)), 1);
									}
								}
								catch (FileNotFoundException) { }

								// The Namespace entry under the current user is what makes the
								// drive appear under My Computer.
								using (RegistryKey nameKey = currentVersion.CreateSubKey("Explorer\\MyComputer\\Namespace\\", RegistryKeyPermissionCheck.ReadWriteSubTree))
								{
									using (RegistryKey extKey = nameKey.CreateSubKey(String.Format(CultureInfo.InvariantCulture, "{{{0}}}", extension.ToString().ToUpper(CultureInfo.InvariantCulture)), RegistryKeyPermissionCheck.ReadWriteSubTree))
									{
										extKey.SetValue(string.Empty, extensionName);
									}
								}
							}
						}
					}
				}
			}

			using (RegistryKey user = Registry.CurrentUser)
			{
				// The extension-to-provider map is kept per user under HKCU, unlike providers,
				// which live under HKLM. Extensions(), ProviderGetId and UnregisterExtension all
				// read it from HKCU.
				using (RegistryKey software = user.CreateSubKey(String.Format(CultureInfo.InvariantCulture, "SOFTWARE\\{0}", "BackDoor Software"), RegistryKeyPermissionCheck.ReadWriteSubTree))
				{
					using (RegistryKey key = software.CreateSubKey("LormeMex\\1.0", RegistryKeyPermissionCheck.ReadWriteSubTree))
					{
						using (RegistryKey extensionsKey = key.CreateSubKey("Extensions", RegistryKeyPermissionCheck.ReadWriteSubTree))
						{
							using (RegistryKey extensionKey = extensionsKey.CreateSubKey(extension.ToString().ToUpper(CultureInfo.InvariantCulture), RegistryKeyPermissionCheck.ReadWriteSubTree))
							{
								extensionKey.SetValue("Provider", provider.ToString().ToUpper(CultureInfo.InvariantCulture));
							}
						}
					}
				}
			}

			IntPtr pidlComputer = IntPtr.Zero;
			IntPtr hwndOwner = IntPtr.Zero;
			// Explorer is told to refresh the My Computer folder so the new drive shows up without
			// restarting the shell.
			NativeMethods.SHGetSpecialFolderLocation(hwndOwner, (int) NativeMethods.CSIDL.CSIDL_DRIVES, out pidlComputer);
			if (pidlComputer == IntPtr.Zero)
				throw new Exception("Unable to Get the PIDL For MyComputer");
			NativeMethods.SHChangeNotify(HChangeNotifyEventID.SHCNE_UPDATEDIR, HChangeNotifyFlags.SHCNF_FLUSH, pidlComputer, IntPtr.Zero);
			System.Runtime.InteropServices.Marshal.FreeCoTaskMem(pidlComputer);
		}
 
		/// <summary>
		/// Remove an extension from the configuration file
		/// </summary>
		/// <param name="extension">Identifier of the extension</param>
		static internal void UnregisterExtension(Guid extension)
		{
			if (LormeMex.Configuration.Interop.VistaTools.IsVista() && !LormeMex.Configuration.Interop.VistaTools.IsElevated())
				throw new SecurityException(
					String.Format(
						CultureInfo.CurrentCulture,
						"Elevated permissions required to call the RegisterProvider method in {0}",
						System.Reflection.Assembly.GetExecutingAssembly().FullName));

			using (RegistryKey classes = Registry.ClassesRoot)
			{
				using (RegistryKey clsidKeyRoot = classes.OpenSubKey("CLSID", RegistryKeyPermissionCheck.ReadWriteSubTree))
				{
					// DeleteSubKeyTree throws ArgumentException when the key is absent. Swallowing
					// it makes removal repeatable after partial or earlier uninstalls.
					try
					{
						clsidKeyRoot.DeleteSubKeyTree(String.Format(CultureInfo.InvariantCulture, "{{{0}}}", extension.ToString().ToUpper(CultureInfo.InvariantCulture)));
					}
					catch (ArgumentException)
					{ }
				}
			}

			using (RegistryKey user = Registry.CurrentUser)
			{
				try
				{
					using (RegistryKey extKey = user.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Shell Extensions\Approved", RegistryKeyPermissionCheck.ReadWriteSubTree))
					{
						extKey.DeleteValue(String.Format(CultureInfo.InvariantCulture, "{{{0}}}", extension.ToString().ToUpper(CultureInfo.InvariantCulture)));
					}
					// Both Cached values written at registration, 000214E6 and 000214E8, are removed.
					using (RegistryKey extKey = user.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Shell Extensions\Cached", RegistryKeyPermissionCheck.ReadWriteSubTree))
					{
						extKey.DeleteValue(String.Format(CultureInfo.InvariantCulture, "{{{0}}} {{000214E6-0000-0000-C000-000000000046}} 0x401", extension.ToString().ToUpper(CultureInfo.InvariantCulture)));
						extKey.DeleteValue(String.Format(CultureInfo.InvariantCulture, "{{{0}}} {{000214E8-0000-0000-C000-000000000046}} 0x401", extension.ToString().ToUpper(CultureInfo.InvariantCulture)));
					}
				}
				catch (ArgumentException)
				{ }
				using (RegistryKey nameKey = user.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\MyComputer\Namespace\", RegistryKeyPermissionCheck.ReadWriteSubTree))
				{
					try
					{
						nameKey.DeleteSubKeyTree(String.Format(CultureInfo.InvariantCulture, "{{{0}}}", extension.ToString().ToUpper(CultureInfo.InvariantCulture)));
					}
					catch (ArgumentException)
					{ }
				}
			}

			using (RegistryKey user = Registry.CurrentUser)
			{
				using (RegistryKey extensionsKey = user.OpenSubKey(String.Format(CultureInfo.InvariantCulture, "{0}\\Extensions", RegistryKey), RegistryKeyPermissionCheck.ReadWriteSubTree))
				{
					try
					{
						// The per-user map entry is removed last, after the shell entries it
						// refers to.
						extensionsKey.DeleteSubKeyTree(extension.ToString().ToUpper(CultureInfo.InvariantCulture));
					}
					catch (ArgumentException)
					{ }
				}
			}
		}

		/// <summary>
		/// Remove all LormeMex extensions from the configuration file.
		/// </summary>
		public static void UnregisterAllExtensions()
		{
			try
			{
				foreach (Guid guid in Extensions())
					UnregisterExtension(guid);
			}
			catch (ConfigurationErrorsException)
			{ }
		}

		#endregion
		#region Helper configuration functions

		/// <summary>
		/// Get the name of the provider at the specified pidl on the current machine
		/// </summary>
		/// <param name="extensionId">Guid of the extension.</param>
		/// <returns>Null if no provider is at that location, otherwise the string identity of the provider.</returns>
		public static string ExtensionGetName(Guid extensionId)
		{
			// Parsing "::{guid}" under My Computer yields the PIDL of the namespace extension, and
			// its display name is then taken from the shell.
			Guid shellFolderIid = typeof(IShellFolder).GUID;
			IntPtr hwnd = IntPtr.Zero;
			IntPtr pbc = IntPtr.Zero;
			string uniquePath = String.Empty;

			IntPtr pdesktopFolder;
			NativeMethods.SHGetDesktopFolder(out pdesktopFolder);
			IShellFolder desktopFolder = (IShellFolder)System.Runtime.InteropServices.Marshal.GetTypedObjectForIUnknown(pdesktopFolder, typeof(IShellFolder));

			IntPtr pidlComputer = IntPtr.Zero;
			NativeMethods.SHGetSpecialFolderLocation(hwnd, (int)NativeMethods.CSIDL.CSIDL_DRIVES, out pidlComputer);
			if (pidlComputer == IntPtr.Zero)
				throw new Exception("Unable to Get the PIDL For MyComputer");

			IntPtr ppv;
			desktopFolder.BindToObject(pidlComputer, IntPtr.Zero, ref shellFolderIid, out ppv);
			IShellFolder computerFolder = (IShellFolder)System.Runtime.InteropServices.Marshal.GetTypedObjectForIUnknown(ppv, typeof(IShellFolder));

			// This uses the default lower-case GUID text inside braces.
			uniquePath = String.Format("::{{{0}}}", extensionId);

			IntPtr pidlExt = IntPtr.Zero;
			uint pulEaten = 0;
			NativeMethods.SFGAO attributes = 0;
			computerFolder.ParseDisplayName(hwnd, pbc, uniquePath, ref pulEaten, out pidlExt, ref attributes);
			if (pidlExt == IntPtr.Zero)
				throw new Exception("Unable to Get the PIDL For MyComputer");

			NativeMethods.STRRET strret;
			computerFolder.GetDisplayNameOf(pidlExt, NativeMethods.SHGNO.INFOLDER, out strret);

			// 260 characters is the buffer size handed to StrRetToBuf, so longer names are cut
			// short.
			StringBuilder sb = new StringBuilder(260);
			NativeMethods.StrRetToBuf(ref strret, pidlExt, sb, 260);

			System.Runtime.InteropServices.Marshal.ReleaseComObject(computerFolder);
			System.Runtime.InteropServices.Marshal.ReleaseComObject(desktopFolder);
			// The raw interface pointers and item-identifier lists the shell handed out are
			// released too.
			System.Runtime.InteropServices.Marshal.Release(ppv);
			System.Runtime.InteropServices.Marshal.Release(pdesktopFolder);
			System.Runtime.InteropServices.Marshal.FreeCoTaskMem(pidlExt);
			System.Runtime.InteropServices.Marshal.FreeCoTaskMem(pidlComputer);

			return sb.ToString();
		}

		/// <summary>
		/// Get the name of the provider at the specified pidl on the current machine
		/// </summary>
		/// <param name="providerId">Guid of the provider.</param>
		/// <returns>Null if no provider is at that location, otherwise the string identity of the provider.</returns>
		public static string ProviderGetName(Guid providerId)
		{
			string providerNameKey;
			using (RegistryKey local = Registry.LocalMachine)
			{
				providerNameKey = String.Format(CultureInfo.InvariantCulture, @"{0}\Providers\{1}", RegistryKey, providerId.ToString().ToUpper(CultureInfo.InvariantCulture));
				using (RegistryKey providerkey = local.OpenSubKey(providerNameKey, RegistryKeyPermissionCheck.ReadSubTree))
				{
					// A missing default value comes back as an empty string rather than null.
					return (string)(providerkey.GetValue(String.Empty) == null ? String.Empty : providerkey.GetValue(String.Empty));
				}
			}
		}

		/// <summary>
		/// Get the short name of the provider at the specified pidl on the current machine
		/// </summary>
		/// <param name="providerId">Guid of the provider.</param>
		/// <returns>Null if no provider is at that location, otherwise the string identity of the provider.</returns>
		public static string ProviderGetShortName(Guid providerId)
		{
			string providerNameKey;
			using (RegistryKey local = Registry.LocalMachine)
			{
				providerNameKey = String.Format(CultureInfo.InvariantCulture, @"{0}\Providers\{1}", RegistryKey, providerId.ToString().ToUpper(CultureInfo.InvariantCulture));
				using (RegistryKey providerkey = local.OpenSubKey(providerNameKey, RegistryKeyPermissionCheck.ReadSubTree))
				{
					return (string)(providerkey.GetValue("ShortName") == null ? String.Empty : providerkey.GetValue("ShortName"));
				}
			}
		}

		/// <summary>
		/// Set the name of the extension at the specified pidl on the current machine
		/// </summary>
		/// <param name="extensionId">Guid of the extension.</param>
		/// <param name="name">New name of the extension.</param>
		public static void ExtensionSetName(Guid extensionId, string name)
		{
			using (RegistryKey user = Registry.CurrentUser)
			{
				string extensionKey = String.Format(CultureInfo.InvariantCulture, @"{0}\Extensions\{1}", RegistryKey, extensionId.ToString().ToUpper(CultureInfo.InvariantCulture));
				using (RegistryKey key = user.OpenSubKey(extensionKey, RegistryKeyPermissionCheck.ReadWriteSubTree))
				{
					key.SetValue(String.Empty, name);
				}
			}
		}

		/// <summary>
		/// Get the ID of the provider at the specified pidl on the current machine
		/// </summary>
		/// <param name="extensionId">Guid of the extension.</param>
		/// <returns>Guid assocated with the provider</returns>
		public static Guid ProviderGetId(Guid extensionId)
		{
			// The key path uses the lower-case GUID. This works because registry lookups ignore
			// case.
			string extensionKey = String.Format(CultureInfo.InvariantCulture, @"{0}\Extensions\{1}", RegistryKey, extensionId.ToString());
			using (RegistryKey user = Registry.CurrentUser)
			{
				using (RegistryKey key = user.OpenSubKey(extensionKey, RegistryKeyPermissionCheck.ReadWriteSubTree))
				{
					return new Guid((string)key.GetValue("Provider"));
				}
			}
		}

		private static string ReadLicenseFile(string fileName)
		{
			using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
			{
				return LormeMexCrypto.ReadBlock(stream);
			}
		}

		/// <summary>
		/// Install the Assembly as a Provider
		/// </summary>
		/// <param name="assemblyFile">Assembly File to Install</param>
		/// <param name="licenseFile">License File</param>
		public static void InstallAssembly(string assemblyFile, string licenseFile)
		{
			if (!System.IO.File.Exists(assemblyFile))
				throw new IOException(String.Format(CultureInfo.CurrentCulture, "Assembly File {0} doesn't exist", assemblyFile));
			if (!System.IO.File.Exists(licenseFile))
				throw new IOException(String.Format(CultureInfo.CurrentCulture, "License File {0} doesn't exist", licenseFile));
				
			System.Reflection.Assembly assembly = System.Reflection.Assembly.LoadFile(assemblyFile);
			ILormeMexInstallation installation = LoadInstaller(assembly);
			installation.RegisterProvider(ReadLicenseFile(licenseFile));
		}

		/// <summary>
		/// Install the Assembly as a Provider
		/// </summary>
		/// <param name="assemblyName">Name of the Assembly to Install</param>
		/// <param name="licenseFile">License File</param>
		public static void InstallAssembly(System.Reflection.AssemblyName assemblyName, string licenseFile)
		{
			if (!System.IO.File.Exists(licenseFile))
				throw new IOException(String.Format(CultureInfo.CurrentCulture, "License File {0} doesn't exist", licenseFile));

			System.Reflection.Assembly assembly = System.Reflection.Assembly.Load(assemblyName);
			ILormeMexInstallation installation = LoadInstaller(assembly);
			installation.RegisterProvider(ReadLicenseFile(licenseFile));
		}


		/// <summary>
		/// Get the ILormeMexInstallation from an Assembly File
		/// </summary>
		/// <param name="assembly">Assembly File to Install</param>
		/// <returns>ILormeMexInstallation for this Assembly</returns>
		protected static ILormeMexInstallation LoadInstaller(System.Reflection.Assembly assembly)
		{
			foreach (Module module in assembly.GetModules())
			{
				foreach (Type type in module.GetTypes())
				{
					// The first public, non-abstract type implementing ILormeMexInstallation wins.
					// It must have a public parameterless constructor for Activator.CreateInstance
					// to succeed.
					if (!type.IsNotPublic && !type.IsAbstract && typeof(ILormeMexInstallation).IsAssignableFrom(type))
					{
						return (ILormeMexInstallation)Activator.CreateInstance(type);
					}
				}
			}
			throw new ArgumentException(String.Format("Unable To find a public class that supports ILormeMexInstallation in '{0}'", assembly.FullName), "assembly");
		}

		/// <summary>
		/// Get the ILormeMexInstallation from a Provider Guid
		/// </summary>
		/// <param name="providerId">Provider to Look For</param>
		/// <returns>ILormeMexInstallation for the specified Provider</returns>
		public static ILormeMexInstallation LoadInstaller(Guid providerId)
		{
			using (RegistryKey localmachine = Registry.LocalMachine)
			{
				using (RegistryKey softwarekey = localmachine.OpenSubKey("SOFTWARE", RegistryKeyPermissionCheck.ReadSubTree))
				{
					using (RegistryKey lormeMexRegistry = softwarekey.OpenSubKey(String.Format(CultureInfo.InvariantCulture, "{0}\\LormeMex\\1.0", "BackDoor Software"), RegistryKeyPermissionCheck.ReadSubTree))
					{
						using (RegistryKey providerRegistryKey = lormeMexRegistry.OpenSubKey("Providers", RegistryKeyPermissionCheck.ReadSubTree))
						{
							using (RegistryKey providerKey = providerRegistryKey.OpenSubKey(providerId.ToString().ToUpper(CultureInfo.InvariantCulture), RegistryKeyPermissionCheck.ReadSubTree))
							{
								if (providerKey == null)
									return null;
								// The Assembly value is the name string stored by
								// RegisterProvider, and it is loaded by name, not by path.
								string providerAssembly = (string)providerKey.GetValue("Assembly");
								System.Reflection.Assembly assembly = System.Reflection.Assembly.Load(providerAssembly);
								return LoadInstaller(assembly);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Get a LormeMex Installer from the ILormeMex Extension ID
		/// </summary>
		/// <param name="extensionId">Extension Guid</param>
		/// <returns>LormeMex Installer or Null if not found</returns>
		public static ILormeMexInstallation GetInstallerFromExtensionId(Guid extensionId)
		{
			string extensionKey = String.Format(CultureInfo.InvariantCulture, @"{0}\Extensions\{1}", RegistryKey, extensionId.ToString());
			Guid providerId = Guid.Empty;
			using (RegistryKey user = Registry.CurrentUser)
			{
				using (RegistryKey key = user.OpenSubKey(extensionKey, RegistryKeyPermissionCheck.ReadSubTree))
				{
					// When the extension has no entry, this returns null instead of throwing.
					if (key == null)
						return null;
					providerId = new Guid((string)key.GetValue("Provider"));
				}
			}
			return LoadInstaller(providerId);
		}

		/// <summary>
		/// Get a LormeMex Installer from the ILormeMex Provider ID
		/// </summary>
		/// <param name="providerId">Provider Guid</param>
		/// <returns>LormeMex Installer or Null if not found</returns>
		public static ILormeMexInstallation GetInstallerFromProviderId(Guid providerId)
		{
			return LoadInstaller(providerId);
		}

		/// <summary>
		/// Get a LormeMex Installer from the ILormeMex Extension ID
		/// </summary>
		/// <param name="extensionId">Extension Guid</param>
		/// <returns>LormeMex Installer or Null if not found</returns>
		public static ILormeMex GetProviderInstanceFromExtensionGuid(Guid extensionId)
		{
			// The provider id doubles as the COM CLSID, so the provider is created through COM
			// activation.
			Type providerType = System.Type.GetTypeFromCLSID(ProviderGetId(extensionId));
			return (ILormeMex)Activator.CreateInstance(providerType);
		}

		/// <summary>
		/// RegistryKey
		/// </summary>
		public static string RegistryKey
		{
			get { return String.Format(CultureInfo.InvariantCulture, "SOFTWARE\\{0}\\LormeMex\\1.0", "BackDoor Software"); }
		}

		/// <summary>
		/// Uninstall LormeMex
		/// </summary>
		public static void Uninstall()
		{
			// Extensions are removed before providers, and the configuration file is deleted last.
			UnregisterAllExtensions();
			UnregisterAllProviders();
			LormeMexConfig.DeleteConfigurationFile();
		}

		/// <summary>
		/// Extension GUIDs
		/// </summary>
		public static Guid[] Extensions()
		{
			List<Guid> extensions = new List<Guid>();
			using (RegistryKey user = Registry.CurrentUser)
			{
				string extensionsKey = String.Format(CultureInfo.InvariantCulture, @"{0}\Extensions", RegistryKey);
				// CreateSubKey makes sure the key exists, so a fresh profile yields an empty array
				// instead of a null key. Any subkey name that is not a GUID makes the Guid
				// constructor throw.
				using (RegistryKey extensionKey = user.CreateSubKey(extensionsKey, RegistryKeyPermissionCheck.ReadWriteSubTree))
				{
					foreach (string guid in extensionKey.GetSubKeyNames())
					{
						extensions.Add(new Guid(guid));
					}
				}
			}
			return extensions.ToArray();
		}

		#endregion

		#region SFGAOF enum
		internal enum SFGAOF : UInt32
		{
			SFGAO_CANCOPY = 0x00000001,
			SFGAO_CANMOVE = 0x00000002,
			SFGAO_CANLINK = 0x00000004,
			SFGAO_STORAGE = 0x00000008,
			SFGAO_CANRENAME = 0x00000010,
			SFGAO_CANDELETE = 0x00000020,
			SFGAO_HASPROPSHEET = 0x00000040,
			SFGAO_DROPTARGET = 0x00000100,
			SFGAO_CAPABILITYMASK = 0x00000177,
			SFGAO_ENCRYPTED = 0x00002000,
			SFGAO_ISSLOW = 0x00004000,
			SFGAO_GHOSTED = 0x00008000,
			SFGAO_LINK = 0x00010000,
			SFGAO_SHARE = 0x00020000,
			SFGAO_READONLY = 0x00040000,
			SFGAO_HIDDEN = 0x00080000,
			SFGAO_DISPLAYATTRMASK = 0x000FC000,
			SFGAO_FILESYSANCESTOR = 0x10000000,
			SFGAO_FOLDER = 0x20000000,
			SFGAO_FILESYSTEM = 0x40000000,
			SFGAO_HASSUBFOLDER = 0x80000000,
			SFGAO_CONTENTSMASK = 0x80000000,
			SFGAO_VALIDATE = 0x01000000,
			SFGAO_REMOVABLE = 0x02000000,
			SFGAO_COMPRESSED = 0x04000000,
			SFGAO_BROWSABLE = 0x08000000,
			SFGAO_NONENUMERATED = 0x00100000,
			SFGAO_NEWCONTENT = 0x00200000,
			SFGAO_CANMONIKER = 0x00400000,
			SFGAO_HASSTORAGE = 0x00400000,
			SFGAO_STREAM = 0x00400000,
			SFGAO_STORAGEANCESTOR = 0x00800000,
			/// <summary>
			/// Several flags share values, such as CANMONIKER, HASSTORAGE and STREAM at 0x00400000,
			/// and HASSUBFOLDER with CONTENTSMASK. Names are therefore not unique when bits are
			/// formatted back into text.
			/// </summary>
			SFGAO_STORAGECAPMASK = 0x70C50008,
		};
		#endregion
	}
}
