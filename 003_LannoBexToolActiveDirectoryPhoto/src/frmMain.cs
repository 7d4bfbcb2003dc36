/*
 * Exports user photos from the directory to JPEG files in one folder, and writes those files back
 * to the directory. Each button handler validates input, then calls an export or import method.
 * Export runs on a background task: it searches users that have thumbnailPhoto, converts any
 * non-JPEG bytes to JPEG, and writes the file "<sAMAccountName>.jpg" under
 * PathConstants.ADUserPhotosPath. Import reads the same folder, takes each file name without its
 * extension as the sAMAccountName, and commits the bytes to that user's thumbnailPhoto. The folder
 * and naming convention link the two directions, and _cancellationTokenSource is shared by all
 * four operations and by form closing.
 */
using System;
using System.DirectoryServices;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using LannoBex.Common.Helper;
using LannoBex.Common.UIExtensions;

namespace LannoBex.Tool.ActiveDirectoryPhotoExport
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Replaced each time an operation is confirmed. Only the export loops check it, and only
        /// the FormClosing handler cancels it, so closing the window is what stops an export
        /// between two results.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Sets up the designer controls first, so the colour pass and the closing handler see
        /// controls that already exist.
        /// </summary>
        public frmMain()
        {
            InitializeComponent();

            this.BackColor = System.Drawing.Color.WhiteSmoke;
            FormsExtensions.ToSetColors(this.Controls);

            // Cancels and disposes the most recent token source when the window closes. If no
            // operation was ever started, the field is still null and nothing happens.
            this.FormClosing += (ss, ee) =>
            {
                if (_cancellationTokenSource != null)
                {
                    _cancellationTokenSource.Cancel();
                    _cancellationTokenSource.Dispose();
                }
            };
        }

        /// <summary>
        /// Escapes the characters that carry meaning in an LDAP search filter, as RFC 4515
        /// describes: backslash, asterisk, both parentheses and NUL become a backslash and two hex
        /// digits. For example, "a*b" becomes "a\2ab", so a typed asterisk cannot act as a
        /// wildcard. Null or empty input is returned unchanged.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            // Escapes backslash like any other character, so an existing backslash in the input
            // becomes "\5c" rather than starting an escape sequence.
            var sb = new StringBuilder();
            foreach (var c in value)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\5c"); break;
                    case '*': sb.Append("\\2a"); break;
                    case '(': sb.Append("\\28"); break;
                    case ')': sb.Append("\\29"); break;
                    case '\0': sb.Append("\\00"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        private void btnPhotoSync_Click(object sender, EventArgs e)
        {
            ExportAll();
        }

        /// <summary>
        /// Asks for confirmation, then does all directory and file work inside Task.Run. Button and
        /// log changes go through ToInvoke, and the button is restored after the work even when the
        /// search throws, because the outer catch logs the error and lets the flow continue.
        /// </summary>
        private void ExportAll()
        {
            if (Singleton<UIHelper>.Instance.Confirm("Do you want to all Photo Export?"))
            {
                _cancellationTokenSource = new CancellationTokenSource();

                Task.Run(() =>
                {
                    // Keeps the button caption so the same text can be put back once the export
                    // ends.
                    var oldText = this.btnPhotoSync.Text;
                    btnPhotoSync.ToInvoke(() =>
                    {
                        this.btnPhotoSync.Text = "In progress..";
                        this.btnPhotoSync.Enabled = false;
                        this.btnPhotoSync.Refresh();
                    });

                    rtbLog2.ToInvoke(() =>
                    {
                        this.rtbLog2.Text = string.Empty;
                        this.rtbLog2.ToLog("Exporting photos..");
                    });

                    try
                    {
                        using (var root = LdapHelper.GetRootDirectoryEntry())
                        using (var searcher = new DirectorySearcher(root))
                        {
                            // Matches only user objects that have a thumbnailPhoto value, so users
                            // without a photo never reach the loop.
                            searcher.Filter = "(&(objectClass=user)(thumbnailPhoto=*))";
                            searcher.PropertiesToLoad.Add("thumbnailPhoto");
                            searcher.PropertiesToLoad.Add("sAMAccountName");
                            // Without a page size the server returns only up to its size limit,
                            // so users past the first page would not be exported.
                            searcher.PageSize = 1500;

                            using var results = searcher.FindAll();
                            foreach (SearchResult result in results)
                            {
                                // Checks once for each result, so cancelling stops before the next
                                // user and keeps the files already written.
                                if (_cancellationTokenSource.IsCancellationRequested)
                                {
                                    this.rtbLog2.ToLog("Cancelled..", LannoBex.Common.UIExtensions.LogSeverityEnum.Warn);
                                    break;
                                }

                                // Reads the values from the bound entry rather than from the
                                // SearchResult properties; the entry is disposed at the end of
                                // each iteration.
                                using var userEntry = result.GetDirectoryEntry();
                                if (userEntry.Properties["thumbnailPhoto"].Value != null)
                                {
                                    var photoBytes = userEntry.Properties["thumbnailPhoto"].Value as byte[];
                                    // The sAMAccountName becomes the file name. Import later
                                    // reverses this mapping, so changing this format also breaks
                                    // import.
                                    var fileName = userEntry.Properties["sAMAccountName"].Value.ToString();

                                    // Looks for the JPEG start-of-image marker 0xFF 0xD8. Arrays
                                    // shorter than two bytes, or starting with other bytes, go
                                    // through conversion; bytes that are already JPEG are written
                                    // as they are.
                                    if (photoBytes.Length < 2 || photoBytes[0] != 0xFF || photoBytes[1] != 0xD8)
                                    {
                                        try
                                        {
                                            using (var ms = new System.IO.MemoryStream(photoBytes))
                                            {
                                                // Image.FromStream throws when the bytes are not an
                                                // image format it can decode, such as an empty
                                                // array; the catch below handles that case.
                                                using (var img = System.Drawing.Image.FromStream(ms))
                                                {
                                                    using (var jpgStream = new System.IO.MemoryStream())
                                                    {
                                                        img.Save(jpgStream, System.Drawing.Imaging.ImageFormat.Jpeg);
                                                        // Replaces the original bytes with the re-encoded
                                                        // JPEG, so the file always holds JPEG data that
                                                        // matches its ".jpg" extension.
                                                        photoBytes = jpgStream.ToArray();
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            this.rtbLog2.ToLog($"Resim formatı dönüştürülemedi. Kullanıcı: {fileName}, Hata: {ex.Message}", LannoBex.Common.UIExtensions.LogSeverityEnum.Error);
                                            // Skips only this user, so one unreadable photo does
                                            // not stop the rest of the export.
                                            continue;
                                        }
                                    }

                                    // Writes to a fixed name, so exporting again overwrites the
                                    // earlier file for the same account.
                                    System.IO.File.WriteAllBytes(System.IO.Path.Combine(Common.Contants.PathConstants.ADUserPhotosPath, fileName + ".jpg"), photoBytes);
                                    this.rtbLog2.ToLog($"Kullanıcı: {fileName} için fotoğraf export edildi.");
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        this.rtbLog2.ToLog($"Hata: {ex.Message}", LannoBex.Common.UIExtensions.LogSeverityEnum.Error);
                    }
                    // Logged after the try block, so this line also appears after an error or a
                    // cancellation.
                    this.rtbLog2.ToLog($"İşlem tamamlandı. Export edilen fotoğraflar '{Common.Contants.PathConstants.ADUserPhotosPath}' klasöründe bulunabilir.");

                    btnPhotoSync.ToInvoke(() =>
                    {
                        this.btnPhotoSync.Text = oldText;
                        this.btnPhotoSync.Enabled = true;
                        this.btnPhotoSync.Refresh();
                    });
                });
            }
        }


        /// <summary>
        /// Trims the typed name before the empty check, so input made only of spaces gets the
        /// warning rather than a search.
        /// </summary>
        private void btnSingleExport_Click(object sender, EventArgs e)
        {
            var samAccountName = txtSamAccountName.Text.Trim();
            if (samAccountName.IsNullOrEmpty())
            {
                Singleton<UIHelper>.Instance.ShowWarning("Please enter sAMAccountName", "Warning");
                return;
            }
            SingleExport(samAccountName);
        }

        /// <summary>
        /// Follows the same steps as ExportAll, but the filter also requires the given
        /// sAMAccountName. It updates btnPhotoSync, not btnSingleExport, while it runs. isExisted
        /// tracks whether a file was actually written, to choose the final log message.
        /// </summary>
        private void SingleExport(string samAccountName)
        {
            if (Singleton<UIHelper>.Instance.Confirm($"Do you want to '{samAccountName}' Photo Export?"))
            {
                _cancellationTokenSource = new CancellationTokenSource();

                Task.Run(() =>
                {
                    var oldText = this.btnPhotoSync.Text;
                    btnPhotoSync.ToInvoke(() =>
                    {
                        this.btnPhotoSync.Text = "In progress..";
                        this.btnPhotoSync.Enabled = false;
                        this.btnPhotoSync.Refresh();
                    });

                    rtbLog2.ToInvoke(() =>
                    {
                        this.rtbLog2.Text = string.Empty;
                        this.rtbLog2.ToLog("Exporting photos..");
                    });
                    var isExisted = false;
                    try
                    {
                        using (var root = LdapHelper.GetRootDirectoryEntry())
                        using (var searcher = new DirectorySearcher(root))
                        {
                            // The typed name is escaped before it joins the filter; without this,
                            // input such as "*" would match every user with a photo.
                            searcher.Filter = "(&(objectClass=user)(thumbnailPhoto=*)(sAMAccountName=" + EscapeLdapFilterValue(samAccountName) + "))";
                            searcher.PropertiesToLoad.Add("thumbnailPhoto");
                            searcher.PropertiesToLoad.Add("sAMAccountName");

                            using var results = searcher.FindAll();
                            foreach (SearchResult result in results)
                            {
                                if (_cancellationTokenSource.IsCancellationRequested)
                                {
                                    this.rtbLog2.ToLog("Cancelled..", LannoBex.Common.UIExtensions.LogSeverityEnum.Warn);
                                    break;
                                }

                                using var userEntry = result.GetDirectoryEntry();
                                if (userEntry.Properties["thumbnailPhoto"].Value != null)
                                {
                                    var photoBytes = userEntry.Properties["thumbnailPhoto"].Value as byte[];
                                    var fileName = userEntry.Properties["sAMAccountName"].Value.ToString();

                                    if (photoBytes.Length < 2 || photoBytes[0] != 0xFF || photoBytes[1] != 0xD8)
                                    {
                                        try
                                        {
                                            using (var ms = new System.IO.MemoryStream(photoBytes))
                                            {
                                                using (var img = System.Drawing.Image.FromStream(ms))
                                                {
                                                    using (var jpgStream = new System.IO.MemoryStream())
                                                    {
                                                        img.Save(jpgStream, System.Drawing.Imaging.ImageFormat.Jpeg);
                                                        photoBytes = jpgStream.ToArray();
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            this.rtbLog2.ToLog($"Resim formatı dönüştürülemedi. Kullanıcı: {fileName}, Hata: {ex.Message}", LannoBex.Common.UIExtensions.LogSeverityEnum.Error);
                                            // Leaves isExisted false, so a user whose photo cannot
                                            // be converted ends with the not-found warning.
                                            continue;
                                        }
                                    }

                                    System.IO.File.WriteAllBytes(System.IO.Path.Combine(Common.Contants.PathConstants.ADUserPhotosPath, fileName + ".jpg"), photoBytes);
                                    // Set only after the write succeeds, so a search with no match
                                    // or a failed conversion leads to the warning branch below.
                                    isExisted = true;
                                    this.rtbLog2.ToLog($"Kullanıcı: {fileName} için fotoğraf export edildi.");
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        this.rtbLog2.ToLog($"Hata: {ex.Message}", LannoBex.Common.UIExtensions.LogSeverityEnum.Error);
                    }

                    if (isExisted)
                    {
                        this.rtbLog2.ToLog($"İşlem tamamlandı. Export edilen fotoğraflar '{Common.Contants.PathConstants.ADUserPhotosPath}' klasöründe bulunabilir.");
                    }
                    else
                    {
                        this.rtbLog2.ToLog($"{samAccountName} kullanıcısı için bilgi bulunamadı", LogSeverityEnum.Warn);
                    }


                    btnPhotoSync.ToInvoke(() =>
                    {
                        this.btnPhotoSync.Text = oldText;
                        this.btnPhotoSync.Enabled = true;
                        this.btnPhotoSync.Refresh();
                    });
                });
            }
        }

        private void btnPhotoImportAll_Click(object sender, EventArgs e)
        {
            ImportPhotos();
        }

        /// <summary>
        /// Runs on the calling thread, with no background task. An empty folder gives a warning
        /// before any confirmation. All files sit inside one try block, so the first exception,
        /// whether from reading a file, the search or the commit, ends the loop and leaves the
        /// remaining files unimported.
        /// </summary>
        private void ImportPhotos()
        {
            // Only files with the ".jpg" pattern are candidates, the same extension that export
            // writes.
            var photoFiles = System.IO.Directory.GetFiles(Common.Contants.PathConstants.ADUserPhotosPath, "*.jpg");
            var photoFileCount = photoFiles.Count();
            if (photoFileCount == 0)
            {
                Singleton<UIHelper>.Instance.ShowWarning("Have no photos in ADUserPhotosPath path", "Warning");
                return;
            }

            if (Singleton<UIHelper>.Instance.Confirm($"Do you want to import {photoFileCount} items photos?"))
            {
                _cancellationTokenSource = new CancellationTokenSource();
                try
                {
                    // One root entry is shared by every search in the loop. Each file gets its own
                    // DirectorySearcher, which is disposed after that file.
                    using (var root = LdapHelper.GetRootDirectoryEntry())
                    {
                        foreach (var photoFile in photoFiles)
                        {
                            // Reverses the export naming: "jdoe.jpg" gives the sAMAccountName
                            // "jdoe".
                            var samAccountName = System.IO.Path.GetFileNameWithoutExtension(photoFile);
                            // Reads the file as it is, with no check of its format, and stores
                            // those exact bytes in thumbnailPhoto.
                            byte[] photoBytes = System.IO.File.ReadAllBytes(photoFile);

                            using (var searcher = new DirectorySearcher(root))
                            {
                                searcher.Filter = $"(&(objectClass=user)(sAMAccountName={EscapeLdapFilterValue(samAccountName)}))";
                                searcher.PropertiesToLoad.Add("thumbnailPhoto");

                                // FindOne returns null when no user has that name, which leads to
                                // the warning branch and on to the next file.
                                var result = searcher.FindOne();
                                if (result != null)
                                {
                                    using var userEntry = result.GetDirectoryEntry();
                                    userEntry.Properties["thumbnailPhoto"].Value = photoBytes;
                                    // The new value is written to the directory only by this call;
                                    // setting the property alone changes only the local entry.
                                    userEntry.CommitChanges();

                                    this.rtbLog2.ToLog($"Kullanıcı: {samAccountName} için fotoğraf import edildi.");
                                }
                                else
                                {
                                    this.rtbLog2.ToLog($"Kullanıcı bulunamadı: {samAccountName}", LogSeverityEnum.Warn);
                                }
                            }
                        }
                    }                    
                }
                catch (Exception ex)
                {
                    rtbLog2.ToLog($"Exception occuring." + ex.Message, LogSeverityEnum.Error);
                }
            }
        }

        private void btnSingleImport_Click(object sender, EventArgs e)
        {
            var samAccountName = txtSamAccountName.Text.Trim();
            if (samAccountName.IsNullOrEmpty())
            {
                Singleton<UIHelper>.Instance.ShowWarning("Please enter sAMAccountName", "Warning");
                return;
            }
            SingleImport(samAccountName);
        }


        /// <summary>
        /// Asks for confirmation first, then looks for the photo file; both happen before any
        /// directory connection is opened.
        /// </summary>
        private void SingleImport(string samAccountName)
        {
            if (Singleton<UIHelper>.Instance.Confirm($"Do you want to '{samAccountName}' Photo Import?"))
            {
                // Compares file names and the typed name after ToLowerEng on both sides, so
                // "JDoe.jpg" matches "jdoe". When no file matches, FirstOrDefault yields null and
                // the method warns and returns.
                var photoFile = System.IO.Directory.GetFiles(Common.Contants.PathConstants.ADUserPhotosPath, "*.jpg").FirstOrDefault(x => x.GetFileNameWithoutExtension().ToLowerEng() == samAccountName.ToLowerEng());
                if (photoFile.IsNullOrEmpty())
                {
                    Singleton<UIHelper>.Instance.ShowWarning("Photo not found in ADUserPhotosPath path", "Warning");
                    return;
                }

                _cancellationTokenSource = new CancellationTokenSource();
                try
                {
                    using (var root = LdapHelper.GetRootDirectoryEntry())
                    {
                        // Reads the matched file once. The search below still uses the typed name,
                        // not the file name, though both refer to the same account.
                        byte[] photoBytes = System.IO.File.ReadAllBytes(photoFile);

                        using (var searcher = new DirectorySearcher(root))
                        {
                            searcher.Filter = $"(&(objectClass=user)(sAMAccountName={EscapeLdapFilterValue(samAccountName)}))";
                            searcher.PropertiesToLoad.Add("thumbnailPhoto");

                            var result = searcher.FindOne();
                            if (result != null)
                            {
                                using var userEntry = result.GetDirectoryEntry();
                                userEntry.Properties["thumbnailPhoto"].Value = photoBytes;
                                // Commits the single change. A failure here is caught below and
                                // logged, and the user keeps the earlier photo.
                                userEntry.CommitChanges();

                                this.rtbLog2.ToLog($"Kullanıcı: {samAccountName} için fotoğraf import edildi.");
                            }
                            else
                            {
                                this.rtbLog2.ToLog($"Kullanıcı bulunamadı: {samAccountName}", LogSeverityEnum.Warn);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    rtbLog2.ToLog($"Exception occuring." + ex.Message, LannoBex.Common.UIExtensions.LogSeverityEnum.Error);
                }

            }
        }
    }
}
