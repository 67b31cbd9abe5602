/*
 * Defines the add-in's ribbon tab and the callbacks that Excel invokes by the names written in the
 * XML from GetCustomUI: button clicks, plus the enabled state, label and tips of the update
 * button. The ribbon handle captured in OnLoad and the pending update manifest are static.
 * ShowUpdate stores a manifest and queues Invalidate so Excel queries those getters again. Dialogs
 * open modally over Excel's main window.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Brimetor.Calendrier.Updates;
using ExcelDna.Integration;
using ExcelDna.Integration.CustomUI;

namespace Brimetor.Calendrier.ExcelAddIn;

[ComVisible(true)]
public sealed class Ribbon : ExcelRibbon
{
    private const uint MbOk = 0x00000000;
    /// <summary>
    /// MB_ICONINFORMATION passed alone, so the message box has the default single OK button.
    /// </summary>
    private const uint MbIconInformation = 0x00000040;

    private static IRibbonUI? ribbonUi;
    /// <summary>
    /// Written by ShowUpdate and read by the callbacks; those that use its members copy it into a
    /// local first, so the null test and the use see the same manifest.
    /// </summary>
    private static volatile UpdateManifest? update;

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int MessageBoxW(IntPtr hWnd, string text, string caption, uint type);

    public static void ShowUpdate(UpdateManifest manifest)
    {
        update = manifest;
        Refresh();
    }

    /// <summary>
    /// Invalidate is queued to run as a macro on Excel's thread; before OnLoad has stored the
    /// ribbon, ribbonUi is null and the call does nothing.
    /// </summary>
    public static void Refresh() => ExcelAsyncUtil.QueueAsMacro(() => ribbonUi?.Invalidate());

    public override string GetCustomUI(string ribbonId) =>
        """
        <customUI xmlns="http://schemas.microsoft.com/office/2009/07/customui" onLoad="OnLoad" loadImage="LoadImage">
          <ribbon>
            <tabs>
              <tab id="BrimetorCalendrierTab" label="Brimetor">
                <group id="BrimetorCalendrierGroup" label="Calendrier">
                  <button id="BrimetorCalendrierDocumentation" label="Documentation" size="large" imageMso="Help"
                          screentip="Documentation"
                          supertip="Ouvre la documentation de Brimetor Calendrier dans votre navigateur."
                          onAction="OnDocumentationClick" />
                  <button id="BrimetorCalendrierDonnees" label="Données" size="large" imageMso="TableInsert"
                          screentip="Données"
                          supertip="Affiche les données de vacances scolaires et de jours fériés utilisées par l'add-in, et permet de mettre à jour les vacances."
                          onAction="OnDonneesClick" />
                  <button id="BrimetorCalendrierAbout" label="À propos" size="large" imageMso="Info"
                          onAction="OnAboutClick" />
                  <button id="BrimetorCalendrierUpdate" size="large" image="UpdateAvailable" getEnabled="GetUpdateEnabled"
                          getLabel="GetUpdateLabel" getScreentip="GetUpdateScreentip" getSupertip="GetUpdateSupertip"
                          onAction="OnUpdateClick" />
                </group>
              </tab>
            </tabs>
          </ribbon>
        </customUI>
        """;

    public void OnDocumentationClick(IRibbonControl? control)
    {
        if (!Links.TryOpen(Links.Documentation))
        {
            // Falls back to a native message box on Excel's window that shows the address, so the
            // user can open it by hand.
            MessageBoxW(
                new IntPtr(ExcelDnaUtil.WindowHandle),
                "Impossible d'ouvrir le navigateur.\nLa documentation est disponible à l'adresse :\n" + Links.Documentation,
                "Brimetor Calendrier",
                MbIconInformation);
        }
    }

    public void OnLoad(IRibbonUI ribbon) => ribbonUi = ribbon;

    public bool GetUpdateEnabled(IRibbonControl? control) => update is not null;

    public string GetUpdateLabel(IRibbonControl? control) => update is not null ? "Nouvelle version disponible" : "Aucune mise à jour";

    public string GetUpdateScreentip(IRibbonControl? control) => update is not null
        ? "Une nouvelle version de Brimetor Calendrier est disponible"
        : "Aucune mise à jour";

    public string GetUpdateSupertip(IRibbonControl? control)
    {
        // ToString(3) gives major.minor.build, the same form used for the available version.
        var installed = typeof(Ribbon).Assembly.GetName().Version!.ToString(3);
        var available = update;
        if (available is not null)
        {
            return "Version installée : " + installed + "\n" +
                   "Version disponible : " + available.Version.ToString(3);
        }

        // Until the add-in is known to be up to date, the ribbon does not claim that it is.
        if (!SoftwareUpdateChecker.IsKnownUpToDate)
        {
            return "Version installée : " + installed + "\n" + "Aucune nouvelle version connue.";
        }

        return SoftwareUpdateChecker.GetUpToDateMessage(installed);
    }

    public void OnUpdateClick(IRibbonControl? control)
    {
        var available = update;
        if (available is null)
        {
            return;
        }

        // AbsoluteUri hands the shell the full escaped form of the download address.
        Process.Start(new ProcessStartInfo(available.DownloadUrl.AbsoluteUri)
        {
            UseShellExecute = true
        });
    }

    public void OnAboutClick(IRibbonControl? control)
    {
        using var form = new AboutForm();
        form.ShowDialog(new ExcelWindow(new IntPtr(ExcelDnaUtil.WindowHandle)));
    }

    public void OnDonneesClick(IRibbonControl? control)
    {
        using var form = new DonneesForm();
        // Passing Excel's window as owner makes the dialog modal to Excel and lets DonneesForm's
        // CenterParent position centre it there.
        form.ShowDialog(new ExcelWindow(new IntPtr(ExcelDnaUtil.WindowHandle)));
    }

    /// <summary>
    /// Minimal IWin32Window wrapper around the raw window handle from ExcelDna.
    /// </summary>
    private sealed class ExcelWindow(IntPtr handle) : IWin32Window
    {
        public IntPtr Handle { get; } = handle;
    }
}
