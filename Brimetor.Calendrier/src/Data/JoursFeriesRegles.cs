/*
 * Reads the embedded holiday-rules JSON from this assembly and returns it as a read-only list of
 * rules. LoadEmbedded reads the whole resource as text and passes it to TryParse. A missing
 * resource or a failed parse both throw InvalidOperationException instead of returning an empty
 * list.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Brimetor.Calendrier.Data;

/// <summary>Chargement centralisé des règles de jours fériés (ressource embarquée jours-feries.json).</summary>
public static partial class JoursFeriesRegles
{
    private const string ResourceName = "jours-feries.json";

    public static IReadOnlyList<JourFerieRegle> LoadEmbedded()
    {
        // GetManifestResourceStream returns null when no resource has exactly this name, and the
        // ?? turns that null into an exception.
        using var stream = typeof(JoursFeriesRegles).Assembly.GetManifestResourceStream(ResourceName)
                           ?? throw new InvalidOperationException("Ressource jours-feries.json introuvable.");
        using var reader = new StreamReader(stream);
        return TryParse(reader.ReadToEnd(), out var regles)
            ? regles
            : throw new InvalidOperationException("Ressource jours-feries.json invalide.");
    }

    private sealed record FichierDto(
        [property: JsonPropertyName("regles")] List<RegleDto> Regles);

    /// <summary>
    /// The fields are nullable, so a JSON key that is absent deserializes to null rather than 0.
    /// </summary>
    private sealed record RegleDto(
        [property: JsonPropertyName("nom")] string Nom,
        [property: JsonPropertyName("mois")] int? Mois,
        [property: JsonPropertyName("jour")] int? Jour,
        [property: JsonPropertyName("decalagePaques")] int? DecalagePaques,
        [property: JsonPropertyName("anneeDebut")] int? AnneeDebut,
        [property: JsonPropertyName("anneeFin")] int? AnneeFin);
}
