using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using LannoBex.Common.Contants;
using LannoBex.Tool.ActiveDirectoryPhotoExport;
using Xunit;

namespace LannoBex.Tests
{
    /// <summary>
    /// Starts the seeded directory (stubs/ldap/ldap.sh) when nothing answers on LANNOBEX_LDAP_SERVER, and stops it
    /// afterwards only then; .ci/run normally starts it first.
    /// </summary>
    public class DirectoryFixture : IDisposable
    {
        private readonly bool _started;

        public DirectoryFixture()
        {
            var server = (Environment.GetEnvironmentVariable("LANNOBEX_LDAP_SERVER") ?? "127.0.0.1:3389").Split(':');
            try
            {
                // This only checks that something listens. A refused connection throws
                // SocketException; other errors, such as a port that is not a number, propagate.
                using (new TcpClient(server[0], int.Parse(server[1])))
                {
                }
            }
            catch (SocketException)
            {
                Script("start");
                // Set only when this fixture started the directory, so Dispose never stops one
                // started by someone else.
                _started = true;
            }
        }

        private static void Script(string verb)
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Climbs from the test output folder to the first folder that holds
            // stubs/ldap/ldap.sh.
            while (!File.Exists(Path.Combine(dir.FullName, "stubs/ldap/ldap.sh")))
            {
                dir = dir.Parent;
            }
            using (var p = Process.Start(new ProcessStartInfo("sh", Path.Combine(dir.FullName, "stubs/ldap/ldap.sh") + " " + verb) { UseShellExecute = false }))
            {
                p.WaitForExit();
                // A nonzero exit fails the fixture, and so every test in the class.
                Assert.Equal(0, p.ExitCode);
            }
        }

