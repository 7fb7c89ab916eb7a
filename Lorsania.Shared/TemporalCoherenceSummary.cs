using System;
using System.Collections.Generic;

namespace Lorsania.Shared;

/// <summary>
/// Lightweight view of the latest temporal-coherence classification for a
/// document, surfaced read-only.
/// </summary>
public record TemporalCoherenceSummary(
    bool Coherent,
    List<string> Issues,
    DateTime? MarkedUtc);
