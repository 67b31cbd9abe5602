/*
 * Builds the modal about dialog as one top-down FlowLayoutPanel and wires its buttons to three
 * actions: an on-demand update check, opening the log folder, and opening links in the browser.
 * The update check disables its button while SoftwareUpdateChecker runs. It then reports that the
 * add-in is up to date, that a newer version exists (with a download link), or that the check
 * failed. The download LinkLabel is a single control reused across checks, and ShowDownloadLink
 * replaces its text, link and handler each time. When UpdatePolicy disables updates, the check
 * button is greyed out from construction and the status label explains why.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Brimetor.Calendrier.ExcelAddIn;

/// <summary>
/// Modal "À propos" dialog: name, version, website, log folder, and a manual
/// check for software updates that offers a download link when a newer version exists.
/// </summary>
internal sealed class AboutForm : Form
{
    private readonly Button _checkButton;
    private readonly Label _updateStatus;
    private readonly LinkLabel _downloadLink;

    public AboutForm()
    {
        var version = typeof(AboutForm).Assembly.GetName().Version!.ToString(3);

        Text = "À propos de Brimetor Calendrier";
        Font = SystemFonts.MessageBoxFont!;
        AutoScaleMode = AutoScaleMode.Font;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        MaximizeBox = false;
        MinimizeBox = false;
        ShowInTaskbar = false;

        // The form takes its size from the panel's preferred size, so longer texts or a larger
        // system font widen the dialog instead of being clipped.
        AutoSize = true;
        AutoSizeMode = AutoSizeMode.GrowAndShrink;

        var titleLabel = new Label
        {
            Text = "Brimetor Calendrier",
            Font = new Font(Font.FontFamily, Font.Size * 1.4f, FontStyle.Bold),
            AutoSize = true,
            Margin = new Padding(0, 0, 0, 4)
        };

        var versionLabel = new Label
        {
            Text = "Version " + version,
            AutoSize = true,
            Margin = new Padding(0, 0, 0, 12)
        };

        _checkButton = new Button
        {
            Text = "Rechercher les mises à jour",
            AutoSize = true,
            MinimumSize = new Size(88, 28),
            Margin = new Padding(0, 12, 0, 0)
        };
        _checkButton.Click += OnCheckClick;

        // A maximum width of 360 with height 0 makes long status messages wrap at 360 pixels while
        // the height grows freely.
        _updateStatus = new Label
        {
            AutoSize = true,
            MaximumSize = new Size(360, 0),
            Margin = new Padding(0, 6, 0, 0)
        };

        _downloadLink = new LinkLabel
        {
            AutoSize = true,
            Visible = false,
            Margin = new Padding(0, 4, 0, 0)
        };

        var logsButton = new Button
        {
            Text = "Ouvrir le dossier des logs",
            AutoSize = true,
            MinimumSize = new Size(88, 28),
            Margin = new Padding(0, 12, 0, 0)
        };
        logsButton.Click += OnOpenLogsClick;

        var okButton = new Button
        {
            Text = "OK",
            DialogResult = DialogResult.OK,
            AutoSize = true,
            MinimumSize = new Size(88, 28),
            Anchor = AnchorStyles.Right,
            Margin = new Padding(0, 16, 0, 0)
        };

        var panel = new FlowLayoutPanel
        {
            FlowDirection = FlowDirection.TopDown,
            WrapContents = false,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            Dock = DockStyle.Fill,
            Padding = new Padding(20)
        };
        panel.Controls.Add(titleLabel);
        panel.Controls.Add(versionLabel);
        panel.Controls.Add(CreateLink("Site web : " + Links.Website, Links.Website));
        panel.Controls.Add(_checkButton);
        panel.Controls.Add(_updateStatus);
        panel.Controls.Add(_downloadLink);
        panel.Controls.Add(logsButton);
        panel.Controls.Add(okButton);

        Controls.Add(panel);

        // OK is both the accept and the cancel button, so Enter and Escape both close the dialog
        // with DialogResult.OK.
        AcceptButton = okButton;
        CancelButton = okButton;

        // Updates are managed by the administrator: the button stays visible but greyed out.
        if (UpdatePolicy.IsSoftwareUpdateDisabled())
        {
            _checkButton.Enabled = false;
            _updateStatus.Text = "Les mises à jour du logiciel sont gérées par votre administrateur.";
        }
    }

    private async void OnCheckClick(object? sender, EventArgs e)
    {
        // Disabling the button first keeps a second check from starting while this one is still
        // awaited.
        _checkButton.Enabled = false;
        _downloadLink.Visible = false;
        _updateStatus.Text = "Recherche en cours…";

        var result = await SoftwareUpdateChecker.CheckAsync();
        // The dialog may have been closed during the await, and its controls would then be
        // disposed, so the handler stops without touching them.
        if (IsDisposed)
        {
            return;
        }

        _checkButton.Enabled = true;
        switch (result.Status)
        {
            case UpdateCheckStatus.UpToDate:
                _updateStatus.Text = SoftwareUpdateChecker.GetUpToDateMessage(null);
                break;
            case UpdateCheckStatus.UpdateAvailable:
                var latest = result.Manifest!.Version.ToString(3);
                _updateStatus.Text = "La version " + latest + " est disponible.";
                ShowDownloadLink("Télécharger la version " + latest, result.Manifest.DownloadUrl.AbsoluteUri);
                break;
            // Any status other than the two handled above falls through to the generic connection
            // message.
            default:
                _updateStatus.Text = "Impossible de vérifier les mises à jour. Vérifiez votre connexion et réessayez.";
                break;
        }
    }

    private void OnOpenLogsClick(object? sender, EventArgs e)
    {
        // The folder is created before it is opened so the shell has an existing path; a null
        // Logging.Folder or a failed creation sets folder to null, and the message then reports
        // the location as unavailable.
        var folder = Logging.Folder;
        try
        {
            if (folder is not null)
            {
                Directory.CreateDirectory(folder);
            }
        }
        catch (Exception)
        {
            folder = null;
        }

        if (folder is null || !Links.TryOpen(folder))
        {
            MessageBox.Show(
                this,
                "Impossible d'ouvrir le dossier des logs.\nEmplacement : " + (folder ?? "indisponible"),
                Text,
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }
    }

    private void ShowDownloadLink(string text, string url)
    {
        _downloadLink.Text = text;
        // Clearing first drops the previous URL so the whole new text maps to the latest download
        // address.
        _downloadLink.Links.Clear();
        _downloadLink.Links.Add(0, text.Length, url);
        // Removing the handler before adding it keeps exactly one subscription, however many times
        // a newer version is reported.
        _downloadLink.LinkClicked -= OnDownloadLinkClicked;
        _downloadLink.LinkClicked += OnDownloadLinkClicked;
        _downloadLink.Visible = true;
    }

    private void OnDownloadLinkClicked(object? sender, LinkLabelLinkClickedEventArgs e)
    {
        OpenLink((string)e.Link!.LinkData!);
    }

    /// <summary>Creates a link whose trailing part of <paramref name="text"/> is the clickable URL.</summary>
    private LinkLabel CreateLink(string text, string url)
    {
        var link = new LinkLabel
        {
            Text = text,
            AutoSize = true,
            Margin = new Padding(0, 0, 0, 4)
        };

        // This requires text to end with url: for "Site web : " + url the prefix is 11 characters,
        // so the clickable area starts at 11 and covers only the URL.
        var urlStart = text.Length - url.Length;
        link.LinkArea = new LinkArea(urlStart, url.Length);
        link.LinkClicked += (_, _) => OpenLink(url);

        return link;
    }

    private void OpenLink(string url)
    {
        // When the browser cannot be launched, the address is shown in a message box so the user
        // still sees it.
        if (!Links.TryOpen(url))
        {
            MessageBox.Show(
                this,
                "Impossible d'ouvrir le navigateur.\nAdresse : " + url,
                Text,
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }
    }
}
