/*
 * Builds the Polly retry policy for HTTP calls. Transient HTTP failures (5xx, 408) and
 * HttpRequestExceptions are retried up to three times, so a request gets at most four attempts,
 * with a doubling delay. Each retry is logged to the console. The private helper classifies an
 * HttpRequestException by walking its inner-exception chain for cancellation, certain socket
 * errors or known name-resolution messages.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Net.Security;
using Polly;
using Polly.Extensions.Http;
using Polly.Retry;

namespace LanvoLix.MAUI.App.Utilities;

public static class RetryPolicies
{
    public static IAsyncPolicy<HttpResponseMessage> GetRetryPolicy()
        => HttpPolicyExtensions
           .HandleTransientHttpError()                                   // 5xx + 408
           .Or<HttpRequestException>(IsTransientNameResolutionOrNetworkHiccup)
           .WaitAndRetryAsync(
               retryCount: 3,
               sleepDurationProvider: attempt =>             // 100ms → 200ms → 400ms
                   TimeSpan.FromMilliseconds(100 * Math.Pow(2, attempt - 1)),
               onRetry: (outcome, timespan, attempt, ctx) =>
               {
                   // When an exception caused the retry, outcome.Result is null and the status
                   // prints empty. A request logs at most three lines, for example "Retry 2 after
                   // 200ms".
                   Console.WriteLine(
                       $"Retry {attempt} after {timespan.TotalMilliseconds:N0}ms; " +
                       $"status={(int?)outcome.Result?.StatusCode}");
               });

    // --- helpers ---------------------------------------------------------
    private static bool IsTransientNameResolutionOrNetworkHiccup(HttpRequestException ex)
    {
        // Links are checked from the outer exception inward, and the first link that qualifies
        // decides the result. A cancellation found before any socket or message match gives false,
        // even if a deeper link would match.
        for (Exception current = ex; current != null; current = current.InnerException)
        {
            // Do NOT retry if OperationCanceledException (like TaskCanceledException)
            if (current is OperationCanceledException)
            {
                return false;
            }

            if (current is SocketException se)             // cross-platform
            {
                // Only these five socket codes count. Any other code, such as a refused
                // connection, falls through to the message check on the same link.
                if (se.SocketErrorCode == SocketError.HostNotFound ||
                    se.SocketErrorCode == SocketError.TryAgain ||
                    se.SocketErrorCode == SocketError.NetworkUnreachable ||
                    se.SocketErrorCode == SocketError.TimedOut ||
                    se.SocketErrorCode == SocketError.ConnectionReset)
                {
                    return true;
                }
            }

            // Be lenient in case providers differ
            var msg = current.Message;
            // Each link's Message is searched for these substrings, ignoring case.
            if (msg.Contains("hostname nor servname provided", StringComparison.OrdinalIgnoreCase) ||  // iOS/macOS
                msg.Contains("nodename nor servname provided", StringComparison.OrdinalIgnoreCase) ||  // some stacks
                msg.Contains("Name or service not known", StringComparison.OrdinalIgnoreCase) ||      // Linux/Android
                msg.Contains("Temporary failure in name resolution", StringComparison.OrdinalIgnoreCase) ||
                msg.Contains("No such host is known", StringComparison.OrdinalIgnoreCase))            // Windows
            {
                return true;
            }
        }

        // Reached only when no link in the chain matched.
        return false;
    }
}
