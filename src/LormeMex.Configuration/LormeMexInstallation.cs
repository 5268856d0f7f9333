/*
 * Provides a base for provider installers and a per-extension settings store. The installer base
 * holds a provider's name, short name, id and credentials id, and forwards registration of the
 * provider and its extensions to LormeMexInstaller. UserStorage keeps each extension's settings as
 * an XML document in the user's isolated storage, encrypted with LormeMexCrypto's container-key
 * form. The document is loaded lazily on first access. The indexer edits it in memory, and only
 * Save writes it back.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;

namespace LormeMex.Configuration {
    public abstract class LormeMexInstallation {
        private string _providerName = string.Empty;
        private string _providerShortName = string.Empty;
        private Guid _providerId = Guid.Empty;
        private Guid _credentials = Guid.Empty;

        /// <summary>
        /// Name and provider id must be non-empty; the short name and credentials id are accepted
        /// as given, including empty.
        /// </summary>
        protected LormeMexInstallation(string providerName, string providerShortName, Guid providerId, Guid credentialsId) {
            if (string.IsNullOrEmpty(providerName)) {
                throw new ArgumentException("Provider name can't be blank", "providerName");
            }
            if (providerId == Guid.Empty) {
                throw new ArgumentException("Provider Id can't be blank", "providerId");
            }
            _providerName = providerName;
            _providerShortName = providerShortName;
            _providerId = providerId;
            _credentials = credentialsId;
        }

        /// <summary>
        /// Registers with Guid.Empty as the credentials id.
        /// </summary>
        protected LormeMexInstallation(string providerName, string providerShortName, Guid providerId) :
            this(providerName, providerShortName, providerId, Guid.Empty) { }

        public abstract string[] Settings();

        public string ProviderName {
            get { return _providerName; }
        }

        public Guid CredentialsId {
            get { return _credentials; }
        }

        public Guid ProviderGuid {
            get { return _providerId; }
        }

        /// <summary>
        /// GetCallingAssembly yields the assembly whose code called this method, and its full name
        /// is what gets registered. An override in another assembly that calls the base method
        /// therefore registers its own assembly.
        /// </summary>
        public virtual void RegisterProvider(string license) {
            Assembly assembly = Assembly.GetCallingAssembly();
            LormeMexInstaller.RegisterProvider(_providerName, _providerShortName, assembly.FullName, _providerId, _credentials, license);
        }

        public virtual void UnregisterProvider() {
            LormeMexInstaller.UnregisterProvider(_providerId);
        }

        public virtual void RegisterExtension(string extensionName, Guid extension) {
            LormeMexInstaller.RegisterExtension(_providerName, extensionName, extension, _providerId);
        }

        public virtual void UnregisterExtension(Guid extensionId) {
            LormeMexInstaller.UnregisterExtension(extensionId);
        }

        /// <summary>
        /// Each call opens a new UserStorage and so reloads from the store; it returns null when
        /// the setting is absent.
        /// </summary>
        public string GetExtensionSetting(Guid extensionId, string name) {
            UserStorage _storage = new UserStorage(extensionId);
            return _storage[name];
        }

        /// <summary>
        /// Loads the whole document, changes one value, then re-encrypts and rewrites the entire
        /// store file for that extension.
        /// </summary>
        public void SetExtensionSetting(Guid extensionId, string name, string value) {
            UserStorage _storage = new UserStorage(extensionId);
            _storage[name] = value;
            _storage.Save();
        }

        public virtual string ExtensionGetName(Guid extensionId) {
            return LormeMexInstaller.ExtensionGetName(extensionId);
        }

        public virtual void ExtensionSetName(Guid extensionId, string name) {
            LormeMexInstaller.ExtensionSetName(extensionId, name);
        }
    }

    /// <summary>
    /// One instance per extension id. The file is named by the id and lives in the isolated store
    /// of the current user and assembly.
    /// </summary>
    public class UserStorage {
        Guid _extensionId;
        IXPathNavigable _IXPathNavigable;

        public UserStorage(Guid extensionId) {
            if(extensionId == Guid.Empty) {
                throw new ArgumentException("Extension identity can not be empty.", "extensionId");
            }

            _extensionId = extensionId;
        }

        protected string FileName {
            get { return _extensionId.ToString().ToUpper(CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// OpenOrCreate creates a missing file empty, and an empty file returns null so the caller
        /// falls back to DefaultXmlDocument.
        /// </summary>
        public byte[] ReadStore() {
			using(IsolatedStorageFile _file = IsolatedStorageFile.GetUserStoreForAssembly()) {
#pragma warning disable 6034
                using(IsolatedStorageFileStream _stream = new IsolatedStorageFileStream(FileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, _file)) {
                    if(_stream.Length == 0) {
                        return null;
                    }

                    byte[] result = new byte[_stream.Length];
                    _stream.Read(result, 0, result.Length);
                    return result;
                }
#pragma warning restore 6034
            }
        }

        /// <summary>
        /// FileMode.Create truncates, so the file holds only the latest data.
        /// </summary>
        public void WriteStore(byte[] data) {
			using(IsolatedStorageFile _file = IsolatedStorageFile.GetUserStoreForAssembly()) {
#pragma warning disable 6034
                using(IsolatedStorageFileStream _stream = new IsolatedStorageFileStream(FileName, FileMode.Create, FileAccess.ReadWrite, _file)) {
                    _stream.Write(data, 0, data.Length);
                }
#pragma warning restore 6034
            }
        }

        protected XPathNavigator RootNavigator {
            get { return IXPathNavigable.CreateNavigator(); }
        }

        /// <summary>
        /// Caches the document after the first read, so later edits stay in memory until Save. The
        /// document is decrypted with the container key.
        /// </summary>
        protected IXPathNavigable IXPathNavigable {
            get {
                if(_IXPathNavigable == null) {
                    byte[] stored = ReadStore();
                    if(stored == null) {
                        _IXPathNavigable = DefaultXmlDocument();
                    } else {
                        _IXPathNavigable = LormeMexCrypto.DecryptXmlDocument(stored);
                    }
                }
                return _IXPathNavigable;
            }
        }

        /// <summary>
        /// Produces &lt;LormeMex&gt;&lt;V1.0/&gt;&lt;/LormeMex&gt; under an XML declaration; every
        /// setting lives as a child element of V1.0.
        /// </summary>
        public static IXPathNavigable DefaultXmlDocument() {
            XmlDocument doc = new XmlDocument();
            XmlDeclaration declaration = doc.CreateXmlDeclaration("1.0", null, null);
            doc.AppendChild(declaration);
            XmlElement root = doc.CreateElement("LormeMex");
            doc.AppendChild(root);
            XmlElement version1 = doc.CreateElement("V1.0");
            root.AppendChild(version1);
            return doc;
        }

        protected XPathNavigator Version {
            get { return RootNavigator.SelectSingleNode("/LormeMex/V1.0"); }
        }

        /// <summary>
        /// Get returns null both when no element matches and when the name makes an invalid XPath.
        /// Set replaces the text of the first matching element or appends a new child of V1.0.
        /// </summary>
        public string this[string name] {
            get {
                XPathNavigator node = null;
                string path = ItemPath(name);
                try {
                    node = RootNavigator.SelectSingleNode(path);
                    if (node == null) {
                        return null;
                    }
                } catch (XPathException) {
                    return null;
                }

                return node.Value;
            }

            set {
                XPathNavigator node = null;
                string path = ItemPath(name);
                try {
                    node = RootNavigator.SelectSingleNode(path);
                    if(node == null) {
                        Version.AppendChildElement(null, name, null, value);
                    } else {
                        node.SetValue(value);
                    }
                } 
                catch(XPathException) {
                    // A name that cannot form a valid path is still appended as a new element.
                    Version.AppendChildElement(null, name, null, value);
                }
            }
        }

        static string ItemPath(string name) {
            return string.Format(CultureInfo.InvariantCulture, "/LormeMex/V1.0/{0}", name);
        }

        /// <summary>
        /// Encrypts the whole cached document, loading the default if nothing was read yet, and
        /// overwrites the store file.
        /// </summary>
        public void Save() {
            WriteStore(LormeMexCrypto.EncryptXmlDocument(IXPathNavigable));
        }
    }
}
