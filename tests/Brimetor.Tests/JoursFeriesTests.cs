/*
 * Checks the public holiday computation against the rule table embedded in the library. It covers
 * the list for one year, rules bounded by years, two holidays on one day, a rule whose date a year
 * lacks, the accepted year range, and the rules the parser refuses.
 */
using Brimetor.Calendrier;
using Brimetor.Calendrier.Data;
using Xunit;

namespace Brimetor.Tests;

public class JoursFeriesTests
{
    /// <summary>
    /// Loaded once and shared by every test in the class.
    /// </summary>
    private static readonly IReadOnlyList<JourFerieRegle> Regles = JoursFeriesRegles.LoadEmbedded();

    [Fact]
    public void Holidays2026()
    {
        var jours = JoursFeriesHelper.GetJoursFeries(2026, Regles);

        Assert.Equal(11, jours.Count);
        Assert.Contains(new JourFerie(new DateTime(2026, 4, 6), "Lundi de Pâques"), jours);
        Assert.Contains(new JourFerie(new DateTime(2026, 5, 14), "Ascension"), jours);
        Assert.Contains(new JourFerie(new DateTime(2026, 5, 25), "Lundi de Pentecôte"), jours);
        // The list must already be in date order.
        Assert.Equal(jours.OrderBy(j => j.Date), jours);
    }

    [Fact]
    public void BoundedRulesApplyOnlyWithinTheirYears()
    {
        Assert.Equal("Victoire 1945", JoursFeriesHelper.GetNomJourFerie(new DateTime(1955, 5, 8), Regles));
        Assert.Equal("Victoire 1945", JoursFeriesHelper.GetNomJourFerie(new DateTime(1990, 5, 8), Regles));
        Assert.False(JoursFeriesHelper.EstJourFerie(new DateTime(1970, 5, 8), Regles));
        Assert.Null(JoursFeriesHelper.GetNomJourFerie(new DateTime(1885, 6, 1), Regles));
    }

    [Fact]
    public void TwoHolidaysOnOneDayGiveTheFirstRuleAndMissingDatesAreSkipped()
    {
        // 2008: Ascension fell on 1 May.
        Assert.Equal("Fête du travail", JoursFeriesHelper.GetNomJourFerie(new DateTime(2008, 5, 1), Regles));
        // A 29 February rule gives no holiday in a non-leap year instead of failing, and it
        // matches in a leap year.
        var bissextile = new[] { new JourFerieRegle("29 février", 2, 29, null, null, null) };
        Assert.Empty(JoursFeriesHelper.GetJoursFeries(2026, bissextile));
        Assert.True(JoursFeriesHelper.EstJourFerie(new DateTime(2028, 2, 29), bissextile));
    }

    [Theory]
    [InlineData(1582)]
    [InlineData(10000)]
    public void YearsOutsideTheGregorianRangeAreRefused(int annee)
    {
        // 10000 is past DateTime's last year, 9999, and 1582 lies just below the lowest year
        // accepted.
        Assert.Throws<ArgumentOutOfRangeException>(() => JoursFeriesHelper.GetJoursFeries(annee, Regles));
    }

    [Theory]
    [InlineData("{")]
    [InlineData("""{"regles":[{"mois":1,"jour":1}]}""")]
    [InlineData("""{"regles":[{"nom":"X","mois":13,"jour":1}]}""")]
    [InlineData("""{"regles":[{"nom":"X","mois":1,"jour":32}]}""")]
    [InlineData("""{"regles":[{"nom":"X","mois":1,"jour":1,"decalagePaques":1}]}""")]
    [InlineData("""{"regles":[{"nom":"X","mois":1}]}""")]
    [InlineData("""{"regles":[{"nom":"X"}]}""")]
    [InlineData("""{"regles":[{"nom":"X","decalagePaques":1,"anneeDebut":2000,"anneeFin":1999}]}""")]
    public void RulesThatTheTableWouldRefuseAreRefused(string json)
    {
        // Each case breaks one rule: bad JSON, no name, month 13, day 32, a fixed date together
        // with an Easter offset, a missing day, no date at all, and an end year before the start
        // year.
        Assert.False(JoursFeriesRegles.TryParse(json, out _));
    }
}
