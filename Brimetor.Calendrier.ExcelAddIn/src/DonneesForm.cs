/*
 * Builds a modal two-tab window that shows the holiday data the add-in has loaded and lets the
 * user ask for a data refresh. The first tab lists each school-holiday zone with the date range it
 * covers. Changing the zone selection rebuilds the second grid from the zone object stored in the
 * selected row's Tag. The second tab recomputes public holidays for the year in a spinner whenever
 * its value changes. The update button awaits the updater, then rewrites its status label and the
 * revision summary, which also reports when downloaded data is waiting for an Excel restart.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Brimetor.Calendrier.Data;

namespace Brimetor.Calendrier.ExcelAddIn;

/// <summary>
/// Window showing the data used by the add-in: school holidays, public holidays and the possibility
/// to check for data updates.
/// </summary>
sealed class DonneesForm : Form
{
    /// <summary>
    /// Summary of where the data in use came from, its revision and its revision date;
    /// RefreshVacancesInfo rewrites it after each update attempt.
    /// </summary>
    private readonly Label _vacancesInfo;
    private readonly DataGridView _zonesGrid;
    /// <summary>
    /// Rebuilt from scratch on each zone selection change, so it only ever holds the periods of one
    /// zone.
    /// </summary>
    private readonly DataGridView _periodesGrid;
    private readonly Label _periodesTitle;
    private readonly Button _updateButton;
    private readonly Label _updateStatus;
    private readonly DataGridView _joursFeriesGrid;
    /// <summary>
    /// Year whose public holidays fill _joursFeriesGrid; any change refills that grid completely.
    /// </summary>
    private readonly NumericUpDown _year;

    public DonneesForm()
    {
        Text = "Données de Brimetor Calendrier";
        Font = SystemFonts.MessageBoxFont;
        AutoScaleMode = AutoScaleMode.Font;
        FormBorderStyle = FormBorderStyle.Sizable;
        StartPosition = FormStartPosition.CenterParent;
        MinimizeBox = false;
        ShowInTaskbar = false;
        // The 640-pixel minimum width keeps the split wider than the two 250-pixel panel minimums
        // set on Load.
        ClientSize = new Size(780, 500);
        MinimumSize = new Size(640, 420);

        var tabs = new TabControl { Dock = DockStyle.Fill };
        var vacancesTab = new TabPage("Vacances scolaires") { Padding = new Padding(12) };
        var feriesTab = new TabPage("Jours fériés") { Padding = new Padding(12) };
        tabs.TabPages.Add(vacancesTab);
        tabs.TabPages.Add(feriesTab);

        // Vacances scolaires.
        _vacancesInfo = new Label { AutoSize = true, Dock = DockStyle.Top, Padding = new Padding(0, 0, 0, 8) };

        // The zones grid splits its width by fill weights 30/35/35; the periods grid uses 40/30/30 so holiday
        // names get the widest column.
        _zonesGrid = CreateGrid("Zone", "Couvert du", "Couvert jusqu'au");
        _zonesGrid.Columns[0].FillWeight = 30f;
        _zonesGrid.Columns[1].FillWeight = 35f;
        _zonesGrid.Columns[2].FillWeight = 35f;

        _periodesGrid = CreateGrid("Vacances", "Du", "Au");
        _periodesGrid.Columns[0].FillWeight = 40f;
        _periodesGrid.Columns[1].FillWeight = 30f;
        _periodesGrid.Columns[2].FillWeight = 30f;

        var zonesTitle = CreateSectionTitle("Zones");
        _periodesTitle = CreateSectionTitle("");

        // Selecting a zone shows its holidays. SplitContainer is used as it adapts to the
        // available height, unlike two docked DataGridViews that overlap as soon as the window
        // is vertically resized.
        var split = new SplitContainer
        {
            Dock = DockStyle.Fill,
            Orientation = Orientation.Vertical
        };
        split.Panel1.Padding = new Padding(0, 0, 6, 0);
        split.Panel2.Padding = new Padding(6, 0, 0, 0);
        split.Panel1.Controls.Add(_zonesGrid);
        split.Panel1.Controls.Add(zonesTitle);
        // Docking is laid out in reverse z-order, so bringing the Fill grid to the front docks it
        // last and it takes only the space left below the Top-docked title.
        _zonesGrid.BringToFront();
        split.Panel2.Controls.Add(_periodesGrid);
        split.Panel2.Controls.Add(_periodesTitle);
        _periodesGrid.BringToFront();
        // Minimum sizes and splitter position depend on the final size, known once loaded.
        Load += (_, _) =>
        {
            // Worked example for the distance set below: with a split 740 pixels wide, 740 * 45 /
            // 100 = 333 in integer arithmetic, so the zones panel gets 333 pixels and the holidays
            // panel the rest, both above these minimums.
            split.Panel1MinSize = 250;
            split.Panel2MinSize = 250;
            // Holidays get a little more space than zones.
            split.SplitterDistance = split.Width * 45 / 100;
        };

        // The zones grid is filled before SelectionChanged is hooked, so adding rows does not
        // rebuild the periods grid each time; the explicit call below then shows the zone selected
        // after filling, if any.
        FillZonesGrid();
        _zonesGrid.SelectionChanged += (_, _) => ShowPeriodes();
        ShowPeriodes();

        // A maximum width with zero height lets this auto-sized label wrap long messages onto
        // several lines instead of widening the button bar.
        _updateStatus = new Label
        {
            AutoSize = true,
            MaximumSize = new Size(560, 0),
            Anchor = AnchorStyles.Top | AnchorStyles.Left
        };

        _updateButton = new Button
        {
            Text = "Mettre à jour les données",
            AutoSize = true,
            MinimumSize = new Size(88, 28),
            Margin = new Padding(0, 0, 12, 0)
        };
        _updateButton.Click += OnUpdateClick;

        // WrapContents false keeps the button and its status label on a single row.
        var vacancesButtons = new FlowLayoutPanel
        {
            Dock = DockStyle.Bottom,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            WrapContents = false,
            Padding = new Padding(0, 8, 0, 0)
        };
        vacancesButtons.Controls.Add(_updateButton);
        vacancesButtons.Controls.Add(_updateStatus);

        vacancesTab.Controls.Add(split);
        vacancesTab.Controls.Add(vacancesButtons);
        vacancesTab.Controls.Add(_vacancesInfo);
        // Same z-order rule: the Fill split is docked last, after the Bottom buttons and the Top
        // info label.
        split.BringToFront();

        RefreshVacancesInfo();

        // Data updates can be disabled by policy; the button stays but is disabled.
        if (UpdatePolicy.IsDataUpdateDisabled())
        {
            // This runs after RefreshVacancesInfo and only sets the status label; with the button
            // disabled, OnUpdateClick cannot run.
            _updateButton.Enabled = false;
            _updateStatus.Text = "Les mises à jour des données sont gérées par votre administrateur.";
        }

        // Public holidays.
        _year = new NumericUpDown
        {
            Minimum = 1583,
            Maximum = 9999,
            Value = DateTime.Today.Year,
            Width = 80
        };
        // Each spinner change refills the whole public-holiday grid for the new year.
        _year.ValueChanged += (_, _) => FillJoursFeries();

        var feriesPanel = new FlowLayoutPanel
        {
            Dock = DockStyle.Top,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            WrapContents = false
        };
        feriesPanel.Controls.Add(new Label { Text = "Année :", AutoSize = true, Anchor = AnchorStyles.Left, Margin = new Padding(0, 6, 6, 0) });
        feriesPanel.Controls.Add(_year);
        feriesPanel.Controls.Add(new Label { Text = "France métropolitaine. Ces règles sont livrées avec l'add-in et ne changent qu'avec une nouvelle version.", AutoSize = true, Margin = new Padding(16, 6, 0, 0) });

        _joursFeriesGrid = CreateGrid("Date", "Nom", "Jour");

        feriesTab.Controls.Add(_joursFeriesGrid);
        feriesTab.Controls.Add(feriesPanel);
        // Docked last so the grid fills the space under the year panel.
        _joursFeriesGrid.BringToFront();

        FillJoursFeries();

        // Close button.
        var closeButton = new Button
        {
            Text = "Fermer",
            DialogResult = DialogResult.OK,
            AutoSize = true,
            MinimumSize = new Size(88, 28)
        };

        var buttonsPanel = new FlowLayoutPanel
        {
            Dock = DockStyle.Bottom,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            FlowDirection = FlowDirection.RightToLeft,
            Padding = new Padding(12)
        };
        buttonsPanel.Controls.Add(closeButton);

        Controls.Add(tabs);
        Controls.Add(buttonsPanel);
        // Docked last so the tabs fill what the bottom button bar leaves.
        tabs.BringToFront();

        // The close button serves as both accept and cancel button, so Enter and Escape both close
        // the dialog with DialogResult.OK.
        AcceptButton = closeButton;
        CancelButton = closeButton;

        // Keep focus off the grids: selection appears only on user interaction.
        foreach (var grid in new[] { _periodesGrid, _joursFeriesGrid })
        {
            // A grid on a tab that was not visible can regain a selection when it is shown;
            // posting the clear with BeginInvoke runs it after the current visibility change has
            // finished.
            grid.VisibleChanged += (_, _) =>
            {
                if (grid.Visible)
                {
                    BeginInvoke(() => ClearSelection(grid));
                }
            };
        }

        // Clears the selection once the window is first displayed, after the fills done in the
        // constructor.
        Shown += (_, _) =>
        {
            ClearSelection(_periodesGrid);
            ClearSelection(_joursFeriesGrid);
        };
    }

    /// <summary>
    /// Both steps are needed: ClearSelection removes highlighted rows but leaves a current cell,
    /// which setting CurrentCell to null removes.
    /// </summary>
    private static void ClearSelection(DataGridView grid)
    {
        grid.CurrentCell = null;
        grid.ClearSelection();
    }

    /// <summary>
    /// Adds one text column per header, in the order given. Sorting is disabled so rows stay in the
    /// order the fill methods add them.
    /// </summary>
    private static DataGridView CreateGrid(params string[] headers)
    {
        var grid = new DataGridView
        {
            Dock = DockStyle.Fill,
            ReadOnly = true,
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = false,
            AllowUserToResizeRows = false,
            RowHeadersVisible = false,
            SelectionMode = DataGridViewSelectionMode.FullRowSelect,
            MultiSelect = false,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
            BackgroundColor = SystemColors.Window,
            BorderStyle = BorderStyle.FixedSingle
        };
        foreach (var header in headers)
        {
            grid.Columns.Add(new DataGridViewTextBoxColumn
            {
                HeaderText = header,
                SortMode = DataGridViewColumnSortMode.NotSortable
            });
        }

        return grid;
    }

    /// <summary>
    /// Bold title docked at the top; callers add it after its grid and then bring the grid to the
    /// front.
    /// </summary>
    private static Label CreateSectionTitle(string text) => new()
    {
        Text = text,
        AutoSize = true,
        Dock = DockStyle.Top,
        Font = new Font(SystemFonts.MessageBoxFont, FontStyle.Bold),
        Padding = new Padding(0, 0, 0, 6)
    };

    /// <summary>
    /// Rows are ordered by the zone enum's underlying value. Each row keeps its zone data in Tag,
    /// which ShowPeriodes reads back.
    /// </summary>
    private void FillZonesGrid()
    {
        foreach (var zone in AddIn.VacancesCalendrier.Zones.OrderBy(z => z.Zone))
        {
            // Coverage bounds use the short date format of the current culture.
            var row = _zonesGrid.Rows.Add(ZoneLabel(zone.Zone), zone.DateMin.ToString("d"), zone.DateMax.ToString("d"));
            _zonesGrid.Rows[row].Tag = zone;
        }
    }

    /// <summary>
    /// Only Reunion gets an accented label; every other zone shows its enum member name.
    /// </summary>
    private static string ZoneLabel(ZoneVacances zone) => zone switch
    {
        ZoneVacances.Reunion => "Réunion",
        _ => zone.ToString()
    };

    private void ShowPeriodes()
    {
        _periodesGrid.Rows.Clear();

        // A deselection, or a row whose Tag is not zone data, leaves the grid empty and the title
        // blank.
        if (_zonesGrid.SelectedRows.Count == 0 || _zonesGrid.SelectedRows[0].Tag is not VacancesZoneDonnees zone)
        {
            _periodesTitle.Text = "";
            return;
        }

        _periodesTitle.Text = "Vacances de la zone " + ZoneLabel(zone.Zone);
        foreach (var periode in zone.Periodes.OrderBy(p => p.Debut))
        {
            // The Au column shows the day before Reprise, so a period whose Reprise falls on a
            // Monday displays the Sunday before it as its last day.
            _periodesGrid.Rows.Add(periode.Nom, periode.Debut.ToString("d"), periode.Reprise.AddDays(-1).ToString("d"));
        }

        // Clears any selection made while rows were being added.
        ClearSelection(_periodesGrid);
    }

    private void FillJoursFeries()
    {
        _joursFeriesGrid.Rows.Clear();
        // The spinner holds whole values between 1583 and 9999, so the int cast loses nothing; the
        // holiday rules come from AddIn.JourFerieRegles.
        foreach (var jour in JoursFeriesHelper.GetJoursFeries((int)_year.Value, AddIn.JourFerieRegles))
        {
            // The Jour column shows the full weekday name in the current culture through the dddd
            // format.
            _joursFeriesGrid.Rows.Add(jour.Date.ToString("d"), jour.Nom, jour.Date.ToString("dddd"));
        }

        ClearSelection(_joursFeriesGrid);
    }

    /// <summary>
    /// Origine "cache" is shown as downloaded, and any other origin as shipped with the add-in; a
    /// missing revision date is shown as "inconnue".
    /// </summary>
    private void RefreshVacancesInfo()
    {
        var loaded = AddIn.VacancesChargement;
        var origin = loaded.Origine == "cache" ? "téléchargées" : "livrées avec l'add-in";
        _vacancesInfo.Text = "Données en usage : " + origin + ", révision " + loaded.Donnees.Revision + Environment.NewLine +
                             "Dernière mise à jour des données : " + (loaded.Donnees.DateRevision is { } revision ? revision.ToString("d") : "inconnue");
        // A third line is added when new data has been downloaded but the running session still
        // uses what it loaded at startup.
        if (VacancesUpdater.RestartRequired)
        {
            _vacancesInfo.Text += Environment.NewLine + "Nouvelles données téléchargées : elles seront utilisées au prochain démarrage d'Excel.";
        }
    }

    /// <summary>
    /// The button is disabled for the whole await so a second click cannot start a parallel update.
    /// </summary>
    private async void OnUpdateClick(object? sender, EventArgs e)
    {
        _updateButton.Enabled = false;
        _updateStatus.Text = "Mise à jour en cours…";

        var status = await VacancesUpdater.UpdateAsync();

        // The form may be closed while the update runs; touching its controls after that would act
        // on disposed objects.
        if (IsDisposed)
        {
            return;
        }

        _updateButton.Enabled = true;
        // UpToDate together with RestartRequired means data was already downloaded earlier in this
        // session, so the restart message is shown again instead of "à jour". Any other status,
        // failures included, gets the connection error message.
        _updateStatus.Text = status switch
        {
            VacancesUpdateStatus.Updated => "Nouvelles données téléchargées. Redémarrez Excel pour les utiliser.",
            VacancesUpdateStatus.UpToDate when VacancesUpdater.RestartRequired => "Nouvelles données téléchargées. Redémarrez Excel pour les utiliser.",
            VacancesUpdateStatus.UpToDate => "Les données sont à jour.",
            _ => "Impossible de mettre à jour les données. Vérifiez votre connexion et réessayez."
        };
        // Refreshed so the info label picks up a new RestartRequired state.
        RefreshVacancesInfo();
    }
}
