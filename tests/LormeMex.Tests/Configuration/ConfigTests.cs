/*
 * Checks LormeMexConfig against registry values that RegistryLayout sets up. Audit and the
 * ApplicationId (the product key's default value) live under LocalMachine, Company and Username
 * under CurrentUser, and the providers and extensions are the registered Guids. Each test works
 * inside a using block, so the layout is disposed when the test ends.
 */
using System;
using LormeMex.Configuration;
using Microsoft.Win32;
using Xunit;

namespace LormeMex.Tests.Configuration
{
	public class ConfigTests
	{
		static readonly string Product = RegistryLayout.Product;

		[Fact]
		public void AuditIsOnUnlessTheMachineValueIsZero()
		{
			using (var layout = new RegistryLayout())
			{
				// Null leaves no Audit value, and a missing value must read as on.
				layout.Value(Registry.LocalMachine, Product, "Audit", null);
				Assert.True(LormeMexConfig.AuditOn);
				LormeMexConfig.AuditOn = false;
				// Setting false stores the string "0", and setting true stores "1". Only "0" is
				// expected to read as off.
				Assert.Equal("0", RegistryLayout.Get(Registry.LocalMachine, Product, "Audit"));
				Assert.False(LormeMexConfig.AuditOn);
				LormeMexConfig.AuditOn = true;
				Assert.Equal("1", RegistryLayout.Get(Registry.LocalMachine, Product, "Audit"));
				Assert.True(LormeMexConfig.AuditOn);
			}
		}

		[Fact]
		public void CompanyAndUserNameAreUserValuesEmptyWhenMissing()
		{
			using (var layout = new RegistryLayout())
			{
				layout.Value(Registry.CurrentUser, Product, "Company", null);
				layout.Value(Registry.CurrentUser, Product, "Username", null);
				// Missing values read as an empty string, not null.
				Assert.Equal(string.Empty, LormeMexConfig.Company);
				Assert.Equal(string.Empty, LormeMexConfig.UserName);
				LormeMexConfig.Company = "Contoso";
				LormeMexConfig.UserName = "alice";
				Assert.Equal("Contoso", RegistryLayout.Get(Registry.CurrentUser, Product, "Company"));
				Assert.Equal("alice", RegistryLayout.Get(Registry.CurrentUser, Product, "Username"));
				Assert.Equal("Contoso", LormeMexConfig.Company);
				Assert.Equal("alice", LormeMexConfig.UserName);
			}
		}

		[Fact]
		public void ApplicationIdIsTheMachineKeysDefaultValueAndRequired()
		{
			Guid id = Guid.NewGuid();
			using (var layout = new RegistryLayout())
			{
				// The Guid is stored in the key's unnamed default value in the braced "B" format.
				layout.Value(Registry.LocalMachine, Product, string.Empty, id.ToString("B"));
				Assert.Equal(id, LormeMexConfig.ApplicationId);
				layout.Value(Registry.LocalMachine, Product, string.Empty, null);
				// Once the value is removed, reading ApplicationId throws instead of returning
				// Guid.Empty.
				Assert.Throws<InvalidOperationException>(() => LormeMexConfig.ApplicationId);
			}
		}

		[Fact]
		public void ProvidersAndExtensionsAreTheRegisteredGuids()
		{
			Guid provider = Guid.NewGuid(), extension = Guid.NewGuid();
			using (var layout = new RegistryLayout())
			{
				// The extension is registered against the provider just added, and both are
				// expected in their lists.
				layout.Provider(provider, "Test Provider", "Test", string.Empty);
				layout.Extension(extension, provider, "Test Drive");
				Assert.Contains(provider, LormeMexConfig.Providers());
				Assert.Contains(extension, LormeMexConfig.Extensions());
			}
		}
	}
}
