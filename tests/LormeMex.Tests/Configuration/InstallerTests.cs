using System;
using System.IO;
using LormeMex.Configuration;
using Microsoft.Win32;
using Xunit;

namespace LormeMex.Tests.Configuration
{
	public class InstallerTests
	{
		readonly Guid _provider = Guid.NewGuid(), _extension = Guid.NewGuid();

		[Fact]
		public void UnregisterExtensionRemovesEveryEntryAndCanRepeat()
		{
			using (var layout = new RegistryLayout())
			{
				layout.Extension(_extension, _provider, "Test Drive");
				LormeMexInstaller.UnregisterExtension(_extension);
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
				Assert.Equal("Renamed", RegistryLayout.Get(Registry.CurrentUser, RegistryLayout.Product + @"\Extensions\" + RegistryLayout.Upper(_extension), string.Empty));
				Assert.Equal(_provider, LormeMexInstaller.ProviderGetId(_extension));
				Assert.Contains(_extension, LormeMexInstaller.Extensions());
				Assert.Null(LormeMexInstaller.GetInstallerFromExtensionId(Guid.NewGuid()));
			}
		}

		[Fact]
		public void InstallAssemblyByNameRefusesAMissingLicenseFile()
		{
			string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".lic");
			var error = Assert.Throws<IOException>(() => LormeMexInstaller.InstallAssembly(typeof(LormeMexInstaller).Assembly.GetName(), missing));
			Assert.Contains("License File", error.Message);
		}
	}
}
