/*
 * Exports mailbox photos from an Exchange server to files, either for every mailbox or for the one
 * account typed into the text box. Both button handlers follow the same path: get the server FQDN,
 * check the "/powershell" endpoint on it, list mailboxes, fetch a photo for each mailbox flagged
 * as having one, then write each photo as Base64 text to a ".nc" file under the user photos path.
 * The bulk export runs on a background task and stops early when the form closes, through the
 * shared token source. The single export runs on the UI thread and cannot be cancelled. Both
 * report progress to the rich text log and use the bulk button as the busy indicator.
 */
using LannoBex.Common;
using LannoBex.Common.Helper;
using LannoBex.Common.UIExtensions;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace LannoBex.Tool.MailboxPhotoExport
{
    public partial class frmMain : Form
    {
        #region "Form Events"

        /// <summary>
        /// Shared between the bulk export and the FormClosing handler; it stays null until the
        /// first bulk export starts, and each bulk run replaces it with a new one.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        public frmMain()
        {
            InitializeComponent();
        }

        private void frmMain_Load(object sender, EventArgs e)
        {
            this.BackColor = Color.WhiteSmoke;
            Controls.ToSetColors();
            // Closing the form cancels a running bulk export, but the loops only test the token
            // between items, so the mailbox or file being handled at that moment is finished
            // first.
            FormClosing += (ss, ee) =>
            {
                if (_cancellationTokenSource != null)
                {
                    _cancellationTokenSource.Cancel();
                    _cancellationTokenSource.Dispose();
                }
            };
        }
        #endregion "Events"

        #region "Functions"
        /// <summary>
        /// The Task.Run result is not awaited, so this handler returns at once and the form stays
        /// responsive while the export runs on a pool thread.
        /// </summary>
        private async void btnPhotoSync_Click(object sender, EventArgs e)
        {
            if (Singleton<UIHelper>.Instance.Confirm("Do you want to all Photo Export?"))
            {
                _cancellationTokenSource = new CancellationTokenSource();
                Task.Run(() =>
                {
                    // The caption is saved so it can be put back once the run ends, whatever the
                    // outcome.
                    var oldText = btnPhotoSync.Text;
                    btnPhotoSync.ToInvoke(() =>
                    {
                        btnPhotoSync.Text = "In progress..";
                        btnPhotoSync.Enabled = false;
                        btnPhotoSync.Refresh();
                    });
                    try
                    {
                        List<UserPhotoItem> userPhotoItems = new List<UserPhotoItem>();
                        NCExchangeHelper exh = new NCExchangeHelper();
                        rtbLog2.ToInvoke(() =>
                        {
                            rtbLog2.Text = string.Empty;
                            rtbLog2.ToLog("Retrieving FQDN..");
                        });
                        // Each stage runs only if the one before returned IsOk; a failure at the
                        // FQDN, connection or mailbox stage is not logged itself and falls through
                        // to the write loop with an empty list, so the run ends with the "No
                        // photos were transferred" warning.
                        var fqdn = exh.GetFQDN();
                        if (fqdn.IsOk)
                        {
                            rtbLog2.ToLog("FQDN is " + fqdn.Data);
                            // The endpoint is built as plain HTTP on the returned FQDN with the
                            // fixed path "/powershell".
                            var url = "http://" + fqdn.Data + "/powershell";
                            rtbLog2.ToLog("Check connection " + url);
                            if (exh.CheckConnection(url).IsOk)
                            {
                                rtbLog2.ToLog("Connection successfuly!");
                                rtbLog2.ToLog("Retrieving mailbox..");
                                var mbox = exh.GetMailBox();
                                if (mbox.IsOk)
                                {
                                    rtbLog2.ToLog($"{mbox.Data.Count} items found");
                                    foreach (var item in mbox.Data)
                                    {
                                        // Cancelling here stops fetching, but photos already
                                        // collected still reach the write loop below, which tests
                                        // the token again before each file.
                                        if (_cancellationTokenSource.IsCancellationRequested)
                                        {
                                            rtbLog2.ToLog("Cancelled", LogSeverityEnum.Warning);
                                            break;
                                        }
                                        if (item.HasPicture)
                                        {
                                            rtbLog2.ToLog("Retrieving photo " + item.SamAccountName + " ..");
                                            // A failed photo fetch is not logged; that mailbox is
                                            // just left out of the list to write.
                                            var photo = exh.GetUserPhoto(item.SamAccountName);
                                            if (photo.IsOk)
                                            {
                                                rtbLog2.ToLog($"{item.SamAccountName} done, {photo.Data.PictureData.Length} bytes");
                                                userPhotoItems.Add(photo.Data);
                                            }
                                        }
                                        else
                                        {
                                            rtbLog2.ToLog(item.SamAccountName + " have no any photo!", LogSeverityEnum.Warning);
                                        }
                                    }
                                }
                            }
                        }
                        // Files are written only after every photo has been fetched, so all
                        // picture data stays in memory until this point.
                        foreach (var item in userPhotoItems)
                        {
                            if (_cancellationTokenSource.IsCancellationRequested)
                            {
                                rtbLog2.ToLog("Cancelled..", LogSeverityEnum.Warning);
                                break;
                            }
                            rtbLog2.ToLog("Writing " + item.SamAccountName + " photo to file");
                            // The file holds the Base64 text of the picture bytes, not the raw
                            // image.
                            var base64 = Convert.ToBase64String(item.PictureData);
                            // The file name is the account name plus ".nc", resolved against the
                            // configured user photos folder, so each account maps to one file.
                            var filePath = (item.SamAccountName + ".nc").ToAttachPath(Common.Contants.PathConstants.UserPhotosPath);
                            Singleton<FileHelper>.Instance.WriteToFile(filePath, base64);
                            rtbLog2.ToLog(item.SamAccountName + " finished successfully");
                        }
                        // The message depends on how many photos were fetched, not how many files
                        // were written, so a run cancelled during writing still logs "All of
                        // done.".
                        if (userPhotoItems.Count > 0)
                        {
                            rtbLog2.ToLog("All of done.");
                        }
                        else
                        {
                            rtbLog2.ToLog("No photos were transferred", LogSeverityEnum.Warning);
                        }
                    }
                    catch (Exception ex)
                    {
                        // An error ends the run: it is logged here, and the button is re-enabled below.
                        rtbLog2.ToLog("Error: " + ex.Message, LogSeverityEnum.Error);
                    }
                    btnPhotoSync.ToInvoke(() =>
                    {
                        btnPhotoSync.Text = oldText;
                        btnPhotoSync.Enabled = true;
                        btnPhotoSync.Refresh();
                    });
                });
            }
        }
        #endregion "Functions"

        /// <summary>
        /// Runs wholly on the UI thread, so the window does not respond until the Exchange calls
        /// and file writes end, and no cancellation token is checked.
        /// </summary>
        private void btnSingleExport_Click(object sender, EventArgs e)
        {
            var samAccountName = txtSamAccountName.Text.Trim();
            // The text is trimmed first, so input made only of spaces counts as empty and is
            // rejected before any server call.
            if (samAccountName.IsNullOrEmpty())
            {
                Singleton<UIHelper>.Instance.ShowWarning("Please enter SamAccountName", "Warning");
                return;
            }
            if (Singleton<UIHelper>.Instance.Confirm("Do you want to single Photo Export?"))
            {
                // This handler shows progress on the bulk export button rather than on its own.
                var oldText = btnPhotoSync.Text;
                // A bulk export still running keeps its button disabled after this one ends.
                var oldEnabled = btnPhotoSync.Enabled;
                btnPhotoSync.Text = "In progress..";
                btnPhotoSync.Enabled = false;
                btnPhotoSync.Refresh();
                List<UserPhotoItem> userPhotoItems = new List<UserPhotoItem>();
                NCExchangeHelper exh = new NCExchangeHelper();
                rtbLog2.Text = string.Empty;
                rtbLog2.ToLog("Retrieving FQDN..");
                var fqdn = exh.GetFQDN();
                if (fqdn.IsOk)
                {
                    rtbLog2.ToLog("FQDN is " + fqdn.Data);
                    var url = "http://" + fqdn.Data + "/powershell";
                    rtbLog2.ToLog("Check connection " + url);
                    if (exh.CheckConnection(url).IsOk)
                    {
                        rtbLog2.ToLog("Connection successfuly!");
                        rtbLog2.ToLog("Retrieving mailbox..");
                        // The account name narrows the mailbox query, but the result is still a
                        // list and each entry is handled as in the bulk export; an empty list logs
                        // "0 items found" and ends with the no-photos warning.
                        var mbox = exh.GetMailBox(samAccountName);
                        if (mbox.IsOk)
                        {
                            rtbLog2.ToLog($"{mbox.Data.Count} items found");
                            foreach (var item in mbox.Data)
                            {
                                if (item.HasPicture)
                                {
                                    rtbLog2.ToLog("Retrieving photo " + item.SamAccountName + " ..");
                                    var photo = exh.GetUserPhoto(item.SamAccountName);
                                    if (photo.IsOk)
                                    {
                                        rtbLog2.ToLog($"{item.SamAccountName} done, {photo.Data.PictureData.Length} bytes");
                                        userPhotoItems.Add(photo.Data);
                                    }
                                }
                                else
                                {
                                    rtbLog2.ToLog(item.SamAccountName + " have no any photo!", LogSeverityEnum.Warning);
                                }
                            }
                        }
                    }
                }
                // With a single account this loop writes at most as many files as mailboxes
                // returned, usually one.
                foreach (var item in userPhotoItems)
                {
                    rtbLog2.ToLog("Writing " + item.SamAccountName + " photo to file");
                    var base64 = Convert.ToBase64String(item.PictureData);
                    var filePath = (item.SamAccountName + ".nc").ToAttachPath(Common.Contants.PathConstants.UserPhotosPath);
                    Singleton<FileHelper>.Instance.WriteToFile(filePath, base64);
                    rtbLog2.ToLog(item.SamAccountName + " finished successfully");
                }
                // As in the bulk export, the final message counts fetched photos rather than
                // written files.
                if (userPhotoItems.Count > 0)
                {
                    rtbLog2.ToLog("All of done.");
                }
                else
                {
                    rtbLog2.ToLog("No photos were transferred", LogSeverityEnum.Warning);
                }
                btnPhotoSync.Text = oldText;
                btnPhotoSync.Enabled = oldEnabled;
                btnPhotoSync.Refresh();
            }
        }
    }
}
