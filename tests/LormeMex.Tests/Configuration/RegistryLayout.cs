using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LormeMex.Configuration;
using Microsoft.Win32;

namespace LormeMex.Tests.Configuration
{
	/// <summary>
	/// Writes the registry layout the product's install, RegisterProvider and RegisterExtension leave,
	/// and on Dispose puts back the values it replaced and deletes the keys it created.
	/// </summary>
	internal sealed class RegistryLayout : IDisposable
	{
		internal static readonly string Product = LormeMexInstaller.RegistryKey;
		internal const string Shell = @"Software\Microsoft\Windows\CurrentVersion\";
		readonly Stack<Action> _undo = new Stack<Action>();

		/// <summary>
		/// Opens the key, creating it; the first missing key on its path is deleted on Dispose.
		/// </summary>
		internal RegistryKey Key(RegistryKey hive, string path)
		{
			string[] parts = path.Split('\\');
			for (int i = 1; i <= parts.Length; i++)
			{
				string prefix = string.Join("\\", parts, 0, i);
				using (RegistryKey key = hive.OpenSubKey(prefix))
				{
					if (key == null)
					{
						_undo.Push(() => hive.DeleteSubKeyTree(prefix, false));
						break;
					}
				}
			}
			return hive.CreateSubKey(path);
		}

		/// <summary>
		/// Sets a value, or deletes it when null; the old value comes back on Dispose.
		/// </summary>
		internal void Value(RegistryKey hive, string path, string name, object value)
		{
			using (RegistryKey key = Key(hive, path))
			{
				object old = key.GetValue(name);
				Set(key, name, value);
				_undo.Push(() => { using (RegistryKey k = hive.OpenSubKey(path, true)) if (k != null) Set(k, name, old); });
			}
		}

		static void Set(RegistryKey key, string name, object value)
		{
			if (value == null)
				key.DeleteValue(name, false);
			else
				key.SetValue(name, value);
		}

		internal static object Get(RegistryKey hive, string path, string name)
		{
			using (RegistryKey key = hive.OpenSubKey(path))
				return key == null ? null : key.GetValue(name);
		}

		internal static string Upper(Guid id)
		{
			return id.ToString().ToUpper(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// A provider key as RegisterProvider writes it; null names are left out.
		/// </summary>
		internal void Provider(Guid id, string name, string shortName, string assembly)
		{
			string path = Product + @"\Providers\" + Upper(id);
			Value(Registry.LocalMachine, path, "Assembly", assembly);
			Value(Registry.LocalMachine, path, "Provider", "{" + Upper(id) + "}");
			if (name != null)
				Value(Registry.LocalMachine, path, string.Empty, name);
			if (shortName != null)
				Value(Registry.LocalMachine, path, "ShortName", shortName);
		}

		/// <summary>
		/// An extension's entries as RegisterExtension writes them, with the keys Windows always has.
		/// </summary>
		internal void Extension(Guid id, Guid provider, string name)
		{
			string braced = "{" + Upper(id) + "}";
			Value(Registry.ClassesRoot, @"CLSID\" + braced, string.Empty, name);
			Value(Registry.ClassesRoot, @"CLSID\" + braced + @"\LormeMexProvider", string.Empty, "{" + Upper(provider) + "}");
			foreach (Tuple<string, string> entry in Entries(id).Skip(1))
				Value(Registry.CurrentUser, entry.Item1, entry.Item2, entry.Item1.EndsWith("Cached") ? (object)1 : name);
			Value(Registry.CurrentUser, Product + @"\Extensions\" + Upper(id), "Provider", Upper(provider));
		}

		/// <summary>
		/// Key and value names of the extension's entries: CLSID under HKCR, the rest under HKCU.
		/// </summary>
		static IEnumerable<Tuple<string, string>> Entries(Guid id)
		{
			string braced = "{" + Upper(id) + "}";
			yield return Tuple.Create(@"CLSID\" + braced, string.Empty);
			yield return Tuple.Create(Shell + @"Shell Extensions\Approved", braced);
			yield return Tuple.Create(Shell + @"Shell Extensions\Cached", braced + " {000214E6-0000-0000-C000-000000000046} 0x401");
			yield return Tuple.Create(Shell + @"Shell Extensions\Cached", braced + " {000214E8-0000-0000-C000-000000000046} 0x401");
			yield return Tuple.Create(Shell + @"Explorer\MyComputer\Namespace\" + braced, string.Empty);
			yield return Tuple.Create(Product + @"\Extensions\" + Upper(id), "Provider");
		}

		/// <summary>
		/// Leaves the user without the Extensions key, as before any extension was added; refuses when it holds one.
		/// </summary>
		internal static void NoExtensions()
		{
			Registry.CurrentUser.DeleteSubKey(Product + @"\Extensions", false);
		}

		/// <summary>
		/// The extension's entries still in the registry.
		/// </summary>
		internal static List<string> Remaining(Guid id)
		{
			return Entries(id).Where((e, i) => Get(i == 0 ? Registry.ClassesRoot : Registry.CurrentUser, e.Item1, e.Item2) != null)
				.Select(e => e.Item1 + " " + e.Item2).ToList();
		}

		public void Dispose()
		{
			while (_undo.Count > 0)
				_undo.Pop()();
		}
	}
}
