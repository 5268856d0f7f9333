using System;
using System.Collections.Generic;
using System.Configuration;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using LormeMex.Configuration;

namespace LormeMex.S3Provider
{
    /// <summary>
    /// The credentials dialog the host opens when ExtensionInitialize throws CredentialsException,
    /// and the service addresses and Amazon's bucket naming rules, shared by the provider and the
    /// bucket dialogs.
    /// </summary>
    [ComVisible(true), Guid("DD963A71-0227-4752-A311-6C8EEEE937D7")]
    public class LormeMexS3Credentials : System.Windows.Forms.Form, ILormeMexCredentials
    {
        private System.Windows.Forms.Label accessKeyIdLabel;
        private System.Windows.Forms.TextBox accessKeyIdTextBox;
        private System.Windows.Forms.Label secretAccessKeyLabel;
        private System.Windows.Forms.TextBox secretAccessKeyTextBox;
        private System.Windows.Forms.Label bucketLabel;
        private System.Windows.Forms.TextBox bucketTextBox;
        private System.Windows.Forms.Button browseButton;
        private System.Windows.Forms.CheckBox savePasswordCheckBox;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;

        /// <summary>
        /// Secret access keys given with Save password unchecked, kept by extension for the
        /// running process.
        /// </summary>
        static readonly Dictionary<Guid, string> _unsavedSecrets = new Dictionary<Guid, string>();

        public LormeMexS3Credentials()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.accessKeyIdLabel = new System.Windows.Forms.Label();
            this.accessKeyIdTextBox = new System.Windows.Forms.TextBox();
            this.secretAccessKeyLabel = new System.Windows.Forms.Label();
            this.secretAccessKeyTextBox = new System.Windows.Forms.TextBox();
            this.bucketLabel = new System.Windows.Forms.Label();
            this.bucketTextBox = new System.Windows.Forms.TextBox();
            this.browseButton = new System.Windows.Forms.Button();
            this.savePasswordCheckBox = new System.Windows.Forms.CheckBox();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // accessKeyIdLabel
            // 
            this.accessKeyIdLabel.AutoSize = true;
            this.accessKeyIdLabel.Location = new System.Drawing.Point( 12, 15 );
            this.accessKeyIdLabel.Name = "accessKeyIdLabel";
            this.accessKeyIdLabel.TabIndex = 0;
            this.accessKeyIdLabel.Text = "&Access Key ID:";
            // 
            // accessKeyIdTextBox
            // 
            this.accessKeyIdTextBox.Location = new System.Drawing.Point( 121, 12 );
            this.accessKeyIdTextBox.Name = "accessKeyIdTextBox";
            this.accessKeyIdTextBox.Size = new System.Drawing.Size( 256, 20 );
            this.accessKeyIdTextBox.TabIndex = 1;
            // 
            // secretAccessKeyLabel
            // 
            this.secretAccessKeyLabel.AutoSize = true;
            this.secretAccessKeyLabel.Location = new System.Drawing.Point( 12, 41 );
            this.secretAccessKeyLabel.Name = "secretAccessKeyLabel";
            this.secretAccessKeyLabel.TabIndex = 2;
            this.secretAccessKeyLabel.Text = "&Secret Access Key:";
            // 
            // secretAccessKeyTextBox
            // 
            this.secretAccessKeyTextBox.Location = new System.Drawing.Point( 121, 38 );
            this.secretAccessKeyTextBox.Name = "secretAccessKeyTextBox";
            this.secretAccessKeyTextBox.Size = new System.Drawing.Size( 256, 20 );
            this.secretAccessKeyTextBox.TabIndex = 3;
            this.secretAccessKeyTextBox.UseSystemPasswordChar = true;
            // 
            // bucketLabel
            // 
            this.bucketLabel.AutoSize = true;
            this.bucketLabel.Location = new System.Drawing.Point( 12, 67 );
            this.bucketLabel.Name = "bucketLabel";
            this.bucketLabel.TabIndex = 4;
            this.bucketLabel.Text = "B&ucket:";
            // 
            // bucketTextBox
            // 
            this.bucketTextBox.Location = new System.Drawing.Point( 121, 64 );
            this.bucketTextBox.Name = "bucketTextBox";
            this.bucketTextBox.Size = new System.Drawing.Size( 175, 20 );
            this.bucketTextBox.TabIndex = 5;
            // 
            // browseButton
            // 
            this.browseButton.Location = new System.Drawing.Point( 302, 62 );
            this.browseButton.Name = "browseButton";
            this.browseButton.Size = new System.Drawing.Size( 75, 23 );
            this.browseButton.TabIndex = 6;
            this.browseButton.Text = "&Browse...";
            this.browseButton.UseVisualStyleBackColor = true;
            this.browseButton.Click += new System.EventHandler( this.browseButton_Click );
            // 
            // savePasswordCheckBox
            // 
            this.savePasswordCheckBox.AutoSize = true;
            this.savePasswordCheckBox.Location = new System.Drawing.Point( 121, 90 );
            this.savePasswordCheckBox.Name = "savePasswordCheckBox";
            this.savePasswordCheckBox.TabIndex = 7;
            this.savePasswordCheckBox.Text = "Save &password";
            this.savePasswordCheckBox.UseVisualStyleBackColor = true;
            // 
            // okButton
            // 
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point( 221, 116 );
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size( 75, 23 );
            this.okButton.TabIndex = 8;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point( 302, 116 );
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size( 75, 23 );
            this.cancelButton.TabIndex = 9;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // LormeMexS3Credentials
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size( 389, 151 );
            this.Controls.Add( this.accessKeyIdLabel );
            this.Controls.Add( this.accessKeyIdTextBox );
            this.Controls.Add( this.secretAccessKeyLabel );
            this.Controls.Add( this.secretAccessKeyTextBox );
            this.Controls.Add( this.bucketLabel );
            this.Controls.Add( this.bucketTextBox );
            this.Controls.Add( this.browseButton );
            this.Controls.Add( this.savePasswordCheckBox );
            this.Controls.Add( this.okButton );
            this.Controls.Add( this.cancelButton );
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LormeMexS3Credentials";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Amazon S3 Credentials";
            this.TopMost = true;
            this.ResumeLayout( false );
            this.PerformLayout();

        }

