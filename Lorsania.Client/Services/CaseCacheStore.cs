/*
 * Keeps a JSON copy of the case list in cases_cache.json beside the executable. Save overwrites
 * the file and TryLoad reads it back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Lorsania.Shared;

namespace Lorsania.Client.Services;

public class CaseCacheStore {
    private static readonly string FilePath =
        Path.Combine(AppContext.BaseDirectory, "cases_cache.json");

    public void Save(IEnumerable<CaseSummary> cases) =>
        File.WriteAllText(FilePath, JsonSerializer.Serialize(cases));

    public List<CaseSummary> TryLoad() {
        if (!File.Exists(FilePath)) return [];
        // A missing file, a JSON null or malformed JSON all yield an empty list, but I/O errors
        // still propagate.
        try {
            return JsonSerializer.Deserialize<List<CaseSummary>>(File.ReadAllText(FilePath)) ?? [];
        } catch (JsonException) {
            return [];
        }
    }
}
