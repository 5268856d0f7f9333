/*
 * Checks LormeMexInstaller's registry work inside RegistryLayout: unregistering an extension or a
 * provider, uninstalling, reading provider names, the per-user extension map, and what
 * RegisterProvider and RegisterExtension write. RegistryLayout.Remaining counts the entries left
 * for one extension. The tests expect six after registration and none after removal.
 */
using System;
using System.IO;
using LormeMex.Configuration;
using Microsoft.Win32;
using Xunit;

namespace LormeMex.Tests.Configuration
{
	public class InstallerTests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets its own provider and
		/// extension Guids.
		/// </summary>
		readonly Guid _provider = Guid.NewGuid(), _extension = Guid.NewGuid();

		[Fact]
		public void UnregisterExtensionRemovesEveryEntryAndCanRepeat()
		{
			using (var layout = new RegistryLayout())
			{
				layout.Extension(_extension, _provider, "Test Drive");
				LormeMexInstaller.UnregisterExtension(_extension);
				// A second call for an extension that is already removed must not throw.
				LormeMexInstaller.UnregisterExtension(_extension);
				Assert.Empty(RegistryLayout.Remaining(_extension));
			}
		}

		[Fact]
		public void UnregisterProviderRemovesItAndOnlyItsExtensions()
		{
			Guid other = Guid.NewGuid();
			using (var layout = new RegistryLayout())
			{
				layout.Provider(_provider, "Test Provider", "Test", string.Empty);
				layout.Extension(_extension, _provider, "Test Drive");
				// This extension belongs to a different provider, so unregistering _provider must
				// leave all six of its entries in place.
				layout.Extension(other, Guid.NewGuid(), "Other Drive");
				LormeMexInstaller.UnregisterProvider(_provider);
				Assert.DoesNotContain(_provider, LormeMexConfig.Providers());
				Assert.Empty(RegistryLayout.Remaining(_extension));
				Assert.Equal(6, RegistryLayout.Remaining(other).Count);
			}
		}

		[Fact]
		public void UninstallRemovesEveryExtensionAndProvider()
		{
			using (var layout = new RegistryLayout())
			{
				layout.Provider(_provider, "Test Provider", "Test", string.Empty);
				// The extension names a provider that was never registered, and Uninstall must
				// still remove it.
				layout.Extension(_extension, Guid.NewGuid(), "Test Drive");
				LormeMexInstaller.Uninstall();
				Assert.Empty(LormeMexConfig.Providers());
				Assert.Empty(LormeMexConfig.Extensions());
				Assert.Empty(RegistryLayout.Remaining(_extension));
			}
		}

		[Fact]
		public void UninstallWhereNoExtensionWasEverAddedRemovesTheProviders()
		{
			using (var layout = new RegistryLayout())
			{
				layout.Provider(_provider, "Test Provider", "Test", string.Empty);
				// With no extensions ever added, Uninstall must still get to the providers and
				// remove them.
				RegistryLayout.NoExtensions();
				LormeMexInstaller.Uninstall();
				Assert.Empty(LormeMexConfig.Providers());
			}
		}

		[Fact]
		public void ProviderNamesComeFromItsKeyOrAreEmpty()
		{
			Guid unnamed = Guid.NewGuid();
			using (var layout = new RegistryLayout())
			{
				layout.Provider(_provider, "Test Provider", "Test", string.Empty);
				// A provider key with no name values gives empty strings, not null.
				layout.Provider(unnamed, null, null, string.Empty);
				Assert.Equal("Test Provider", LormeMexInstaller.ProviderGetName(_provider));
				Assert.Equal("Test", LormeMexInstaller.ProviderGetShortName(_provider));
				Assert.Equal(string.Empty, LormeMexInstaller.ProviderGetName(unnamed));
				Assert.Equal(string.Empty, LormeMexInstaller.ProviderGetShortName(unnamed));
			}
		}

