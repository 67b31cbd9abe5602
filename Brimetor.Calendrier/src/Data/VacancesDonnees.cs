/*
 * Turns the text of a vacances.json file into a checked dataset. TryParse deserializes it into the
 * private DTO records and requires a positive revision, then reads each zone through TryParseZone
 * and each date through TryParseDate. It stops at the first fault, with a French message in error.
 * Zones are read in file order, and each one is checked against those already accepted, so a zone
 * name appears at most once. ToCalendrier hands the same zone list to the calendar it builds.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Brimetor.Calendrier.Data;

/// <summary>
/// The school holidays dataset in its vacances.json form, as shipped with the library and as
/// published for download. A higher revision replaces a lower one.
/// </summary>
public sealed class VacancesDonnees
{
    /// <summary>
    /// The only date layout accepted when parsing, and the one Resume prints.
    /// </summary>
    private const string DateFormat = "yyyy-MM-dd";

    private VacancesDonnees(int revision, DateOnly? dateRevision, IReadOnlyList<VacancesZoneDonnees> zones)
    {
        Revision = revision;
        DateRevision = dateRevision;
        Zones = zones;
    }

    public int Revision { get; }
    public DateOnly? DateRevision { get; }
    public IReadOnlyList<VacancesZoneDonnees> Zones { get; }

    /// <summary>
    /// Reads and checks a vacances.json file, making the checks of the VacancesPeriodes and
    /// VacancesCalendrier tables. On a false return, donnees is null and error says why.
    /// </summary>
    public static bool TryParse(string json, out VacancesDonnees donnees, out string error)
    {
        // null! fills the out parameter on every failure path, so callers must read donnees only
        // after a true return.
        donnees = null!;
        FichierDto? fichier;
        try
        {
            fichier = JsonSerializer.Deserialize<FichierDto>(json);
        }
        catch (JsonException ex)
        {
            error = "JSON invalide : " + ex.Message;
            return false;
        }

        // is not > 0 rejects a missing revision (null) as well as zero or a negative number, so
        // Revision.Value at the end always has a value.
        if (fichier is null || fichier.Revision is not > 0)
        {
            error = "Révision absente ou non positive.";
            return false;
        }

        DateOnly? dateRevision = null;
        // An absent dateRevision stays null, but one that is present must parse or the whole file
        // is refused.
        if (fichier.DateRevision is not null)
        {
            if (!TryParseDate(fichier.DateRevision, out var date, out error))
            {
                return false;
            }

            dateRevision = date;
        }

        var zones = new List<VacancesZoneDonnees>();
        // A missing or null zones key reads as no zones, which still succeeds; Resume then gives
        // "0 zones".
        foreach (var zoneDto in fichier.Zones ?? [])
        {
            if (!TryParseZone(zoneDto, zones, out var zone, out error))
            {
                return false;
            }

            zones.Add(zone);
        }

        donnees = new VacancesDonnees(fichier.Revision.Value, dateRevision, zones);
        error = string.Empty;
        return true;
    }

    /// <summary>The coverage in one line for the log, for example "9 zones, 2025-09-02 to 2027-06-30".</summary>
    public string Resume() => Zones.Count == 0
        ? "0 zones"
        : $"{Zones.Count} zones, {Zones.Min(z => z.DateMin).ToString(DateFormat)} to {Zones.Max(z => z.DateMax).ToString(DateFormat)}";

    public VacancesCalendrier ToCalendrier() => new(Zones);

    /// <summary>
    /// lues holds the zones accepted so far; this method does not add to it, and the caller adds
    /// the zone after a true return.
    /// </summary>
    private static bool TryParseZone(ZoneDto? dto, List<VacancesZoneDonnees> lues, out VacancesZoneDonnees zone, out string error)
    {
        zone = null!;
        // Only the exact names of the table's Zone CHECK are accepted.
        if (dto?.Zone is null || !Enum.GetNames(typeof(ZoneVacances)).Contains(dto.Zone))
        {
            error = $"Zone inconnue : '{dto?.Zone}'.";
            return false;
        }

        // The name matched an enum name exactly, case included, so this parse cannot fail;
        // "Reunion" passes here but "réunion" does not.
        var nom = Enum.Parse<ZoneVacances>(dto.Zone);
        if (lues.Any(z => z.Zone == nom))
        {
            error = $"Zone en double : '{dto.Zone}'.";
            return false;
        }

        // A zone whose dateMin equals its dateMax covers a single day and is accepted.
        if (!TryParseDate(dto.DateMin, out var dateMin, out error) || !TryParseDate(dto.DateMax, out var dateMax, out error))
        {
            return false;
        }

        if (dateMin > dateMax)
        {
            error = $"Zone {dto.Zone} : dateMin {dto.DateMin} après dateMax {dto.DateMax}.";
            return false;
        }

        var periodes = new List<VacancesPeriode>();
        foreach (var periode in dto.Periodes ?? [])
        {
            // Refuses a null period entry as well as a null, empty or blank name.
            if (periode?.Nom is not { } nomPeriode || string.IsNullOrWhiteSpace(nomPeriode))
            {
                error = $"Zone {dto.Zone} : période sans nom.";
                return false;
            }

            if (!TryParseDate(periode.Debut, out var debut, out error) || !TryParseDate(periode.Reprise, out var reprise, out error))
            {
                return false;
            }

            // Reprise is exclusive, so a period needs at least one day: debut 2025-10-18 with
            // reprise 2025-10-18 is refused, and reprise 2025-10-19 gives one holiday day.
            if (debut >= reprise)
            {
                error = $"Zone {dto.Zone}, {periode.Nom} : le début {periode.Debut} n'est pas avant la reprise {periode.Reprise}.";
                return false;
            }

            periodes.Add(new VacancesPeriode(nom, nomPeriode, debut, reprise));
        }

        zone = new VacancesZoneDonnees(nom, dateMin, dateMax, periodes);
        return true;
    }

    /// <summary>
    /// With DateTimeStyles.None, null, surrounding spaces and any other layout all fail, and the
    /// error quotes the value as read.
    /// </summary>
    private static bool TryParseDate(string? value, out DateOnly date, out string error)
    {
        if (DateOnly.TryParseExact(value, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
        {
            error = string.Empty;
            return true;
        }

        error = $"Date invalide : '{value}' (format attendu {DateFormat}).";
        return false;
    }

    /// <summary>
    /// Keys are matched case-sensitively by name, so a key with other casing is ignored and reads
    /// as null, which the checks then report.
    /// </summary>
    private sealed record FichierDto(
        [property: JsonPropertyName("revision")] int? Revision,
        [property: JsonPropertyName("dateRevision")] string? DateRevision,
        [property: JsonPropertyName("zones")] List<ZoneDto?>? Zones);

    private sealed record ZoneDto(
        [property: JsonPropertyName("zone")] string? Zone,
        [property: JsonPropertyName("dateMin")] string? DateMin,
        [property: JsonPropertyName("dateMax")] string? DateMax,
        [property: JsonPropertyName("periodes")] List<PeriodeDto?>? Periodes);

    private sealed record PeriodeDto(
        [property: JsonPropertyName("nom")] string? Nom,
        [property: JsonPropertyName("debut")] string? Debut,
        [property: JsonPropertyName("reprise")] string? Reprise);
}
