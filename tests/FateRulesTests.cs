/*
 * Checks FateRules through its static state: the marks, summary and open flag it gives for a
 * screen of fate cards, the base worths under each ruleset, and the worth file. The constructor
 * and Dispose both call Reset, so each test starts and ends at the defaults, whatever another test
 * left behind.
 */
using System.IO;

// FateRules, GameSetup and GameFinder keep state in statics, HOME and the current folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LabMate.Tests;

public sealed class FateRulesTests : IDisposable
{
    /// <summary>
    /// Every card sits at Y 600, so the tests tell marks apart by X alone.
    /// </summary>
    static FateCard Card(string fate, string row, int x, params string[] rewards) => new(fate, rewards, row, x, 600);

    public FateRulesTests() => Reset();
    public void Dispose() => Reset();

    static void Reset()
    {
        FateRules.FateWorth.Clear();
        FateRules.BossHeldMost.Clear();
        FateRules.Trade = false;
        FateRules.InMaps = true;
        FateRules.AskSamples = false;
        FateRules.LookMid = 0;
    }

    [Fact]
    public void OpenChoicePicksTheBestCardAndTagsTheSetWithAHeldCard()
    {
        // Three choice cards and one hand card. Open comes back true here, while the boss test
        // below, which has only bosshand cards, gets false.
        var (marks, summary, open) = FateRules.Marks([
            Card("Savage", "choice", 100, "Currency", "UniqueWeapon"),
            Card("Sanguine", "choice", 200, "Divination", "FireGear"),
            Card("Crowkeeper", "choice", 300, "Viscera", "Generic"),
            Card("Pestilent", "hand", 900, "Currency", "Gems")]);
        Assert.True(open);
        FateMark pick = Assert.Single(marks, m => m.Label == "Pick");
        // Savage at X 100 is picked. Its Currency reward also appears on the held Pestilent card,
        // which the SET tag marks.
        Assert.Equal((100, "SET  CURRENCY"), (pick.X, pick.Tag));
        Assert.Contains("-> Savage; slots 2; held: Pestilent", summary);
    }

    [Fact]
    public void ACardOfAHeldFateIsATwin()
    {
        var (marks, _, _) = FateRules.Marks([
            Card("Savage", "choice", 100, "UniqueJewel", "Generic"),
            Card("Sanguine", "choice", 200, "Generic"),
            Card("Savage", "hand", 900, "UniqueJewel", "Generic")]);
        // The Savage choice card matches the Savage card in hand, so its tag reads TWIN rather
        // than SET.
        Assert.Equal("TWIN  3 x UNIQUE JEWEL", marks.Single(m => m.X == 100).Tag);
    }

    [Fact]
    public void AtTheBossTheBestCardIsPlacedAndFullSlotsFrameConfirm()
    {
        List<FateCard> cards = [Card("Savage", "bosshand", 100, "Generic"), Card("Sanguine", "bosshand", 200, "UniqueJewel")];
        var (marks, summary, open) = FateRules.Marks(cards);
        Assert.False(open);
        Assert.Equal(200, Assert.Single(marks, m => m.Label == "Place").X);
        Assert.Contains("-> Sanguine [UniqueJewel]; free slots 1", summary);

        // With no slot free and LookMid still 0, nothing is marked. Setting LookMid to 480 yields
        // a single Confirm mark at that X.
        Assert.Empty(FateRules.Marks(cards, freeSlots: 0).Item1);   // no Lookout row in view: nothing to frame
        FateRules.LookMid = 480;
        (marks, summary, _) = FateRules.Marks(cards, freeSlots: 0);
        Assert.Equal(("Confirm", 480), (Assert.Single(marks).Label, marks[0].X));
        Assert.Contains("slots full", summary);

        cards.AddRange([Card("Savage", "slot", 500, "Generic"), Card("Sanguine", "slot", 600, "UniqueJewel")]);
        // Slot cards of both fates are added, and the Place mark still goes to Sanguine at X 200.
        Assert.Equal(200, Assert.Single(FateRules.Marks(cards).Item1, m => m.Label == "Place").X);   // both fates one copy short
    }

    [Fact]
    public void TheWorthFileKeepsOnlyWhatDiffersAndDropsRetiredDefaultsFromOldFiles()
    {
        string file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "worth.json");
        FateRules.SetWorth(file, "Currency", 9);
        // Gold given at its default is not written, Maps given as 15 is stored as 10, and the
        // write carries _v 3.
        FateRules.SetProfile(file, new() { ["Gold"] = 3, ["Maps"] = 15 });   // Gold's default is 3
        Assert.Equal("{\"Currency\":9,\"Maps\":10,\"_v\":3}", File.ReadAllText(file).Replace(" ", "").ReplaceLineEndings(""));
        // A null worth removes the entry, which puts the default back.
        FateRules.SetProfile(file, new() { ["Maps"] = null });
        Assert.DoesNotContain("Maps", File.ReadAllText(file));

        FateRules.FateWorth.Clear();
        File.WriteAllText(file, "{\"Currency\": 9, \"Gold\": 2}");   // an old file: no _v
        // Without _v, Load drops Currency 9 as an old default but keeps Gold 2. The same 9 in a
        // file with _v 3 is kept.
        FateRules.Load(file);
        Assert.Equal(["Gold"], FateRules.FateWorth.Keys);

        File.WriteAllText(file, "{\"Currency\": 9, \"_v\": 3}");   // the player's own 9 in a current file
        FateRules.Load(file);
        Assert.Equal(9, FateRules.FateWorth["Currency"]);
    }

    [Fact]
    public void RulesetsChangeTheBaseWorthsAndAskForSamples()
    {
        // The base worth of Currency is 3 by default, 6 outside maps, and 2 once trade is also on.
        Assert.Equal(3, FateRules.Base("Currency", false));
        FateRules.InMaps = false;
        Assert.Equal(6, FateRules.Base("Currency", false));
        FateRules.Trade = true;
        Assert.Equal(2, FateRules.Base("Currency", false));

        FateRules.AskSamples = true;
        var (marks, _, _) = FateRules.Marks([Card("Savage", "choice", 100, "Currency"), Card("Sanguine", "choice", 200, "FireGear")]);
        Assert.Equal("Sample", marks.Single(m => m.X == 200).Label);
    }
}
