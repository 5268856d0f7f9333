/*
 * Tests ProviderInstaller and ExtensionInstaller against registry entries set up with
 * RegistryLayout and removed when it is disposed. The provider under test is this test assembly
 * itself, whose nested Installation is the installer type found through the registered assembly
 * name. The remaining tests check the errors for a missing file and for an assembly without an
 * installer.
 */
using System;
using System.IO;
using LormeMex.Configuration;
using LormeMex.Tests.Configuration;
using LormeMex.Tools;
using Xunit;

namespace LormeMex.Tests.Tools
{
	public class ToolsTests
	{
		/// <summary>
		/// The installer a provider assembly carries: the only ILormeMexInstallation type in this assembly.
		/// </summary>
		public class Installation : LormeMexInstallation, ILormeMexInstallation
		{
			/// <summary>
			/// Static, so the registry entries and the uninstall calls all use the same id within
			/// one run.
			/// </summary>
			internal static readonly Guid Id = Guid.NewGuid();

			public Installation() : base("Tools Test Provider", "Tools Test", Id) { }

			/// <summary>
			/// The test provider declares no settings.
			/// </summary>
			public override string[] Settings() { return new string[0]; }
		}

		/// <summary>
		/// A file name from a fresh Guid in the temp folder, which no file is expected to have.
		/// </summary>
		static readonly string Missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dll");

		[Fact]
		public void UninstallProviderUnregistersItThroughTheInstallerItsAssemblyHolds()
		{
			Guid extension = Guid.NewGuid();
			using (var layout = new RegistryLayout())
			{
				// The provider entry names this test assembly, so uninstalling loads Installation
				// from it.
				layout.Provider(Installation.Id, "Tools Test Provider", "Tools Test", typeof(Installation).Assembly.FullName);
				layout.Extension(extension, Installation.Id, "Test Drive");
				new ProviderInstaller().UninstallProvider(Installation.Id.ToString());
				Assert.DoesNotContain(Installation.Id, LormeMexConfig.Providers());
				// Uninstalling also removes the provider's extension entries.
				Assert.Empty(RegistryLayout.Remaining(extension));
			}
		}

		[Fact]
		public void UninstallProviderWithoutExtensionsRemovesItAndAnUnknownIdChangesNothing()
		{
			using (var layout = new RegistryLayout())
			{
				layout.Provider(Installation.Id, "Tools Test Provider", "Tools Test", typeof(Installation).Assembly.FullName);
				RegistryLayout.NoExtensions();
				// An unknown id leaves the registered provider in place.
				new ProviderInstaller().UninstallProvider(Guid.NewGuid().ToString());
				Assert.Contains(Installation.Id, LormeMexConfig.Providers());
				new ProviderInstaller().UninstallProvider(Installation.Id.ToString());
				Assert.DoesNotContain(Installation.Id, LormeMexConfig.Providers());
			}
		}

		[Fact]
		public void InstallProviderFromFileRefusesMissingFiles()
		{
			string present = typeof(Installation).Assembly.Location;
			var installer = new ProviderInstaller();
			// Each argument is tested missing while the other exists, and the message names which
			// file was absent.
			Assert.Contains("Assembly File", Assert.Throws<IOException>(() => installer.InstallProviderFromFile(Missing, present)).Message);
			Assert.Contains("License File", Assert.Throws<IOException>(() => installer.InstallProviderFromFile(present, Missing)).Message);
		}

		[Fact]
		public void SetExtensionSettingNeedsAnAssemblyWithAnInstaller()
		{
			// Passes the assembly that defines ILormeMexInstallation instead of a provider
			// assembly that carries an installer type.
			Assert.Throws<NotSupportedException>(() => new ExtensionInstaller().SetExtensionSetting(typeof(ILormeMexInstallation).Assembly.Location, Guid.NewGuid().ToString(), "Bucket", "b"));
		}
	}
}
