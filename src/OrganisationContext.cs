/*
 * Caches one organisation from OrganisationService for five minutes, and a one-slot semaphore lets
 * only one caller refresh it at a time. A null or cancelled fetch keeps the cached value, while
 * Invalidate empties the cache so the next GetAsync fetches again.
 */
using LanvoLix.Services;
using LanvoLixApp.Model;

public sealed class OrganisationContext
{
    private readonly OrganisationService _service;
    private static readonly TimeSpan Ttl = TimeSpan.FromMinutes(5);

    private Organisation? _current;
    public Organisation? Current => _current;

    private readonly SemaphoreSlim _gate = new(1, 1);
    /// <summary>
    /// Starting at MinValue means the first call always misses the cache.
    /// </summary>
    private DateTimeOffset _expires = DateTimeOffset.MinValue;

    public OrganisationContext(OrganisationService service) => _service = service;

    public async Task<Organisation?> GetAsync(CancellationToken ct = default)
    {
        // Fresh cache? Return immediately.
        if (DateTimeOffset.UtcNow < _expires && _current is not null)
            return _current;

        // Allow one refresh at a time.
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // Double-check after acquiring the lock.
            if (DateTimeOffset.UtcNow < _expires && _current is not null)
                return _current;

            using var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            // The fetch ends when the caller's token fires or after 20 seconds, whichever comes
            // first.
            timeoutCts.CancelAfter(TimeSpan.FromSeconds(20));

            var fetched = await _service.GetOrganisation(timeoutCts.Token).ConfigureAwait(false);

            // Keep the previous value if nothing came back.
            if (fetched is null) return _current;

            _current = fetched;
            // A fetch finishing at time T stays fresh until T plus five minutes.
            _expires = DateTimeOffset.UtcNow + Ttl;
            return _current;
        }
        catch (OperationCanceledException)
        {
            // On cancellation or timeout, return the last good value.
            return _current;
        }
        finally
        {
            _gate.Release();
        }
    }

    public void Invalidate()
    {
        _current = null;
        _expires = DateTimeOffset.MinValue;
    }
}
