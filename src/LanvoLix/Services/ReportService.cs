using LanvoLix.MAUI.App.Utilities;
using System;
using System.Linq;

namespace LanvoLix.Services;

public class ReportService : ServiceBase
{
    public async Task<(string fileName, Stream fileStream)> DownloadCostsOverview(Guid userId, DateTime startDate, DateTime endDate)
    {
        var client = await BuildHttpClientAsync().ConfigureAwait(false);

        var userString = userId.ToString();

        var uicultureName = L10n.Locale().Substring(0, 2);
        var language = "en";
        if (uicultureName == "nl")
        {
            language = "nl";
        }
        // 1) Build the API route (date segments as "M-d-yyyy")
        var uri = new Uri(
            $"{App.ApiUrl}/{language}/DownloadCostsOverview/{userString}/{startDate.Month}-{startDate.Day}-{startDate.Year}/{endDate.Month}-{endDate.Day}-{endDate.Year}"
        );

        using var response = await RetryPolicies
            .GetRetryPolicy()
            .ExecuteAsync(() => client.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead));

        if (!response.IsSuccessStatusCode)
        {
            var text = await response.Content.ReadAsStringAsync();
            // A blank error body falls back to the status code and reason, for example "Download
            // failed: 404 Not Found".
            throw new Exception(string.IsNullOrWhiteSpace(text)
                ? $"Download failed: {(int)response.StatusCode} {response.ReasonPhrase}"
                : text);
        }

        // 2) Try to get the real file name from headers (RFC 5987 supported)
        string? headerName = null;
        var cd = response.Content.Headers.ContentDisposition;
        if (cd != null)
        {
            // The encoded filename* value wins over the plain filename when both are present.
            headerName = !string.IsNullOrWhiteSpace(cd.FileNameStar) ? cd.FileNameStar
                       : !string.IsNullOrWhiteSpace(cd.FileName)     ? cd.FileName
                       : null;
        }

        // 3) Sanitize or synthesize a filename
        var fileName = MakeSafeFileName(headerName, startDate, endDate);

        // 4) Stream into a MemoryStream so the caller can safely dispose HTTP responses
        var networkStream = await response.Content.ReadAsStreamAsync();

        try
        {
            // The MemoryStream is handed to the caller, who must dispose it; it stays valid after
            // the response is disposed.
            var ms = new MemoryStream();
            await networkStream.CopyToAsync(ms);
            ms.Position = 0;                                                // rewind for caller
            return (fileName, ms);
        }
        finally
        {
            // HttpClient will dispose the content, but this is safe and explicit
            await networkStream.DisposeAsync();
        }
    }

    private static string MakeSafeFileName(string? headerName, DateTime start, DateTime end)
    {
        // fallback if header missing
        var synthesized = $"CostsOverview_{start:yyyyMMdd}_to_{end:yyyyMMdd}.xlsx";
        // Header names may arrive quoted, so quotes and surrounding whitespace are removed before
        // checking.
        var candidate = (headerName ?? synthesized).Trim('"').Trim();

        // remove invalid characters
        foreach (var ch in Path.GetInvalidFileNameChars().Concat(new[] { '/', '\\', ':', '*', '?', '"', '<', '>', '|' }))
            candidate = candidate.Replace(ch, '-');

        // enforce extension
        if (!candidate.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase))
            candidate += ".xlsx";

        // final guard
        if (string.IsNullOrWhiteSpace(candidate))
            candidate = synthesized;

        return candidate;
    }
}
