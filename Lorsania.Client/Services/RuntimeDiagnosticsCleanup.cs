using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace Lorsania.Client.Services;

public static class RuntimeDiagnosticsCleanup
{
    /// <summary>
    /// Allows for the gap between the recorded process start and the file system timestamps.
    /// </summary>
    private static readonly TimeSpan Tolerance = TimeSpan.FromSeconds(5);

    public static void RunForCurrentProcess()
    {
        // Only Unix-like systems get these files in the temp directory, so Windows is skipped.
        if (OperatingSystem.IsWindows())
        {
            return;
        }

        try
        {
            var processStartUtc = Process.GetCurrentProcess().StartTime.ToUniversalTime();
            Run(Path.GetTempPath(), Environment.ProcessId, processStartUtc);
        }
        catch
        {
            // La limpieza nunca debe impedir el inicio ni lanzar una excepcion
            // no controlada hacia su invocador.
        }
    }

    /// <summary>
    /// Deletes only this process's own empty debugger pipes and diagnostic sockets. Returns how
    /// many it deleted.
    /// </summary>
    public static int Run(string tempDirectory, int processId, DateTime processStartUtc)
    {
        var patterns = new[]
        {
            new Regex($"^clr-debug-pipe-{processId}-[0-9]+-(in|out)$", RegexOptions.CultureInvariant),
            new Regex($"^dotnet-diagnostic-{processId}-[0-9]+-socket$", RegexOptions.CultureInvariant)
        };
        int deleted = 0;

        foreach (var path in Directory.EnumerateFileSystemEntries(tempDirectory, "*", SearchOption.TopDirectoryOnly))
        {
            string name = Path.GetFileName(path);

            if (!Array.Exists(patterns, regex => regex.IsMatch(name)))
            {
                continue;
            }

            try
            {
                var entry = new FileInfo(path);

                // Directories and links with a matching name are left alone; only plain entries
                // are removed.
                if (entry.Attributes.HasFlag(FileAttributes.Directory))
                {
                    continue;
                }

                if (entry.Attributes.HasFlag(FileAttributes.ReparsePoint))
                {
                    continue;
                }

                // Pipes and sockets report a length of 0, so anything with content is not one of
                // them and is kept.
                if (entry.Length != 0)
                {
                    continue;
                }

                // Los diagnósticos son por proceso. La hora de creación evita tocar
                // restos de otra ejecución de la misma aplicación, ya cerrada.
                if (entry.CreationTimeUtc < processStartUtc - Tolerance)
                {
                    continue;
                }

                File.Delete(path);
                deleted++;
            }
            catch
            {
                // Otro proceso puede haber tomado el objeto entre la lista y el borrado.
            }
        }

        return deleted;
    }
}
