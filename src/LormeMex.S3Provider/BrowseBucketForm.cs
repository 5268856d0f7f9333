/*
 * Shows a dialog listing the account's S3 buckets and lets the user pick one or create one. On
 * load it sends a signed GET to the service root, parses the bucket list from the XML reply, and
 * for each bucket sends a second signed GET for its region. Both requests retry with exponentially
 * growing waits. The access keys held by the form sign every request through
 * AddAuthorizationHeader. Choosing a row with OK or a double-click stores its name in Bucket and
 * closes with DialogResult.OK, which the caller checks before reading Bucket.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;

namespace LormeMex.S3Provider
{
    public class BrowseBucketForm : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button newBucketButton;
        private ListView bucketListView;
        private ColumnHeader nameColumnHeader;
        private ColumnHeader dateColumnHeader;
        private ColumnHeader locationColumnHeader;

        protected override void Dispose( bool disposing )
        {
            if( disposing && components != null )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Lays out the controls and wires every event handler. AcceptButton makes Enter act as OK,
        /// and CancelButton makes Esc act as Cancel. The new-bucket button has no DialogResult, so
        /// clicking it never closes this dialog.
        /// </summary>
        private void InitializeComponent()
        {
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.newBucketButton = new System.Windows.Forms.Button();
            this.bucketListView = new System.Windows.Forms.ListView();
            this.nameColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.dateColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.locationColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point( 223, 218 );
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size( 75, 23 );
            this.okButton.TabIndex = 1;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler( this.okButton_Click );
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point( 302, 218 );
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size( 75, 23 );
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler( this.cancelButton_Click );
            // 
            // newBucketButton
            // 
            this.newBucketButton.Location = new System.Drawing.Point( 113, 218 );
            this.newBucketButton.Name = "newBucketButton";
            this.newBucketButton.Size = new System.Drawing.Size( 104, 23 );
            this.newBucketButton.TabIndex = 3;
            this.newBucketButton.Text = "&New Bucket...";
            this.newBucketButton.UseVisualStyleBackColor = true;
            this.newBucketButton.Click += new System.EventHandler( this.newBucketButton_Click );
            // 
            // bucketListView
            // 
            this.bucketListView.Columns.AddRange( new System.Windows.Forms.ColumnHeader[] {
            this.nameColumnHeader,
            this.dateColumnHeader,
            this.locationColumnHeader} );
            this.bucketListView.Dock = System.Windows.Forms.DockStyle.Top;
            this.bucketListView.FullRowSelect = true;
            this.bucketListView.Location = new System.Drawing.Point( 10, 10 );
            this.bucketListView.MultiSelect = false;
            this.bucketListView.Name = "bucketListView";
            this.bucketListView.Size = new System.Drawing.Size( 367, 202 );
            this.bucketListView.TabIndex = 4;
            this.bucketListView.UseCompatibleStateImageBehavior = false;
            this.bucketListView.View = System.Windows.Forms.View.Details;
            this.bucketListView.SelectedIndexChanged += new System.EventHandler( this.bucketListView_SelectedIndexChanged );
            this.bucketListView.DoubleClick += new System.EventHandler( this.bucketListView_DoubleClick );
            // 
            // nameColumnHeader
            // 
            this.nameColumnHeader.Text = "Name";
            this.nameColumnHeader.Width = 124;
            // 
            // dateColumnHeader
            // 
            this.dateColumnHeader.Text = "Date";
            this.dateColumnHeader.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // locationColumnHeader
            // 
            this.locationColumnHeader.Text = "Location";
            // 
            // BrowseBucketForm
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size( 387, 248 );
            this.Controls.Add( this.bucketListView );
            this.Controls.Add( this.newBucketButton );
            this.Controls.Add( this.cancelButton );
            this.Controls.Add( this.okButton );
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BrowseBucketForm";
            this.Padding = new System.Windows.Forms.Padding( 10 );
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Browse Buckets";
            this.TopMost = true;
            this.Load += new System.EventHandler( this.BrowseBucketForm_Load );
            this.ResumeLayout( false );

        }

        /// <summary>
        /// Set only by the constructor; it signs requests and is passed on to NewBucketForm.
        /// </summary>
        private String AccessKeyId {
            get; set;
        }

        private String SecretAccessKey {
            get; set;
        }

        /// <summary>
        /// Null until OK or a double-click stores the selected row's Tag here.
        /// </summary>
        public String Bucket {
            get; set;
        }

        /// <summary>
        /// Keys are kept for signing every request and for passing on to NewBucketForm.
        /// </summary>
        public BrowseBucketForm(string accessKeyId, string secretAccessKey)
        {
            AccessKeyId = accessKeyId;
            SecretAccessKey = secretAccessKey;

            // The keys are first used in the Load handler, which runs only once the form is shown,
            // after both are set.
            InitializeComponent();
        }

        /// <summary>
        /// Adds the date and Authorization headers to a request that has not been sent yet, so call
        /// it after all other headers are set. The list request passes a null query and the
        /// location request passes a "location" parameter. Call it once per request, because Add
        /// appends to any existing Authorization value.
        /// </summary>
        private void AddAuthorizationHeader( WebRequest request, string bucket, string key , SortedList query )
        {
            WebHeaderCollection headers = request.Headers;
            // The date header is added only when absent, so a date set earlier is kept. It must
            // exist before the canonical string is built, because that string is made from the
            // request's headers.
            if (headers[AmazonUtility.ALTERNATIVE_DATE_HEADER] == null)
            {
                headers.Add(AmazonUtility.ALTERNATIVE_DATE_HEADER, AmazonUtility.GetHttpDate());
            }

            string canonicalString = AmazonUtility.MakeCanonicalString( bucket, key, query, request );
            // Signs the canonical string with the secret key; the result becomes the signature
            // part of the header.
            string encodedCanonical = AmazonUtility.Encode( this.SecretAccessKey, canonicalString, false );
            // The header value takes the form "AWS <access key id>:<signature>".
            headers.Add( "Authorization", "AWS " + this.AccessKeyId + ":" + encodedCanonical );
        }

        private void BrowseBucketForm_Load( object sender, EventArgs e )
        {
            this.LoadBucketListView();
            // OK stays disabled until a bucket is selected.
            this.SetControlStates();
        }

        /// <summary>
        /// Fills the list view from the service. The list is cleared once, before the retry loop,
        /// and each attempt builds a new request. Success leaves the loop through break after every
        /// bucket has been added.
        /// </summary>
        private void LoadBucketListView()
        {
            Int32 retries = 0;
            this.Cursor = Cursors.WaitCursor;
            bucketListView.Items.Clear();
            while( true )
            {
                HttpWebResponse response = null;
                try
                {
                    // Counts attempts, so it is 1 during the first attempt.
                    retries++;

                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create( LormeMexS3Credentials.AmazonUrl );
                    request.Method = "GET";

                    // An empty bucket and key with no query address the service root, which lists
                    // every bucket of the account.
                    AddAuthorizationHeader(request, string.Empty, string.Empty, null );

                    response = (HttpWebResponse)request.GetResponse();
                    XmlTextReader xmlReader = new XmlTextReader( response.GetResponseStream() );
                    // A null resolver stops the parser from fetching any external resource named
                    // in the reply.
                    xmlReader.XmlResolver = null;
                    XPathNavigator navigator = new XPathDocument( xmlReader ).CreateNavigator();
                    XmlNamespaceManager manager = new XmlNamespaceManager( navigator.NameTable );
                    // Bucket elements live in this namespace; without the "s3" prefix bound here
                    // the XPath below matches nothing.
                    manager.AddNamespace( "s3", "http://s3.amazonaws.com/doc/2006-03-01/" );

                    foreach( XPathNavigator node in navigator.Select( "//s3:ListAllMyBucketsResult/s3:Buckets/s3:Bucket", manager ) )
                    {
                        XPathNavigator nameNode = node.SelectSingleNode( "s3:Name", manager );
                        XPathNavigator creationDateNode = node.SelectSingleNode( "s3:CreationDate", manager );
                        // A date that cannot be parsed raises FormatException, which the general
                        // catch below rethrows without retrying.
                        DateTime creationDate = DateTime.Parse( creationDateNode.Value );
                        ListViewItem item = new ListViewItem( nameNode.Value );
                        // Tag holds the bucket name that OK, double-click and the new-bucket
                        // selection read back.
                        item.Tag = nameNode.Value;

                        item.SubItems.Add( creationDate.ToShortDateString() );

                        // Each bucket costs one more signed request, with its own retry loop.
                        item.SubItems.Add( GetBucketLocation( nameNode.Value ) );

                        bucketListView.Items.Add( item );

                        // Width -1 sizes a column to its longest item; -2 makes the last column
                        // fill the remaining width.
                        bucketListView.Columns[0].Width = -1;
                        bucketListView.Columns[1].Width = -1;
                        bucketListView.Columns[2].Width = -2;
                    }
                    break;
                }
                catch( WebException e )
                {
                    // Wraps the WebException so that its ClientCode can be checked against the
                    // provider's code groups.
                    AmazonException amazonException = new AmazonException( e );
                    // Terminal codes go to the provider's handler. If the handler returns, control
                    // goes on to the credential check and the retry.
                    if( LormeMexS3Provider.IsTerminalCode( amazonException.ClientCode ) )
                    {
                        LormeMexS3Provider.HandleAmazonS3Exception( amazonException.ClientCode, amazonException );
                    }

                    // Credential errors are raised as CredentialsException rather than retried,
                    // since the same keys would fail again.
                    if( LormeMexS3Provider.IsCredentialsCode( amazonException.ClientCode ) )
                    {
                        throw new CredentialsException( amazonException.Message );
                    }

                    // On the eleventh failed attempt the error goes to the provider's handler
                    // instead of another retry.
                    if( retries >= 11 )
                    {
                        LormeMexS3Provider.HandleAmazonS3Exception( amazonException.ClientCode, amazonException );
                    }
                    // Waits 2^retries milliseconds: 2 ms after the first failure, doubling up to
                    // 1024 ms after the tenth.
                    System.Threading.Thread.Sleep( (Int32)Math.Pow( 2, retries ) );
                    continue;
                }
                catch( Exception e )
                {
                    // Any exception other than a WebException ends the loop without a retry, and
                    // finally still closes the response.
                    throw e;
                }
                finally
                {
                    // The response is null when GetResponse itself threw.
                    if( response != null )
                    {
                        response.Close();
                    }
                }
            }
            // Reached only after the break; an exception thrown out of the loop skips this reset.
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Returns a display name for the bucket's region; codes not listed are returned unchanged.
        /// </summary>
        private String GetBucketLocation( String bucket )
        {
            // Keeps its own attempt count and the same backoff as the list loader. It decides by
            // the string Code, and after the eleventh failure it throws the AmazonException itself
            // instead of calling the provider's handler.
            Int32 retries = 0;
            this.Cursor = Cursors.WaitCursor;
            while( true )
            {
                HttpWebResponse response = null;
                try
                {
                    retries++;
                    // The "?location" suffix is matched by the "location" query parameter given to
                    // the signer, so the signed resource agrees with the URL.
                    string url = String.Format( "{0}?location", LormeMexS3Credentials.AmazonBucketUrl( bucket ) );
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create( url );
                    request.Method = "GET";

                    this.AddAuthorizationHeader( request, bucket, String.Empty, AmazonUtility.NewSingleParam( "location" ) );
                    response = (HttpWebResponse)request.GetResponse();

                    XmlTextReader reader = new XmlTextReader( response.GetResponseStream() );
                    reader.XmlResolver = null;
                    while( reader.Read() && !reader.IsStartElement() ) ;
                    String result = reader.ReadElementString( "LocationConstraint" );
                    // The wait cursor is reset here because every successful return leaves from
                    // the switch below.
                    this.Cursor = Cursors.Default;

                    switch( result )
                    {
                        // An empty constraint means the default US region.
                        case "":
                            return "US Standard";

                        case "us-west-1":
                            return "US-West (Northern California)";

                        case "EU":
                            return "EU (Ireland)";
                    }
                    // Any other region code is shown exactly as the service returned it.
                    return result;
                }
                catch( WebException webException )
                {
                    AmazonException amazonException = new AmazonException( webException );
                    // These codes come from the keys themselves, so they are rethrown at once;
                    // repeating the request cannot succeed.
                    switch( amazonException.Code )
                    {
                        case "InvalidAccessKeyId":
                        case "SignatureDoesNotMatch":
                        case "NotSignedUp":
                            throw amazonException;
                    }

                    // As in the list loader, the eleventh failure ends the retries, here by
                    // throwing.
                    if( retries >= 11 )
                    {
                        throw amazonException;
                    }
                    System.Threading.Thread.Sleep( (Int32)Math.Pow( 2, retries ) );
                    continue;
                }
                catch( Exception e )
                {
                    throw e;
                }
                finally
                {
                    if( response != null )
                    {
                        response.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Stores the chosen name before closing, so the caller can read Bucket after ShowDialog
        /// returns OK.
        /// </summary>
        private void okButton_Click( object sender, EventArgs e )
        {
            this.Bucket = (String)bucketListView.SelectedItems[0].Tag;
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void cancelButton_Click( object sender, EventArgs e )
        {
            // Setting DialogResult is enough to close a modal dialog, and Close also covers a form
            // shown without ShowDialog.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void newBucketButton_Click( object sender, EventArgs e )
        {
            // Passes on the same keys, so the new bucket is created under the account being
            // browsed.
            NewBucketForm form = new NewBucketForm( AccessKeyId, SecretAccessKey );
            DialogResult result;
            // Bucket stays readable below once the dialog is disposed.
            using( form )
            {
                result = form.ShowDialog();
            }
            if( result != DialogResult.OK )
            {
                return;
            }

            // Reloads so the new bucket appears, then selects the item whose name matches. If none
            // matches, nothing is selected.
            this.LoadBucketListView();

            foreach( ListViewItem item in bucketListView.Items )
            {
                // Compares the bucket name the new dialog reported with each Tag, using ordinal
                // string equality.
                if( (String)item.Tag == form.Bucket )
                {
                    // Selecting raises SelectedIndexChanged, which enables OK.
                    item.Selected = true;
                    break;
                }
            }
        }

        private void bucketListView_SelectedIndexChanged( object sender, EventArgs e )
        {
            this.SetControlStates();
        }

        private void SetControlStates()
        {
            // OK, and with it the AcceptButton, only acts when a row is selected, so its handler
            // can read SelectedItems[0].
            okButton.Enabled = bucketListView.SelectedItems.Count > 0;
        }

        /// <summary>
        /// Does the same as OK, for the row that was double-clicked.
        /// </summary>
        private void bucketListView_DoubleClick( object sender, EventArgs e )
        {
            this.Bucket = (String)bucketListView.SelectedItems[0].Tag;
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
    }
}
