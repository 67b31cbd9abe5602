namespace Brimetor.Calendrier.Data;

/// <summary>
/// One public holiday rule: either a fixed month and day, or an offset in days from Easter
/// Sunday. AnneeDebut and AnneeFin bound the years in which the rule is in force; null means no
/// bound on that side.
/// </summary>
public sealed record JourFerieRegle(
    string Nom,
    int? Mois,
    int? Jour,
    int? DecalagePaques,
    int? AnneeDebut,
    int? AnneeFin);
