namespace LabMate;

/// <summary>
/// One fate card seen on the game's screen. Row is choice, hand, bosshand or slot; X and Y are where it is.
/// Under is the percentage shown under each reward, and Combo says which rewards are set beads.
/// </summary>
public sealed record FateCard(string Fate, string[] Rewards, string Row, int X, int Y)
{
    /// <summary>
    /// These stay empty, never null, when the JSON leaves them out.
    /// </summary>
    public double[] Under { get; init; } = [];
    public bool[] Combo { get; init; } = [];
}

/// <summary>One mark to draw on a card. Label is Pick, Sample, Place, Confirm or empty.</summary>
public sealed record FateMark(int X, int Y, string Tooltip, int Score, string Label)
{
    public string Tag { get; init; } = "";
    public int Tier { get; init; }
}