        /// <summary>
        /// Fills the dialog from the extension's settings and shows it modally. OK stores the
        /// settings through the extension's installer, the secret only when Save password is
        /// checked; Cancel, or settings the store refuses, end in a CredentialsException.
        /// </summary>
        public void CredentialsInitialize( Guid extension )
        {
            // Settings are read and written through the installer registered for this extension.
            ILormeMexInstallation installer = LormeMexInstaller.GetInstallerFromExtensionId( extension );
            accessKeyIdTextBox.Text = installer.GetExtensionSetting( extension, "accessKeyId" );
            // The stored secret wins, else the one kept for this process, so a secret given
            // without Save password reappears when the dialog opens again in the same process.
            secretAccessKeyTextBox.Text = SecretAccessKey( installer, extension );
            bucketTextBox.Text = installer.GetExtensionSetting( extension, "bucket" );
            // Written back with bool.ToString, so "True" checks the box; a missing or any other
            // value leaves it unchecked.
            savePasswordCheckBox.Checked = installer.GetExtensionSetting( extension, "savePassword" ) == Boolean.TrueString;

            // Cancel, Escape and closing the window all return something other than OK.
            if( this.ShowDialog() != DialogResult.OK )
            {
                throw new CredentialsException( "No Amazon S3 credentials were given." );
            }

            // Kept before the store is touched, so the secret stays usable in this process even
            // when the writes below fail.
            if( !savePasswordCheckBox.Checked )
            {
                _unsavedSecrets[extension] = secretAccessKeyTextBox.Text;
            }

            try
            {
                installer.SetExtensionSetting( extension, "accessKeyId", accessKeyIdTextBox.Text );
                // An empty stored secret sends SecretAccessKey to the process-kept one. It also
                // clears any secret saved earlier.
                installer.SetExtensionSetting( extension, "secretAccessKey", savePasswordCheckBox.Checked ? secretAccessKeyTextBox.Text : String.Empty );
                installer.SetExtensionSetting( extension, "bucket", bucketTextBox.Text );
                installer.SetExtensionSetting( extension, "savePassword", savePasswordCheckBox.Checked.ToString() );
            }
            catch( Exception e )
            {
                // Only the message survives, so the host sees any store failure as a credentials
                // failure.
                throw new CredentialsException( e.Message );
            }
        }

