/*
 * Runs the S3 dialogs against the server at LormeMexS3Credentials.AmazonUrl and drives them
 * through their named controls. Each test instance draws two fresh bucket names, and Dispose
 * deletes both. Plain makes buckets directly with unsigned requests, so the dialogs can be checked
 * against a known state. Pump keeps the message loop turning until a condition holds or 20 seconds
 * pass. The credentials test writes registry keys before the dialog runs and removes them in a
 * finally block.
 */
using System;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using LormeMex.Configuration;
using LormeMex.S3Provider;
using Microsoft.Win32;
using Xunit;

namespace LormeMex.Tests.S3Dialogs
{
    /// <summary>
    /// The S3 dialogs under Xvfb against moto_server, driven on the test thread through their
    /// named controls; the bucket forms shown modeless, the credentials dialog modally as the host
    /// shows it.
    /// </summary>
    public class S3DialogsTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so every test gets its own names; "dialogs-" plus
        /// 32 lowercase hex digits gives a 40-character name that passes the bucket rules.
        /// </summary>
        readonly string _a = "dialogs-" + Guid.NewGuid().ToString("N"), _b = "dialogs-" + Guid.NewGuid().ToString("N");

        public void Dispose()
        {
            // A bucket the test never created makes GetResponse throw WebException; that is
            // ignored so cleanup reaches both names.
            foreach (string bucket in new[] { _a, _b })
                try { Plain("DELETE", bucket); } catch (WebException) { }
        }

        static void Plain(string method, string bucket)
        {
            WebRequest request = WebRequest.Create(LormeMexS3Credentials.AmazonUrl + bucket);
            request.Method = method;
            // GetResponse throws WebException on an error status; Close releases the connection.
            request.GetResponse().Close();
        }

        static T Find<T>(Form form, string name) where T : Control
        {
            // The search goes through nested containers; Single fails the test if the name matches
            // no control or several.
            return (T)form.Controls.Find(name, true).Single();
        }

        static void Pump(Func<bool> done)
        {
            // It stops silently at the deadline, so the assertion that follows is what reports a
            // timeout.
            for (DateTime end = DateTime.Now.AddSeconds(20); !done() && DateTime.Now < end; )
                Application.DoEvents();
        }

        /// <summary>
        /// A BrowseBucketForm shown modeless, its listing loaded. Mono leaves a form whose Load
        /// threw hidden, as when another test on the server deletes a bucket between the listing
        /// and its location: it lists again, up to three times.
        /// </summary>
        static BrowseBucketForm Browse()
        {
            for (int attempt = 1; ; attempt++)
            {
                BrowseBucketForm form = new BrowseBucketForm("id", "secret");
                form.Show();
                // The third attempt is returned even if hidden, so its assertions fail instead of
                // the loop running forever; hidden forms are disposed before retrying.
                if (form.Visible || attempt == 3)
                    return form;
                form.Dispose();
            }
        }

        static ListViewItem Row(Form form, string bucket)
        {
            // Returns null when the bucket is not listed, so callers can assert on its presence.
            return Find<ListView>(form, "bucketListView").Items.Cast<ListViewItem>().SingleOrDefault(i => i.Text == bucket);
        }

        [Fact]
        public void BrowseBucketFormListsBucketsAndReturnsTheSelectedOne()
        {
            Plain("PUT", _a);
            Plain("PUT", _b);
            using (BrowseBucketForm form = Browse())
            {
                Button ok = Find<Button>(form, "okButton");
                ListViewItem row = Row(form, _b);
                Assert.NotNull(Row(form, _a));
                // The second column must parse as a date no more than 2 days before now, since the
                // bucket was just created.
                Assert.InRange((DateTime.Now - DateTime.Parse(row.SubItems[1].Text)).TotalDays, 0, 2);
                Assert.Equal("US Standard", row.SubItems[2].Text);
                // OK stays disabled until a row is selected.
                Assert.False(ok.Enabled);

                row.Selected = true;
                // The selection change reaches the form through pumped messages, so OK is polled
                // rather than checked at once.
                Pump(() => ok.Enabled);
                ok.PerformClick();
                // PerformClick closes the modeless form; its DialogResult and Bucket stay readable
                // until disposal.
                Pump(() => !form.Visible);
                Assert.Equal(DialogResult.OK, form.DialogResult);
                Assert.Equal(_b, form.Bucket);
            }
        }

        [Fact]
        public void NewBucketFormCreatesTheBucketANewListingShows()
        {
            using (NewBucketForm form = new NewBucketForm("id", "secret"))
            {
                form.Show();
                Find<TextBox>(form, "bucketNameTextBox").Text = _a;
                Find<Button>(form, "okButton").PerformClick();
                Pump(() => !form.Visible);
                Assert.Equal(DialogResult.OK, form.DialogResult);
                Assert.Equal(_a, form.Bucket);
            }
            // A fresh listing confirms the bucket exists on the server, not just in the form;
            // Dispose deletes it afterwards.
            using (BrowseBucketForm form = Browse())
                Assert.NotNull(Row(form, _a));
        }

        [Theory]
        [InlineData("")]
        [InlineData("-abc")]
        [InlineData("192.168.5.4")]
        [InlineData("abc-")]
        [InlineData("ab..c")]
        public void NewBucketFormKeepsOkDisabledForNamesBreakingTheRules(string name)
        {
            using (NewBucketForm form = new NewBucketForm("id", "secret"))
            {
                form.Show();
                Find<TextBox>(form, "bucketNameTextBox").Text = name;
                // One pass of pending messages lets the form react to the new text before OK is
                // checked.
                Application.DoEvents();
                Assert.False(Find<Button>(form, "okButton").Enabled);
            }
        }

        [Fact]
        public void CredentialsCancelEndsInCredentialsException()
        {
            // The layout RegisterProvider and RegisterExtension write, for GetInstallerFromExtensionId.
            Guid extension = Guid.NewGuid();
            // The provider key lives under LocalMachine and is shared; created records whether
            // this test added it, so teardown removes only its own key.
            string providerId = "0490E147-F2D2-4909-A4B8-3533D2F264D0", provider = LormeMexInstaller.RegistryKey + @"\Providers\" + providerId;
            string extensionKey = LormeMexInstaller.RegistryKey + @"\Extensions\" + extension;
            bool created = Registry.LocalMachine.OpenSubKey(provider) == null;
            if (created)
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(provider))
                    key.SetValue("Assembly", typeof(LormeMexS3Installer).Assembly.FullName);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(extensionKey))
                key.SetValue("Provider", providerId);
            // Counts 100 ms ticks, so 200 ticks is the 20 s cap.
            int ticks = 0;
            try
            {
                using (LormeMexS3Credentials form = new LormeMexS3Credentials())
                using (Timer timer = new Timer { Interval = 100 })
                {
                    // Clicks Cancel once the modal dialog is shown; closes it after 20 s regardless.
                    timer.Tick += (s, e) =>
                    {
                        if (++ticks > 200)
                            form.Close();
                        else if (form.Visible)
                            Find<Button>(form, "cancelButton").PerformClick();
                    };
                    timer.Start();
                    Assert.Throws<CredentialsException>(() => form.CredentialsInitialize(extension));
                }
                // At least one tick means the dialog was shown; at 201 the handler would have
                // closed it by force, and this check fails.
                Assert.InRange(ticks, 1, 200);
            }
            finally
            {
                // Runs even if the assertion fails, so no test registry entries outlive the test.
                Registry.CurrentUser.DeleteSubKeyTree(extensionKey);
                if (created)
                    Registry.LocalMachine.DeleteSubKeyTree(provider);
            }
        }
    }
}