        public void Dispose()
        {
            if (_started)
            {
                Script("stop");
            }
        }
    }

    /// <summary>
    /// 003's four jobs through frmMain against the seeded directory (alice: JPEG photo, bob: PNG photo, carol: none,
    /// dave: disabled; eve: no mailbox, parentheses in her name; bob and carol in Sales, Sales in All Staff), then the directory rules the rule engine rests on.
    /// </summary>
    public class DirectoryTests : IClassFixture<DirectoryFixture>
    {
        private const string BobDn = "cn=Bob Png,ou=Users,dc=lannobex,dc=test";
        private const string SalesDn = "cn=Sales,ou=Groups,dc=lannobex,dc=test";
        private const string AllStaffDn = "cn=All Staff,ou=Groups,dc=lannobex,dc=test";

        /// <summary>
        /// The file name always ends in .jpg, whatever format the directory holds.
        /// </summary>
        private static string PhotoFile(string sam) => Path.Combine(PathConstants.ADUserPhotosPath, sam + ".jpg");

        private static void ClearPhotoFolder() => Array.ForEach(Directory.GetFiles(PathConstants.ADUserPhotosPath, "*.jpg"), File.Delete);

        /// <summary>
        /// This is null when the user has no photo.
        /// </summary>
        private static byte[] DirectoryPhoto(string sam) =>
            LdapHelper.GetPropertiesBySamAccountName(sam, new List<string> { "thumbnailPhoto" })["thumbnailPhoto"].FirstOrDefault() as byte[];

        /// <summary>
        /// Shows frmMain as Program does, clicks through <paramref name="act"/>, answers every message box with Yes/OK
        /// (Mono's message boxes are forms) and pumps messages until <paramref name="done"/> holds for the log.
        /// Returns the message box texts and the log.
        /// </summary>
        private static (List<string> Dialogs, string Log) Drive(Action<Func<string, Control>> act, Func<string, bool> done = null)
        {
            var dialogs = new List<string>();
            using (var form = new frmMain())
            using (var timer = new Timer { Interval = 50 })
            {
                // The timer also ticks inside the modal loop of a message box, which is how a box
                // opened during act gets answered while PerformClick is still waiting.
                timer.Tick += (s, e) =>
                {
                    // ToList copies the list first, because clicking a button closes the box and
                    // changes OpenForms.
                    foreach (var box in Application.OpenForms.Cast<Form>().Where(x => x.GetType().Name == "MessageBoxForm").ToList())
                    {
                        // msgbox_text is a private field of Mono's message box form, read by
                        // reflection.
                        dialogs.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                        // The & is removed because button texts may carry a mnemonic marker.
                        box.Controls.OfType<Button>().First(x => x.Text.Replace("&", "") == "Yes" || x.Text.Replace("&", "") == "OK").PerformClick();
                    }
                };
                form.Show();
                timer.Start();
                // Find searches nested containers; Single throws if the name is missing or appears
                // twice.
                Control find(string name) => form.Controls.Find(name, true).Single();
                act(find);
                var log = find("rtbLog2");
                var button = find("btnPhotoSync");
                var watch = Stopwatch.StartNew();
                // Without done the loop never runs, so only boxes shown during act are caught.
                // Otherwise it waits, up to 20 seconds, until the log line appears and the button
                // is enabled again.
                while (done != null && !(done(log.Text) && button.Enabled) && watch.Elapsed < TimeSpan.FromSeconds(20))
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(10);
                }
                return (dialogs, log.Text);
            }
        }

        private static void Click(Func<string, Control> find, string button, string sam = null)
        {
            if (sam != null)
            {
                find("txtSamAccountName").Text = sam;
            }
            ((Button)find(button)).PerformClick();
        }

        [Fact]
        public void ExportAll_WritesEveryPhotoAsJpeg()
        {
            ClearPhotoFolder();
            // The job runs in the background; the wait ends at the completion line in the log.
            var run = Drive(f => Click(f, "btnPhotoSync"), log => log.Contains("İşlem tamamlandı"));

            Assert.Equal("Do you want to all Photo Export?", run.Dialogs.Single());
            Assert.Equal(DirectoryPhoto("alice"), File.ReadAllBytes(PhotoFile("alice")));
            // bob's photo is a PNG in the directory and a JPEG on disk.
            Assert.Equal(0x89, DirectoryPhoto("bob")[0]);
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(PhotoFile("bob")).Take(2));
            // carol has no photo in the directory, so no file is written.
            Assert.False(File.Exists(PhotoFile("carol")));
        }

        [Fact]
        public void SingleExport_WritesOneUserOrWarns()
        {
            ClearPhotoFolder();
            // A blank account name counts as empty: only the warning shows, with no confirmation.
            var empty = Drive(f => Click(f, "btnSingleExport", " "));
            Assert.Equal(new[] { "Please enter sAMAccountName" }, empty.Dialogs);

            var unknown = Drive(f => Click(f, "btnSingleExport", "nobody"), log => log.Contains("bilgi bulunamadı"));
            Assert.Contains("nobody kullanıcısı için bilgi bulunamadı", unknown.Log);

            var bob = Drive(f => Click(f, "btnSingleExport", "bob"), log => log.Contains("İşlem tamamlandı"));
            Assert.Equal(new[] { "Do you want to 'bob' Photo Export?" }, bob.Dialogs);
            // Only bob's file exists, so a single export writes exactly one file.
            Assert.Equal(new[] { "bob.jpg" }, Directory.GetFiles(PathConstants.ADUserPhotosPath, "*.jpg").Select(Path.GetFileName));
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(PhotoFile("bob")).Take(2));
        }

        /// <summary>
        /// A small JPEG made here, written to the photo folder under the given account name.
        /// </summary>
        private static byte[] WriteJpeg(string sam)
        {
            using (var bitmap = new System.Drawing.Bitmap(2, 2))
            using (var ms = new MemoryStream())
            {
                bitmap.SetPixel(0, 0, System.Drawing.Color.Red);
                bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                File.WriteAllBytes(PhotoFile(sam), ms.ToArray());
                return ms.ToArray();
            }
        }

        private static void ClearPhoto(string sam)
        {
            // Takes the cn, not the account name, which is why callers pass "Carol Nophoto".
            var entry = new DirectoryEntry("LDAP://cn=" + sam + ",ou=Users,dc=lannobex,dc=test");
            entry.Properties["thumbnailPhoto"].Value = null;
            entry.CommitChanges();
        }

        [Fact]
        public void ImportAll_CommitsEachJpegToItsUser()
        {
            ClearPhotoFolder();
            Assert.Equal(new[] { "Have no photos in ADUserPhotosPath path" }, Drive(f => Click(f, "btnPhotoImportAll")).Dialogs);

            var photo = WriteJpeg("carol");
            // ghost has no user, yet its file still counts toward the number in the confirmation.
            WriteJpeg("ghost");
            try
            {
                var run = Drive(f => Click(f, "btnPhotoImportAll"));

                Assert.Equal(new[] { "Do you want to import 2 items photos?" }, run.Dialogs);
                Assert.Equal(photo, DirectoryPhoto("carol"));
                Assert.Contains("Kullanıcı bulunamadı: ghost", run.Log);
            }
            finally
            {
                // This restores the seed, so ExportAll still sees carol with no photo.
                ClearPhoto("Carol Nophoto");
            }
        }

        [Fact]
        public void SingleImport_CommitsTheTypedUsersPhoto()
        {
            ClearPhotoFolder();
            var photo = WriteJpeg("dave");
            try
            {
                var missing = Drive(f => Click(f, "btnSingleImport", "carol"));
                // The confirmation comes before the file check, so both boxes show, in this order.
                Assert.Equal(new[] { "Do you want to 'carol' Photo Import?", "Photo not found in ADUserPhotosPath path" }, missing.Dialogs);

                // The uppercase name still finds dave.jpg and dave's entry, and the log keeps the
                // typed case. dave is disabled, which does not stop the import.
                var run = Drive(f => Click(f, "btnSingleImport", "DAVE"));
                Assert.Contains("Kullanıcı: DAVE için fotoğraf import edildi.", run.Log);
                Assert.Equal(photo, DirectoryPhoto("dave"));
            }
            finally
            {
                ClearPhoto("Dave Disabled");
            }
        }

        [Fact]
        public void Users_FoundByMailOrProxyAddress_WithTheirAttributes()
        {
            var alice = LdapHelper.GetSingleUser("alice@lannobex.test");
            Assert.Equal("alice", alice.SamAccountName);
            Assert.Equal("S-1-5-21-1-2-3-1101", alice.ObjectSid);
            Assert.Equal(new Guid("11111111-1111-1111-1111-111111111111"), alice.ObjectGUID);

            // An unknown address gives a user with an empty GUID, not null.
            Assert.Equal(Guid.Empty, LdapHelper.GetSingleUser("nobody@lannobex.test").ObjectGUID);
            // A name with parentheses is a user too; a group is not.
            Assert.True(LdapHelper.IsADUserByDistinguishedName("cn=Eve (Temp),ou=Users,dc=lannobex,dc=test"));
            Assert.False(LdapHelper.IsADUserByDistinguishedName(SalesDn));

            var bob = LdapHelper.GetPropertiesByFromAddress("bob@lannobex.test", new List<string> { "department", "memberOf" });
            Assert.Equal(new object[] { "Sales" }, bob["department"]);
            Assert.Equal(new object[] { SalesDn }, bob["memberOf"]);
        }

        [Fact]
        public void Groups_NestedMembershipAndLookupByMail()
        {
            // The direct group comes first, then the group that contains it.
            Assert.Equal(new[] { SalesDn, AllStaffDn }, LdapHelper.GetNestedGroupsByDistinguishedName(BobDn));
            Assert.Equal(new[] { AllStaffDn }, LdapHelper.GetNestedGroupsByDistinguishedName("cn=Alice Jpeg,ou=Users,dc=lannobex,dc=test"));

            // A secondary proxy address in a display-name form, and a user's address, which is no group.
            Assert.True(LdapHelper.IsADGroupByFromAddress("Sales Team <salesteam@lannobex.test>"));
            Assert.False(LdapHelper.IsADGroupByFromAddress("bob@lannobex.test"));
            Assert.Equal(AllStaffDn, LdapHelper.GetSingleGroup("allstaff@lannobex.test"));

            var sales = LdapHelper.GetAllGroups("sal").Single();
            // "sal" matches exactly one group, Sales.
            Assert.Equal(("Sales", "S-1-5-21-1-2-3-1202"), (sales.Name, sales.ObjectSid));
        }

        [Fact]
        public void DisabledUser_IsToldByUserAccountControl()
        {
            Assert.True(LdapHelper.IsDisabledUser("dave@lannobex.test"));
            Assert.False(LdapHelper.IsDisabledUser("alice@lannobex.test"));
        }
    }
}
