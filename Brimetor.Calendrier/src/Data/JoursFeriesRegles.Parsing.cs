using System.Text.Json;

namespace Brimetor.Calendrier.Data;

public static partial class JoursFeriesRegles
{
    /// <summary>
    /// Reads the rules of a jours-feries.json file. False on invalid JSON, and on any rule that the
    /// JourFerieRegles table would refuse, so the file and the table accept the same rules.
    /// </summary>
    public static bool TryParse(string json, out IReadOnlyList<JourFerieRegle> regles)
    {
        regles = Array.Empty<JourFerieRegle>();
        FichierDto? fichier;
        try
        {
            fichier = JsonSerializer.Deserialize<FichierDto>(json);
        }
        catch (JsonException)
        {
            return false;
        }

        if (fichier?.Regles is null || !fichier.Regles.All(EstValide))
        {
            return false;
        }

        regles = fichier.Regles
            .Select(r => new JourFerieRegle(r.Nom, r.Mois, r.Jour, r.DecalagePaques, r.AnneeDebut, r.AnneeFin))
            .ToList();
        return true;
    }

    /// <summary>The CHECKs of the JourFerieRegles table, plus a name that is not blank.</summary>
    private static bool EstValide(RegleDto? regle) =>
        regle is not null
        && !string.IsNullOrWhiteSpace(regle.Nom)
        && ((regle.Mois is >= 1 and <= 12 && regle.Jour is >= 1 and <= 31 && regle.DecalagePaques is null)
            || (regle.Mois is null && regle.Jour is null && regle.DecalagePaques is not null))
        && !(regle.AnneeDebut > regle.AnneeFin);
}