		[Fact]
		public void TheUserExtensionMapNamesAndResolvesExtensions()
		{
			using (var layout = new RegistryLayout())
			{
				layout.Extension(_extension, _provider, "Test Drive");
				LormeMexInstaller.ExtensionSetName(_extension, "Renamed");
				// A rename writes the default value of the extension's key under CurrentUser,
				// which is named by the upper-case Guid.
				Assert.Equal("Renamed", RegistryLayout.Get(Registry.CurrentUser, RegistryLayout.Product + @"\Extensions\" + RegistryLayout.Upper(_extension), string.Empty));
				Assert.Equal(_provider, LormeMexInstaller.ProviderGetId(_extension));
				Assert.Contains(_extension, LormeMexInstaller.Extensions());
				// An unknown extension id gives null instead of throwing.
				Assert.Null(LormeMexInstaller.GetInstallerFromExtensionId(Guid.NewGuid()));
			}
		}

		[Fact]
		public void RegisterProviderStoresTheVersionAndMakerOfTheProvidersAssembly()
		{
			var installer = new LormeMex.AzureStorageProvider.LormeMexAzureStorageInstaller();
			string key = RegistryLayout.Product + @"\Providers\" + RegistryLayout.Upper(installer.ProviderGuid);
			using (var layout = new RegistryLayout())
			{
				// The provider key is created first. RegisterProvider is then expected to add
				// Version, taken from the provider's assembly, and Manufacturer, set to
				// Constants.CompanyName.
				layout.Key(Registry.LocalMachine, key).Dispose();
				installer.RegisterProvider("licence");
				Assert.Equal(installer.GetType().Assembly.GetName().Version.ToString(), RegistryLayout.Get(Registry.LocalMachine, key, "Version"));
				Assert.Equal(Constants.CompanyName, RegistryLayout.Get(Registry.LocalMachine, key, "Manufacturer"));
			}
		}

		[Fact]
		public void RegisterExtensionWritesEveryEntryForAUserWithoutTheCachedKey()
		{
			string systemRoot = Environment.GetEnvironmentVariable("SystemRoot");
			using (var layout = new RegistryLayout())
			{
				// These keys and values are what RegisterExtension reads or writes beneath.
				// SystemRoot is set to a fixed path and restored in the finally block.
				layout.Value(Registry.LocalMachine, RegistryLayout.Product, "Location", "LormeMex.dll");
				layout.Key(Registry.ClassesRoot, "CLSID").Dispose();
				layout.Key(Registry.CurrentUser, RegistryLayout.Shell + "Shell Extensions").Dispose();
				layout.Key(Registry.CurrentUser, RegistryLayout.Shell + @"Explorer\MyComputer\Namespace").Dispose();
				Environment.SetEnvironmentVariable("SystemRoot", @"C:\Windows");
				try
				{
					// Off Windows it stops at the shell's refresh, after every registry write.
					Assert.IsType<DllNotFoundException>(Record.Exception(() => LormeMexInstaller.RegisterExtension("Test Provider", "Test Drive", _extension, _provider)));
					// All six entries for the extension are written before the failure.
					Assert.Equal(6, RegistryLayout.Remaining(_extension).Count);
				}
				finally
				{
					Environment.SetEnvironmentVariable("SystemRoot", systemRoot);
					// Cleanup runs here even when an assertion fails, so no entries are left for
					// later tests.
					LormeMexInstaller.UnregisterExtension(_extension);
				}
			}
		}

		[Fact]
		public void InstallAssemblyByNameRefusesAMissingLicenseFile()
		{
			string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".lic");
			// The license path is a new Guid name in the temp folder, so the file cannot exist.
			// The IOException message is expected to mention "License File".
			var error = Assert.Throws<IOException>(() => LormeMexInstaller.InstallAssembly(typeof(LormeMexInstaller).Assembly.GetName(), missing));
			Assert.Contains("License File", error.Message);
		}
	}
}
