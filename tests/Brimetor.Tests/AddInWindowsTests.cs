/*
 * Opens the add-in's Données and À propos forms in the test process and checks what their controls
 * show, found by walking the whole control tree. Both tests share AddInFixture's static add-in
 * state, so they run one after the other in its collection.
 */
using System.Windows.Forms;
using Brimetor.Calendrier.ExcelAddIn;
using Xunit;

namespace Brimetor.Tests;

[Collection(nameof(AddInFixture))]
public sealed class AddInWindowsTests(AddInFixture addIn)
{
    [Fact]
    public void DonneesShowsTheZonesThePeriodsOfTheSelectedZoneAndTheYearsHolidays()
    {
        using var form = new DonneesForm();
        // Keys each grid by its first column's header. Zone, Vacances and Date are used below, and
        // a duplicate header would make ToDictionary throw.
        var grids = Controls(form).OfType<DataGridView>().ToDictionary(g => g.Columns[0].HeaderText);
        // The zone row is chosen in Shown, once the form is on screen, and the form is then closed
        // so that ShowDialog returns and the asserts read the filled grids.
        form.Shown += (_, _) =>
        {
            // Row 8 is the ninth and last zone, Réunion, as asserted below.
            grids["Zone"].CurrentCell = grids["Zone"].Rows[8].Cells[0];
            form.Close();
        };
        form.ShowDialog();

        Assert.Contains(Controls(form), c => c.Text.StartsWith("Données en usage : livrées avec l'add-in, révision 1"));
        Assert.Equal(9, grids["Zone"].Rows.Count);
        Assert.Equal(["Réunion", Day(2025, 9, 2), Day(2027, 6, 30)], Cells(grids["Zone"].Rows[8]));
        Assert.Contains("Vacances de la zone Réunion", Controls(form).Select(c => c.Text));
        // Reprise 2026-01-21: the last day of holidays shown is the day before.
        Assert.Equal(["Été austral", Day(2025, 12, 19), Day(2026, 1, 20)], Cells(grids["Vacances"].Rows[1]));

        // Eleven holidays for the current year. Dates and weekdays are compared in the current
        // culture's formats, so the test holds in any locale.
        Assert.Equal(11, grids["Date"].Rows.Count);
        var fete = new DateTime(DateTime.Today.Year, 7, 14);
        Assert.Equal([fete.ToString("d"), "Fête nationale", fete.ToString("dddd")], Cells(grids["Date"].Rows[6]));
    }

    [Fact]
    public void AboutShowsTheVersionTheSiteAndTheLogsFolderButton()
    {
        using var form = new AboutForm();
        var texts = Controls(form).Select(c => c.Text).ToList();

        Assert.Contains("Version 1.0.0", texts);
        Assert.Contains("Site web : https://brimetor.example/", texts);
        Assert.Contains("Ouvrir le dossier des logs", texts);
        Assert.Equal(Path.Combine(addIn.DataFolder, "logs"), Logging.Folder);
    }

    /// <summary>
    /// Depth-first walk that yields each control before its descendants, at every level.
    /// </summary>
    private static IEnumerable<Control> Controls(Control parent) =>
        parent.Controls.Cast<Control>().SelectMany(c => Controls(c).Prepend(c));

    private static string Day(int year, int month, int day) => new DateTime(year, month, day).ToString("d");

    private static IEnumerable<string> Cells(DataGridViewRow row) => row.Cells.Cast<DataGridViewCell>().Select(c => (string)c.Value);
}
