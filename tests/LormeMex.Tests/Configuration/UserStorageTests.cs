/*
 * Tests UserStorage, which keeps an extension's settings as XML in LormeMex.Configuration's
 * per-user isolated store. Each test uses a fresh Guid and deletes that extension's file in a
 * finally block.
 */
using System;
using System.IO.IsolatedStorage;
using System.Security.Policy;
using System.Xml;
using LormeMex.Configuration;
using Xunit;

namespace LormeMex.Tests.Configuration
{
	public class UserStorageTests
	{
		/// <summary>
		/// Deletes the extension's file from LormeMex.Configuration's isolated store.
		/// </summary>
		internal static void DeleteSettingsFile(Guid id)
		{
			// The store is opened with the Configuration assembly's evidence, so it resolves to
			// the store UserStorage itself uses rather than the test assembly's.
			using (var store = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null, typeof(UserStorage).Assembly.Evidence, typeof(Url)))
				store.DeleteFile(RegistryLayout.Upper(id));
		}

		[Fact]
		public void TheDefaultDocumentHoldsTheVersionElement()
		{
			Assert.Equal("<?xml version=\"1.0\"?><LormeMex><V1.0 /></LormeMex>", ((XmlDocument)UserStorage.DefaultXmlDocument()).OuterXml);
		}

		[Fact]
		public void SettingsReadBackAsWrittenAndMissingNamesReadNull()
		{
			Guid id = Guid.NewGuid();
			var storage = new UserStorage(id);
			try
			{
				Assert.Null(storage["Bucket"]);
				storage["Bucket"] = "first";
				// Writing a name a second time replaces its value instead of adding another entry.
				storage["Bucket"] = "second";
				storage["Region"] = "eu";
				Assert.Equal("second", storage["Bucket"]);
				Assert.Equal("eu", storage["Region"]);
				Assert.Null(storage["not a name"]);
				// Values holding XML markup characters read back unchanged.
				storage["Folder"] = "Acme & Sons";
				Assert.Equal("Acme & Sons", storage["Folder"]);
				storage["Folder"] = "R&D <1>";
				Assert.Equal("R&D <1>", storage["Folder"]);
			}
			finally
			{
				// Reading made an empty file in LormeMex.Configuration's store.
				DeleteSettingsFile(id);
			}
		}

		[Fact]
		public void AShorterWriteReplacesALongerOne()
		{
			Guid id = Guid.NewGuid();
			var storage = new UserStorage(id);
			try
			{
				// Writing 400 bytes and then 3 must leave exactly 3. A write that only overwrote
				// in place would leave 397 stale zeros.
				storage.WriteStore(new byte[400]);
				byte[] shorter = { 1, 2, 3 };
				storage.WriteStore(shorter);
				Assert.Equal(shorter, storage.ReadStore());
			}
			finally
			{
				DeleteSettingsFile(id);
			}
		}
	}
}
