using System.Text.Json;
using System.Text.Json.Serialization;

namespace LabMate;

/// <summary>One overlay's nudge: how far to move it and how much to scale it.</summary>
public sealed class OverlayPlace
{
    public int Dx { get; set; }
    public int Dy { get; set; }
    /// <summary>
    /// Scale defaults to 1, so an unset nudge leaves the size unchanged.
    /// </summary>
    public double Scale { get; set; } = 1;
}
