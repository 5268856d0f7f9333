namespace LormeMex
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// <para>Provides registration and configuration of a provider
	/// and its extensions.</para>
	/// </summary>
	/// <remarks>
	/// <para>All methods on this interface are mandatory.</para>
	/// </remarks>
	[ComVisible(true)]
	public interface ILormeMexInstallation
	{
		/// <summary>
		/// <para>Returns the GUID to uniquely identify this provider.</para>
		/// </summary>
		Guid ProviderGuid { get; }

		/// <summary>
		/// <para>Registers the specified provider for use by all users.</para>
		/// </summary>
		/// <param name="license">The license code.</param>
		/// <remarks>Use of this method requires administrator level access.</remarks>
		void RegisterProvider(string license);

		/// <summary>
		/// <para>Completely unregisters the current provider.
		/// By completly I mean that ALL users will be affected 
		/// and a restart of the application/machine/directory 
		/// ( as is the case with File Systems ) must occur
		/// before the total effect is registered to the system</para>
		/// </summary>
		/// <remarks>Use of this method requires administrator level access.</remarks>
		void UnregisterProvider();

		/// <summary>
		/// <para>Registers the provider extension in the configuration of the system.</para>
		/// </summary>
		/// <param name="extensionName">The name of the extension to display.</param>
		/// <param name="extensionId">A GUID which identifies this extension.</param>
		/// <remarks>Use of this method requires administrator level access.</remarks>
		void RegisterExtension(String extensionName, Guid extensionId);

		/// <summary>
		/// <para>Unregisters a provider extension.</para>
		/// </summary>
		/// <param name="extensionId">The GUID of the extension to unregister.</param>
		/// <remarks>Use of this method requires administrator level access.</remarks>
		void UnregisterExtension(Guid extensionId);

		/// <summary>
		/// <para>Returns a list of the configuration settings.</para>
		/// </summary>
		/// <returns>An array of strings containing the settings in this form:
		/// GUID;Name;Value.
		/// 
		/// The first element refers to the extension register/unregister functions.  That is,
		/// every extension is a setting, which can be read just like any other setting,
		/// hence you can look in both by refenecing the same thing, and all values are different
		/// in the GUID part ( which should be a filename char/directory char allowed char only ).
		/// 
		/// Every setting and extension is stored in the registry.
		/// </returns>
		string[] Settings();

		/// <summary>
		/// <para>Changes a provider setting.</para>
		/// </summary>
		/// <param name="extensionId">The GUID of the extension.</param>
		/// <param name="name">The name of the setting.</param>
		/// <param name="value">The value of the setting.</param>
		void SetExtensionSetting(Guid extensionId, String name, String value);

		/// <summary>
		/// <para>Returns a provider setting.</para>
		/// </summary>
		/// <param name="extensionId">The GUID of the extension.</param>
		/// <param name="name">The name of the setting.</param>
		/// <returns>The value of the setting.</returns>
		String GetExtensionSetting(Guid extensionId, String name);

		/// <summary>
		/// <para>Returns the friendly name of the specified extension.</para>
		/// </summary>
		/// <param name="extensionId">The GUID of the extension.</param>
		/// <returns>The friendly name.</returns>
		String ExtensionGetName(Guid extensionId);

		/// <summary>
		/// <para>Changes the friendly name of the specified extension.</para>
		/// </summary>
		/// <param name="extensionId">The GUID of the extension.</param>
		/// <param name="name">The new friendly name.</param>
		void ExtensionSetName(Guid extensionId, String name);
	}
}
