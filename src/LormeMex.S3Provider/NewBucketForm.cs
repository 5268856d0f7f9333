/*
 * A modal dialog that asks for a bucket name and a location, checks the name as it is typed, and
 * creates the bucket with a signed HTTP PUT. On load the first location is selected and OK is
 * disabled. Key presses are filtered, and each text change redraws an error balloon and updates
 * whether OK is enabled. Pressing OK runs CreateBucket, which retries with backoff; three known
 * error codes are shown to the user and keep the dialog open. On success the name is stored in
 * Bucket and the form closes with DialogResult.OK.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Media;
using System.Net;
using System.Text;
using System.Web;
using System.Windows.Forms;

namespace LormeMex.S3Provider
{
    public class NewBucketForm : Form
    {
        /// <summary>
        /// The error balloon shown now, or null when there is none; it is replaced on every text
        /// change and released in Dispose.
        /// </summary>
        ToolTip toolTip;
        IContainer components;
        Label label5;
        ComboBox locationComboBox;
        TextBox bucketNameTextBox;
        Label label1;
        Button cancelButton;
        Button okButton;

        /// <summary>
        /// Both credentials are used only by AddAuthorizationHeader to sign requests.
        /// </summary>
        string AccessKeyId { get; set; }
        string SecretAccessKey { get; set; }
        /// <summary>
        /// Set only after the bucket was created, so a caller should read it only when the dialog
        /// returned OK.
        /// </summary>
        public string Bucket { get; set; }

        public NewBucketForm(string accessKeyId, string secretAccessKey)
        {
            AccessKeyId = accessKeyId;
            SecretAccessKey = secretAccessKey;
            InitializeComponent();
        }

        /// <summary>
        /// Adds the date header if it is missing, then builds the canonical string from the
        /// request, encodes it with the secret key and adds "AWS id:signature". The date header is
        /// added first so the request it is built from already carries it.
        /// </summary>
        void AddAuthorizationHeader(WebRequest request, string bucket, string key, SortedList query)
        {
            WebHeaderCollection webHeaderCollection = request.Headers;
            if (webHeaderCollection[AmazonUtility.ALTERNATIVE_DATE_HEADER] == null)
                webHeaderCollection.Add(AmazonUtility.ALTERNATIVE_DATE_HEADER, AmazonUtility.GetHttpDate());
            string canonicalString = AmazonUtility.MakeCanonicalString(bucket, key, query, request);
            string encodedCanonical = AmazonUtility.Encode(SecretAccessKey, canonicalString, false);
            webHeaderCollection.Add("Authorization", "AWS " + AccessKeyId + ":" + encodedCanonical);
        }

        /// <summary>
        /// Maps the selected combo text to the region value sent to the server. "US Standard" maps
        /// to an empty string, which makes CreateBucket send an empty body. A null selection or any
        /// other text falls to the default case and throws.
        /// </summary>
        string LocationConstraint
        {
            get
            {
                switch (locationComboBox.SelectedItem as string)
                {
                    case "US Standard":
                        return string.Empty;

                    case "US-West (Northern California)":
                        return "us-west-1";

                    case "EU (Ireland)":
                        return "EU";

                    default:
                        throw new System.ArgumentException(string.Format("Invalid LocationConstraint of: '{0}'", locationComboBox.SelectedItem as string));
                }
            }
        }

        void NewBucketForm_Load(object sender, EventArgs e)
        {
            // Selecting the first item means LocationConstraint never sees a null selection.
            locationComboBox.SelectedIndex = 0;
            // OK stays disabled until the name keeps the bucket rules.
            SetControlStates();
        }

        /// <summary>
        /// For the three expected codes the message is shown and the name is selected so it can be
        /// edited, and return keeps the dialog open. Any other code is thrown again.
        /// </summary>
        void okButton_Click(object sender, EventArgs e)
        {
            try
            {
                CreateBucket(bucketNameTextBox.Text);
            }
            catch (AmazonException awsException)
            {
                switch (awsException.Code)
                {
                    case "BucketAlreadyOwnedByYou":
                        MessageBox.Show(awsException.ErrorMessage, "Bucket Already In Use", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                        this.bucketNameTextBox.Focus();
                        this.bucketNameTextBox.SelectAll();
                        break;
                    case "BucketAlreadyExists":
                        MessageBox.Show(awsException.ErrorMessage, "Bucket Already In Use", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                        this.bucketNameTextBox.Focus();
                        this.bucketNameTextBox.SelectAll();
                        break;
                    case "InvalidBucketName":
                        MessageBox.Show(awsException.ErrorMessage, "Invalid Bucket Name", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                        this.bucketNameTextBox.Focus();
                        this.bucketNameTextBox.SelectAll();
                        break;
                    default:
                        throw awsException;
                }
                return;
            }
            Bucket = bucketNameTextBox.Text;
            DialogResult = DialogResult.OK;
            Close();
        }

        void cancelButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Sends a PUT for the bucket, with either a CreateBucketConfiguration body or no body.
        /// retries counts attempts; credential and name errors are thrown at once, and other
        /// failures are retried.
        /// </summary>
        void CreateBucket(string bucket)
        {
            int retries = 0;
            while (true)
            {
                HttpWebResponse response = null;
                try
                {
                    retries++;
                    // A new request is built and signed on every attempt, because a request that
                    // has been sent cannot be sent again.
                    HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(LormeMexS3Credentials.AmazonBucketUrl(bucket));
                    httpWebRequest.Method = "PUT";
                    // An empty key and no query sign the request for the bucket itself.
                    this.AddAuthorizationHeader(httpWebRequest, bucket, string.Empty, null);
                    httpWebRequest.KeepAlive = false; // otherwise the connection is kept open forever
                    StringBuilder createBucketConfiguration = new StringBuilder();
                    if (!string.IsNullOrEmpty(LocationConstraint))
                    {
                        createBucketConfiguration.Append("<CreateBucketConfiguration>\r\n");
                        createBucketConfiguration.AppendFormat("<LocationConstraint>{0}</LocationConstraint>\r\n", LocationConstraint);
                        createBucketConfiguration.Append("</CreateBucketConfiguration>\r\n");
                    }
                    // When there is no location the builder is empty, so the request goes out with
                    // ContentLength 0.
                    byte[] byteArray = new ASCIIEncoding().GetBytes(createBucketConfiguration.ToString().ToCharArray());
                    httpWebRequest.ContentLength = byteArray.Length;
                    using (System.IO.Stream requestStream = httpWebRequest.GetRequestStream())
                    {
                        requestStream.Write(byteArray, 0, byteArray.Length);
                    }
                    // GetResponse throws WebException on an error status, which the handler below
                    // turns into an AmazonException.
                    response = (HttpWebResponse)httpWebRequest.GetResponse();
                    return;
                }
                catch (WebException webException)
                {
                    AmazonException awsException = new AmazonException(webException);

                    switch (awsException.Code)
                    {
                        case "InvalidAccessKeyId":
                        case "SignatureDoesNotMatch":
                        case "NotSignedUp":
                        case "BucketAlreadyOwnedByYou":
                        case "BucketAlreadyExists":
                        case "InvalidBucketName":
                            throw awsException;

                        default:
                            // The call fails for good after the 11th attempt. Before that it waits
                            // 2^retries ms after each failure, from 2 ms up to 1024 ms, which adds
                            // up to 2046 ms across the ten waits.
                            if (retries >= 11)
                                throw awsException;
                            break;
                    }

                    // back off exponentially:
                    System.Threading.Thread.Sleep((int)Math.Pow(2, retries));

                    // and retry...
                    continue;
                }
                catch (Exception exception)
                {
                    throw exception;
                }
                finally
                {
                    // This also runs on the successful return, so the response is always released.
                    if (response != null)
                        response.Dispose();
                }
            }
        }

        /// <summary>
        /// OK is enabled only when IsValidBucketName accepts the whole current text.
        /// </summary>
        void SetControlStates()
        {
            if (LormeMexS3Credentials.IsValidBucketName(bucketNameTextBox.Text))
                okButton.Enabled = true;
            else
                okButton.Enabled = false;
        }

        /// <summary>
        /// The old balloon is removed first so only one is ever shown. At most one rule is then
        /// reported, checked in the order start, IP address, end, and empty text shows no balloon.
        /// OK enablement is updated in every case.
        /// </summary>
        void bucketNameTextBox_TextChanged(object sender, EventArgs e)
        {
            if (toolTip != null)
            {
                toolTip.Hide(bucketNameTextBox);
                toolTip.Active = false;
                toolTip.Dispose();
                toolTip = null;
            }
            if (!string.IsNullOrEmpty(bucketNameTextBox.Text) && !LormeMexS3Credentials.validateStart.IsMatch(bucketNameTextBox.Text))
                CreateToolTipError("Bucket names must start with a character or a number.");
            else if (!string.IsNullOrEmpty(bucketNameTextBox.Text) && LormeMexS3Credentials.invalidateIPAddress.IsMatch(bucketNameTextBox.Text))
                CreateToolTipError("Bucket names can not be an TCP/IP address.");
            else if (!string.IsNullOrEmpty(bucketNameTextBox.Text) && !LormeMexS3Credentials.validateEnd.IsMatch(bucketNameTextBox.Text))
                CreateToolTipError("Bucket names can not end in a dash.");
            SetControlStates();
        }

        /// <summary>
        /// Stores the new balloon in the field so that the next text change or Dispose can hide and
        /// release it. InitialDelay 0 shows it immediately.
        /// </summary>
        void CreateToolTipError(string message)
        {
            this.toolTip = new ToolTip();
            this.toolTip.ToolTipTitle = "Bucket Name Error";
            this.toolTip.Hide(this.bucketNameTextBox);
            this.toolTip.InitialDelay = 0;
            this.toolTip.ToolTipIcon = ToolTipIcon.Error;
            this.toolTip.IsBalloon = true;
            this.toolTip.Active = false;
            this.toolTip.Show(message, this.bucketNameTextBox);
            this.toolTip.Active = true;
            this.toolTip.Show(message, this.bucketNameTextBox);
        }

        /// <summary>
        /// Lets through lowercase letters, digits, dots, dashes and control characters such as
        /// backspace, and swallows any other key with a beep. Pasted text does not pass through
        /// here, so TextChanged still has to validate it.
        /// </summary>
        void bucketNameTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar >= 'a' && e.KeyChar <= 'z') return;
            if (e.KeyChar >= '0' && e.KeyChar <= '9') return;
            if (e.KeyChar == '.') return;
            if (e.KeyChar == '-') return;
            if (Char.IsControl(e.KeyChar)) return;
            e.Handled = true;
            SystemSounds.Beep.Play();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            // The name error balloon is not in components, so it is disposed here.
            if (disposing && toolTip != null)
            {
                toolTip.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The location list is DropDownList, so only these three items can be chosen, and they
        /// match the cases in LocationConstraint. The name box has MaxLength 63 and is set to
        /// lowercase.
        /// </summary>
        private void InitializeComponent()
        {
            this.label5 = new System.Windows.Forms.Label();
            this.locationComboBox = new System.Windows.Forms.ComboBox();
            this.bucketNameTextBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cancelButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // label5
            //
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(15, 41);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(51, 13);
            this.label5.TabIndex = 2;
            this.label5.Text = "&Location:";
            //
            // locationComboBox
            //
            this.locationComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.locationComboBox.FormattingEnabled = true;
            this.locationComboBox.Items.AddRange(new object[] {
            "US Standard",
            "US-West (Northern California)",
            "EU (Ireland)"});
            this.locationComboBox.Location = new System.Drawing.Point(121, 38);
            this.locationComboBox.Name = "locationComboBox";
            this.locationComboBox.Size = new System.Drawing.Size(206, 21);
            this.locationComboBox.TabIndex = 3;
            //
            // bucketNameTextBox
            //
            this.bucketNameTextBox.CharacterCasing = System.Windows.Forms.CharacterCasing.Lower;
            this.bucketNameTextBox.Location = new System.Drawing.Point(121, 12);
            this.bucketNameTextBox.MaxLength = 63;
            this.bucketNameTextBox.Name = "bucketNameTextBox";
            this.bucketNameTextBox.Size = new System.Drawing.Size(206, 20);
            this.bucketNameTextBox.TabIndex = 4;
            this.bucketNameTextBox.TextChanged += new System.EventHandler(this.bucketNameTextBox_TextChanged);
            this.bucketNameTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.bucketNameTextBox_KeyPress);
            //
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(15, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(38, 13);
            this.label1.TabIndex = 5;
            this.label1.Text = "&Name:";
            //
            // cancelButton
            //
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(252, 65);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 6;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            //
            // okButton
            //
            this.okButton.Location = new System.Drawing.Point(171, 65);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 7;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            //
            // NewBucketForm
            //
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(342, 97);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.bucketNameTextBox);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.locationComboBox);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NewBucketForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "New Bucket";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.NewBucketForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
