using System.IO;
using System.Text;
using System.Text.Json;

namespace LabMate;

/// <summary>How much YOU want each reward. 0 = ignore entirely,
/// 10 = the maximum.</summary>
static class FateRules
{
    public static readonly Dictionary<string, int> FateWorth = new();
    public const int ProfileRules = 2;
    /// <summary>Where the Lookout row sits in the current view (0 = not on this tab) - the
    /// Confirm mark is placed there.</summary>
    public static int LookMid { get; set; }
    /// <summary>Which ruleset the markers follow: trade (trading via Crafting) or passive
    /// income (merchant Supplies - more gold and map currency flow in).</summary>
    public static bool Trade { get; set; }
    /// <summary>How many of one fate have been seen at once, counting the copy in your slots -
    /// 0 = that fate has not been seen yet.</summary>
    public static readonly Dictionary<string, int> BossHeldMost = new();
    /// <summary>How many open-fate slots you get, read from the Labyrinth window's cycling frame -
    /// 2 without a Window of Reality crafted, 3 with one, 4+ with more.</summary>
    public static int Slots { get; set; } = 2;
    /// <summary>The cards200 forecast images are rendered smaller than the game's fate row -
    /// multiply their pixel positions by this before pasting marks (read off the frames).</summary>
    public static double LookScale { get; set; } = 1.0;
    static readonly HashSet<string> GearTags = new() { "FireGear", "ColdGear", "LightningGear",
        "ChaosGear", "CriticalGear", "ItemsPhysMod", "ItemsSpeedMod", "LifeGear", "DefensiveGear",
        "CorruptedGear" };
    // rewards used as beads in real boss sets - a card pool full of these is cheaper to buy.
    static readonly HashSet<string> UsuallyCombo = new() { "Currency", "Gold",
        "IncreasedRarityAffectedMonster", "UniqueJewellery", "Divination", "Essences", "Threads",
        "Maps", "Viscera", "Gems", "ExceptionalGems", "Transformative" };
    // the reward pool each gear line can write in
    static readonly Dictionary<string, string> DamageGear = new()
    {
        ["fire"] = "FireGear", ["cold"] = "ColdGear", ["lightning"] = "LightningGear",
        ["chaos"] = "ChaosGear", ["physical"] = "ItemsPhysMod", ["crit"] = "CriticalGear",
        ["speed"] = "ItemsSpeedMod",
    };
    static readonly Dictionary<string, string> DefenceGear = new()
    {
        ["life"] = "LifeGear", ["defences"] = "DefensiveGear",
    };
    static readonly string[] Weapons = { "Wand", "Staff", "Bow", "Sword", "Axe", "Mace", "Sceptre",
        "Dagger", "Claw", "FishingRod" };
    static readonly string[] OffHands = { "Shield", "Quiver" };
    static readonly string[] Armour = { "Helmet", "BodyArmour", "Gloves", "Boots" };
    static readonly string[] Jewellery = { "Belt", "Ring", "Amulet" };
    /// <summary>Readable words for the tooltip - the code aliases stay untouched.</summary>
    static readonly Dictionary<string, string> FateWords = new()
    {
        ["IncreasedRarityAffectedMonster"] = "Rarer drops",
        ["UniqueAuguryItem"] = "League unique",
        ["ItemsPhysMod"] = "Physical gear",
        ["ItemsSpeedMod"] = "Speed gear",
        ["Divination"] = "Divination cards",
        ["Generic"] = "Items",
        ["RareRanged"] = "Rare ranged weapon",
    };
    public static string FateWord(string reward)
    {
        if (FateWords.TryGetValue(reward, out var w)) return w;
        var sb = new StringBuilder();
        // Each inner capital becomes a space and a lower-case letter. For example, "FireGear"
        // becomes "Fire gear".
        foreach (char ch in reward)
            if (char.IsUpper(ch) && sb.Length > 0) sb.Append(' ').Append(char.ToLowerInvariant(ch));
            else sb.Append(ch);
        return sb.ToString();
    }
    /// <summary>Fates that carry a risk: points taken off the card's worth, and the reason
    /// shown in the tooltip.</summary>
    static readonly Dictionary<string, (int Lose, string Why)> Risky = new()
    {
        ["Savage"] = (3, "extra boss"),
        ["Pestilent"] = (3, "extra boss"),
        ["Sadist"] = (3, "extra boss"),
        ["Sanguine"] = (2, "boss regenerates"),
        ["Crowkeeper"] = (3, "one-shot explosion"),
    };
    /// <summary>Sets several worths at once - null puts a reward back on its default - and
    /// saves the file.</summary>
    public static void SetProfile(string file, Dictionary<string, int?> worths)
    {
        // Null drops the override, so Base applies again.
        foreach (var (r, w) in worths)
            if (w.HasValue) FateWorth[r] = Math.Clamp(w.Value, 0, 10); else FateWorth.Remove(r);
        SaveWorth(file);
    }
    /// <summary>0 = ignore and never put it in the box.</summary>
    public static void SetWorth(string file, string reward, int worth)
    {
        FateWorth[reward] = Math.Clamp(worth, 0, 10);
        SaveWorth(file);
    }
    private static void SaveWorth(string file)
    {
        try
        {
            // write only what differs from THIS code's default - a value copied from the page
            // while the code still carried yesterday's table would otherwise freeze an old
            // opinion into the file and hide every table change from then on.
            // _v: the table version this file was written under.
            var save = FateWorth.Where(p => Base(p.Key, false) != p.Value)
                                .OrderBy(p => p.Key).ToDictionary(p => p.Key, p => p.Value);
            // This must match the version check in Load. Files below it have their retired
            // defaults dropped on load.
            save["_v"] = 3;
            File.WriteAllText(file, JsonSerializer.Serialize(save, new JsonSerializerOptions { WriteIndented = true }));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
    }
    public static void Load(string file)
    {
        try
        {
            if (!File.Exists(file)) return;
            // A value that is not an integer makes the whole file fail to parse, and then nothing
            // from it is applied. Entries already in FateWorth are kept, never cleared.
            var d = JsonSerializer.Deserialize<Dictionary<string, int>>(File.ReadAllText(file));
            if (d == null) return;
            // the file carries its own version: no version or one below 3 = an old file
            bool oldFile = !d.ContainsKey("_v") || d["_v"] < 3;
            // in an old file a value equal to a retired default is dropped: the code holds
            // the defaults once - the old copies here would shadow every later change
            foreach (var (r, v) in d)
                if (r != "_v" && (!oldFile || ((!OldDefaults.TryGetValue(r, out int old) || old != v)
                                            && (!Table0816.TryGetValue(r, out int old0816) || old0816 != v))))
                    FateWorth[r] = Math.Clamp(v, 0, 10);
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException) { }
    }
    // retired defaults - a value in an old file that still equals one of these was never yours.
    static readonly Dictionary<string, int> OldDefaults = new()
    {
        ["Currency"] = 9,
        ["UniqueAuguryItem"] = 9,
        ["Viscera"] = 8,
        ["Divination"] = 7,
        ["ExceptionalGems"] = 7,
        ["IncreasedRarityAffectedMonster"] = 6,
        ["Essences"] = 6, ["Threads"] = 6, ["Maps"] = 6, ["Transformative"] = 6,
        ["UniqueJewel"] = 6, ["UniqueJewellery"] = 6,
        ["Gold"] = 5, ["UniqueWeapon"] = 5, ["UniqueArmour"] = 5,
        ["UniqueFlask"] = 4, ["Gems"] = 4, ["Generic"] = 3,
    };
    // the 0816 table, retired as well.
    static readonly Dictionary<string, int> Table0816 = new()
    {
        ["UniqueAuguryItem"] = 9, ["Viscera"] = 8, ["UniqueJewellery"] = 8, ["UniqueJewel"] = 8,
        ["UniqueWeapon"] = 7, ["UniqueArmour"] = 7, ["Currency"] = 7, ["Divination"] = 7,
        ["ExceptionalGems"] = 7, ["IncreasedRarityAffectedMonster"] = 6, ["Essences"] = 6,
        ["Threads"] = 6, ["Maps"] = 6, ["Transformative"] = 6,
        ["Gold"] = 5, ["UniqueFlask"] = 5, ["Gems"] = 4, ["Generic"] = 3,
    };
    /// <summary>
    /// set means the reward is being paid as a finished set bead. For example, with passive income
    /// in maps, Currency is 3 alone and 8 in a set.
    /// </summary>
    public static int Base(string reward, bool set)
    {
        if (Trade)
            return reward switch
            {
                "ExceptionalGems" => 9, // labyrinth trial gem
                "Currency" => set ? 8 : 2,
                "UniqueJewel" => 7,
                "UniqueJewellery" or "UniqueWeapon" or "UniqueArmour" => set ? 6 : 2,
                "IncreasedRarityAffectedMonster" => InMaps ? (set ? 3 : 1) : (set ? 5 : 3),
                "Viscera" => InMaps ? 3 : 2,
                "UniqueFlask" => 4,
                "Divination" => 3,
                "Transformative" => 3, // catalysts, deafening essences, fossils
                "Threads" or "Gems" => 2,
                "Gold" or "Maps" or "UniqueAuguryItem" => 1,
                _ => 1,
            };
        return reward switch
        {
            "ExceptionalGems" => 9,
            "Viscera" => InMaps ? 8 : 9,
            "Currency" => set ? 8 : (InMaps ? 3 : 6),
            "UniqueJewel" => 7,
            "UniqueJewellery" or "UniqueWeapon" or "UniqueArmour" => set ? 7 : (InMaps ? 4 : 6),
            "IncreasedRarityAffectedMonster" => InMaps ? (set ? 3 : 1) : (set ? 6 : 3),
            "UniqueAuguryItem" => InMaps ? 4 : 6,
            "Transformative" => 5,
            "UniqueFlask" => 5,
            "Threads" => InMaps ? 5 : 2,
            "Gems" => set ? 5 : 4,
            "Gold" => InMaps ? 3 : 6,
            "Divination" => 4,
            "Maps" => 3,
            "Generic" => 3,
            _ => 3,
        };
    }
    /// <summary>Whether you run maps - changes several base worths.</summary>
    public static bool InMaps { get; set; } = true;
    /// <summary>Extra warning added to the tooltip of the card to place first.</summary>
    public static string BossWarning { get; set; } = "";
    /// <summary>
    /// A worth the user set replaces both the single and the set default.
    /// </summary>
    private static int Worth(string reward, bool set) =>
        FateWorth.TryGetValue(reward, out var w) ? w : Base(reward, set);
    /// <summary>Current worth data for the UI - highest first.</summary>
    public static List<object> WorthList(IEnumerable<string> rewards) =>
        rewards.OrderByDescending(r => Worth(r, false)).ThenBy(FateWord)
               .Select(r => (object)new { key = r, word = FateWord(r), worth = Worth(r, false) }).ToList();
    internal static int BaseSlotCount() => 1;
    /// <summary>Star rating of a score, 1 to 5.</summary>
    public static int Stars(int score) => score >= 13 ? 5 : score >= 9 ? 4 : score >= 6 ? 3 : score >= 4 ? 2 : 1;
    public static bool AskSamples { get; set; }
    private static bool Sample(FateCard c) =>
        AskSamples && c.Rewards.Any(GearTags.Contains);
    /// <summary>Whether any of these cards offers gear.</summary>
    public static bool HasGearLine(IEnumerable<FateCard> cards) =>
        cards.Any(c => c.Rewards.Any(GearTags.Contains));
    static readonly Dictionary<string, double[]> seenUnder = new(); // a card falls as you go along - remember the lowest
    private static List<FateCard> Sorted(List<FateCard> cards)
    {
        // Learned percentages are wiped wholesale past 300 keys, and then cards fall back to the
        // usual list until they are seen again.
        if (seenUnder.Count > 300) seenUnder.Clear(); // fates pass on, new ones come - keep the memory short
        return cards.Select(c =>
        {
            // The key holds the rewards in order, so the same rewards shown in another order are
            // learned separately.
            var key = c.Fate + "|" + string.Join(",", c.Rewards);
            // not only the forecast row: the afterpick row has falling percentages TOO - learn them
            if ((c.Row is "choice" or "bosshand") && c.Under.Length == c.Rewards.Length)
                seenUnder[key] = seenUnder.TryGetValue(key, out var sn) && sn.Length == c.Under.Length
                    ? sn.Zip(c.Under, Math.Min).ToArray() : c.Under;
            // A reward counts as a bead when its lowest seen percentage is 5% or more. For
            // example, a reward that once showed 0.04 stops counting. Unseen cards fall back to
            // the usual list.
            return c with { Combo = seenUnder.TryGetValue(key, out var p) ? p.Select(u => u >= 0.05).ToArray()
                : c.Rewards.Select(UsuallyCombo.Contains).ToArray() };
        }).ToList();
    }
    /// <summary>Whether reward i counts as a set bead - learned from the shown percentages,
    /// else the usual list.</summary>
    private static bool IsCombo(FateCard c, int i) =>
        i < c.Combo.Length ? c.Combo[i] : UsuallyCombo.Contains(c.Rewards[i]);
    /// <summary>Plain worth after set beads are paid and skip risks are charged.</summary>
    private static int Plain(FateCard c) =>
        c.Rewards.Where((_, i) => !IsCombo(c, i)).Sum(r => Worth(r, false))
        - (Risky.TryGetValue(c.Fate, out var ry) ? ry.Lose : 0);
    /// <summary>Score of one card: plain worth, plus half of each set bead when your slots
    /// can hold enough copies to finish that set.</summary>
    public static int FateScore(FateCard c) => Math.Max(1, Plain(c) + c.Rewards
        .Select((r, i) => IsCombo(c, i) && Need(c, i) <= Slots ? Worth(r, true) / 2 : 0).Sum());
    // most set beads need two copies, some need three
    static int Need(FateCard c, int i) => NeedsThree.Contains((c.Fate, c.Rewards[i])) || AlwaysThree.Contains(c.Rewards[i]) ? 3 : 2;
    static readonly HashSet<(string, string)> NeedsThree = new();
    static readonly HashSet<string> AlwaysThree = new() { "ExceptionalGems" };
    /// <summary>Worth of a group of placed fates: a fate held twice counts three times, and
    /// the set beads pay once enough of them come together.</summary>
    private static int Worth(IReadOnlyList<FateCard> placed, bool open)
    {
        // more than three copies of one fate can never be placed
        if (placed.GroupBy(c => c.Fate).Any(g => g.Count() > 3)) return int.MinValue / 2;
        int w = 0;
        var beads = new Dictionary<string, int>();
        var beadNeed = new Dictionary<string, int>();
        var byFate = placed.GroupBy(c => c.Fate).ToList();
        foreach (var g in byFate)
        {
            bool held2 = g.Count() >= 2;
            // The second copy is skipped because the first copy of a held pair is already weighted
            // three times. Its rewards must not be added again.
            foreach (var c in g.Where((_, k) => k != 1))
            {
                w += Plain(c) * (held2 ? 3 : 1);
                for (int i = 0; i < c.Rewards.Length; i++)
                    if (IsCombo(c, i))
                    {
                        beads[c.Rewards[i]] = beads.GetValueOrDefault(c.Rewards[i]) + (held2 ? 3 : 1);
                        // The need starts at 2. If any card marks the reward as needing three, the
                        // whole group needs three.
                        beadNeed[c.Rewards[i]] = Math.Max(beadNeed.GetValueOrDefault(c.Rewards[i], 2), Need(c, i));
                    }
            }
        }
        // Integer division pays a set once per full group. For example, 6 beads needing 2 pay
        // three times, and 5 beads needing 3 pay once. An unfinished set pays half its worth, and
        // only while the row is open and the slots could still hold enough copies.
        foreach (var (r, k) in beads)
            w += k >= beadNeed[r] ? Worth(r, true) * (k / beadNeed[r])
               : open && beadNeed[r] <= Slots ? Worth(r, true) / 2 : 0;
        return w + (byFate.Count >= 3 ? 6 : 0); // three different fates earn a bonus
    }
    /// <summary>The richest choice of at most <paramref name="slots"/> cards - on a tie the one
    /// with fewer cards.</summary>
    private static (List<FateCard>, int) Best(List<FateCard> cards, int slots, bool open)
    {
        (List<FateCard>, int) best = (new List<FateCard>(), 0);
        void Try(List<FateCard> chosen)
        {
            // The empty choice scores 0 and is the starting best, so a group that sums below zero
            // is never picked.
            int w = Worth(chosen, open);
            if (w > best.Item2 || w == best.Item2 && chosen.Count < best.Item1.Count)
                best = (chosen.ToList(), w);
            // The search tries every order of every subset up to the slot count, so its cost grows
            // with the number of cards raised to the slot count.
            if (chosen.Count >= slots) return;
            foreach (var c in cards)
                if (!chosen.Contains(c))
                {
                    // Add, recurse, then remove, so that chosen is back to its old contents for
                    // the next card.
                    chosen.Add(c);
                    Try(chosen);
                    chosen.RemoveAt(chosen.Count - 1);
                }
        }
        Try(new List<FateCard>());
        return best;
    }
    public static (List<FateMark>, string, bool) Marks(List<FateCard> seen, int openSlots = -1, int freeSlots = -1)
    {
        // A larger measured slot count raises Slots. A smaller one never lowers it.
        if (openSlots > Slots) Slots = openSlots;
        var sorted = Sorted(seen);
        var choice = sorted.Where(c => c.Row == "choice").ToList();
        var held = sorted.Where(c => c.Row is "hand" or "bosshand").ToList();
        // The choice row is only treated as open with at least two cards. Otherwise the boss-hand
        // cards are rated.
        bool open = choice.Count >= 2;
        var rated = open ? choice : sorted.Where(c => c.Row == "bosshand").ToList();
        if (rated.Count == 0) return (new(), "", open);
        string TagFor(FateCard c)
        {
            // The tag is only given when the card would be part of the richest group it forms with
            // the held cards.
            var pick = Best([.. held, c], Slots, true).Item1;
            if (!pick.Contains(c)) return "";
            if (pick.Any(o => !ReferenceEquals(o, c) && o.Fate == c.Fate))
            {
                var lead = pick.First(o => o.Fate == c.Fate);
                // This is the best non-bead reward of the first copy. A held pair counts it three
                // times, hence the label.
                var top = lead.Rewards.Where((_, i) => !IsCombo(lead, i)).OrderByDescending(r => Worth(r, false)).FirstOrDefault();
                return top != null ? "TWIN  3 x " + FateWord(top).ToUpperInvariant() : "TWIN";
            }
            for (int i = 0; i < c.Rewards.Length; i++)
                if (IsCombo(c, i) && pick.Any(o => !ReferenceEquals(o, c) && o.Rewards.Where((_, j) => IsCombo(o, j)).Contains(c.Rewards[i])))
                    return "SET  " + FateWord(c.Rewards[i]).ToUpperInvariant();
            return "";
        }
        if (open)
        {
            int now = Best(held, Slots, true).Item2;
            // This is how much the best held group grows when this card joins it. It can be zero
            // or negative.
            int GainFor(FateCard c) => Best([.. held, c], Slots, true).Item2 - now;
            // The greater of the card's own score and its gain, so a card that adds nothing to the
            // group still shows its own worth.
            int ValueOf(FateCard c) => Math.Max(FateScore(c), GainFor(c));
            var best = rated.OrderByDescending(GainFor).ThenByDescending(FateScore).ThenByDescending(Plain)
                .ThenByDescending(c => c.Rewards.Select((r, i) => Worth(r, IsCombo(c, i))).DefaultIfEmpty(0).Max()).First();
            bool IsTiedWithBest(FateCard c) => GainFor(c) == GainFor(best) && FateScore(c) == FateScore(best);
            // Tier 2 is for four or more stars, and tier 1 for three. A tagged card gets at least
            // tier 1, and tier 2 once it adds 9 or more.
            int TierFor(FateCard c, string tag) => Math.Max(Stars(ValueOf(c)) >= 4 ? 2 : Stars(ValueOf(c)) == 3 ? 1 : 0,
                tag.Length > 0 ? GainFor(c) >= 9 ? 2 : 1 : 0);
            bool tied = rated.Count(IsTiedWithBest) > 1;
            // The Sample label takes precedence over Pick for gear cards when samples are asked
            // for.
            var choiceMarks = rated.Select(c => { var tag = TagFor(c); return new FateMark(c.X, c.Y, CardTooltip(c), ValueOf(c), Sample(c) ? "Sample" : ReferenceEquals(c, best) ? "Pick" : "") { Tag = tag, Tier = TierFor(c, tag) }; }).ToList();
            return (choiceMarks, string.Join(" | ", rated.Select(c => $"{CardHeadline(c)} {FateScore(c)} adds {GainFor(c)}")) + $" -> {best.Fate}{(tied ? " (tie)" : "")}; slots {Slots}" + (held.Count > 0
                    ? "; held: " + string.Join(", ", held.Select(CardHeadline)) : ""), open);
        }
        var inSlots = sorted.Where(c => c.Row == "slot").Select(c => c.Fate).ToHashSet();
        // This is the worth if the fate ends up held three times. 3 / Need is 1 for both 2 and 3,
        // so each bead is paid exactly once.
        int Tripled(FateCard c) => Plain(c) * 3 + c.Rewards.Select((r, i) => IsCombo(c, i) ? Worth(r, true) * (3 / Need(c, i)) : 0).Sum();
        int SlotsLeft(string fate)
        {
            if (!inSlots.Contains(fate)) return 0;
            // This is the most copies ever seen minus those on offer now, and never below 1 once
            // the fate sits in a slot. For example, a most-seen of 3 with two copies offered gives
            // 1.
            return Math.Max(1, BossHeldMost.GetValueOrDefault(fate) - rated.Count(c => c.Fate == fate));
        }
        // -1 means no measurement, and one free slot is assumed then.
        int free = freeSlots >= 0 ? freeSlots : 1; // measured free slot count from the game's cycling frame (-1 = replay)
        // This must run before the filter below. SlotsLeft reads BossHeldMost when it is called,
        // so this update already counts the copies on offer now.
        foreach (var g in rated.GroupBy(c => c.Fate))
            BossHeldMost[g.Key] = Math.Max(BossHeldMost.GetValueOrDefault(g.Key), g.Count() + (inSlots.Contains(g.Key) ? 1 : 0));
        // Fates still needing three or more copies are dropped from the rating.
        rated = rated.Where(c => SlotsLeft(c.Fate) < 3).ToList();
        var oneLeft = rated.OrderByDescending(c => SlotsLeft(c.Fate) == 1 ? Tripled(c) : 0).ThenByDescending(FateScore).FirstOrDefault(c => SlotsLeft(c.Fate) == 1);
        var twoLeft = rated.OrderByDescending(c => SlotsLeft(c.Fate) == 2 ? Tripled(c) : 0).ThenByDescending(FateScore).FirstOrDefault(c => SlotsLeft(c.Fate) == 2);

        // Only fates not yet in a slot compete here, limited to the measured free slots. Passing
        // open = false gives unfinished sets no half credit.
        var newBest = Best(rated.Where(c => SlotsLeft(c.Fate) == 0).ToList(), free, false);
        // A fate one copy from done always wins. A fate two copies from done wins only if it beats
        // the best placement among new fates.
        var place = oneLeft != null ? new List<FateCard>() { oneLeft }
            : (twoLeft != null && Tripled(twoLeft) >= newBest.Item2 ? new() { twoLeft } : newBest.Item1);

        // With no free slot, or nothing to place while slots are filled, only Confirm is marked.
        // With empty slots and nothing to place, the plain marks are still returned.
        if (free <= 0 || (place.Count == 0 && inSlots.Count > 0))
        {
            string idle = string.Join(" | ", rated.Select(c => $"{CardHeadline(c)} {FateScore(c)}")) + " -> "
                + (free <= 0 ? "slots full" : "nothing left to place") + ", Confirm framed; in slots: "
                + string.Join(", ", inSlots);
            // The y position of 710 is in forecast pixels, so it is scaled like every other mark.
            return (LookMid <= 0 ? new() : [new(LookMid, (int)Math.Round(710 * LookScale), "", 0, "Confirm") { Tier = 2 }], idle, open);
        }

        var marks = rated.Select(c =>
        {
            bool twin = inSlots.Contains(c.Fate) || place.Contains(c) && place.Any(o => !ReferenceEquals(o, c) && o.Fate == c.Fate);
            int stars = Stars(FateScore(c));
            // Only the card to place first carries the boss warning.
            bool first = place.Count > 0 && ReferenceEquals(place[0], c);
            return new FateMark(c.X, c.Y, CardTooltip(c) + (first && BossWarning.Length > 0 ? "\n" + BossWarning : ""),
                    FateScore(c), first ? "Place" : "")
            { Tag = twin ? "TWIN" : "", Tier = Math.Max(stars >= 4 ? 2 : stars == 3 ? 1 : 0, twin ? 1 : 0) };
        }).ToList();
        string view = string.Join(" | ", rated.Select(c => $"{CardHeadline(c)} {FateScore(c)}")) + $" -> {(place.Count == 0 ? "nothing to place" : string.Join(", then ", place.Select(CardHeadline)))}; free slots {free} of {Slots}"
                + (inSlots.Count > 0 ? "; in slots: " + string.Join(", ", inSlots) : "");
        return (marks, view, open);
    }
    internal static string CardTooltip(FateCard c) =>
        string.Join("\n", c.Rewards.Select((r, i) => FateWord(r) + (IsCombo(c, i) ? " (set)"
            : r.StartsWith("Unique", StringComparison.Ordinal) && r != "UniqueAuguryItem" ? ", hover: valuable?" : "")))
        + (Risky.TryGetValue(c.Fate, out var ry) ? ", " + ry.Why : "");
    internal static string CardHeadline(FateCard c) =>
        c.Fate + " [" + string.Join(", ", c.Rewards.Select((r, i) => r + (IsCombo(c, i) ? "*" : ""))) + "]";
}