        /// <summary>
        /// The extension's stored secret access key, else the one kept for this process.
        /// </summary>
        internal static string SecretAccessKey( ILormeMexInstallation installer, Guid extension )
        {
            string secret = installer.GetExtensionSetting( extension, "secretAccessKey" );
            // Null and empty both count as not stored.
            if( String.IsNullOrEmpty( secret ) )
            {
                // TryGetValue leaves secret null when nothing was kept, so the result is null when
                // neither source has a key.
                _unsavedSecrets.TryGetValue( extension, out secret );
            }
            return secret;
        }

        private void browseButton_Click( object sender, EventArgs e )
        {
            // Uses the keys as typed, not the stored ones, so a bucket can be picked before OK is
            // pressed.
            BrowseBucketForm form = new BrowseBucketForm( accessKeyIdTextBox.Text, secretAccessKeyTextBox.Text );
            if( form.ShowDialog( this ) == DialogResult.OK )
            {
                // Cancel in the browse dialog keeps whatever was typed.
                bucketTextBox.Text = form.Bucket;
            }
        }

        /// <summary>
        /// The service root: the running program's appSettings "AmazonUrl", else Amazon's own.
        /// </summary>
        internal static string AmazonUrl
        {
            // The value must end in "/" because AmazonBucketUrl appends the bucket straight after
            // it.
            get { return ConfigurationManager.AppSettings["AmazonUrl"] ?? "https://s3.amazonaws.com/"; }
        }

        /// <summary>
        /// A bucket's root, path style: "{AmazonUrl}{bucket}/".
        /// </summary>
        internal static string AmazonBucketUrl(string bucket)
        {
            return string.Format("{0}{1}/", AmazonUrl, bucket);
        }

        /// <summary>
        /// A name must start with a lower-case letter or a digit.
        /// </summary>
        internal static readonly Regex validateStart = new Regex("^[a-z0-9]");

        /// <summary>
        /// A name must not be an IP address such as 192.168.5.4.
        /// </summary>
        internal static readonly Regex invalidateIPAddress = new Regex(@"^\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}$");

        /// <summary>
        /// A name must not end in a dash.
        /// </summary>
        internal static readonly Regex validateEnd = new Regex("[^-]$");

        /// <summary>
        /// Labels separated by single dots, each of lower-case letters, digits and dashes, neither
        /// starting nor ending with a dash.
        /// </summary>
        static readonly Regex validateLabels = new Regex(@"^[a-z0-9](-*[a-z0-9])*(\.[a-z0-9](-*[a-z0-9])*)*$");

        /// <summary>
        /// Amazon's bucket naming rules: 3 to 63 characters, dot-separated labels of lower-case
        /// letters, digits and dashes that start and end with a letter or digit, and not an IP
        /// address.
        /// </summary>
        internal static bool IsValidBucketName(string bucketName)
        {
            return bucketName != null
                && bucketName.Length >= 3 && bucketName.Length <= 63
                && validateLabels.IsMatch(bucketName)
                && !invalidateIPAddress.IsMatch(bucketName);
        }
    }
}
