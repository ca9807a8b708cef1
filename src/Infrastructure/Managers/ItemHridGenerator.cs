/*
 * Hands out item HRIDs for one vault, content type and folder, reserving them with the vault where
 * possible. The path is decided once and cached: the server generates and reserves names in a
 * single call when both the client option and a vault feature allow it; otherwise a client-side
 * name generator produces candidates that are then reserved, keeping only accepted ones.
 * Synchronous callers draw from a shared queue that PrepareMultipleItemHrids fills in batches,
 * while the async single-name request uses its own queue and leaves the shared one untouched. The
 * folder's naming scheme is validated, and replaced if invalid, during construction.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Altium.Sdk.DxpAppServer;
using ComponentLib;
using DXP;
using SingleComponentEditor.Infrastructure.Helpers;
using static DXP.GlobalVars;

namespace SingleComponentEditor.Infrastructure.Managers;

internal class ItemHridGenerator
{
    /// <summary>
    /// Filled by PrepareMultipleItemHrids and drained by GetNextReservedHrid; additions may run on
    /// thread-pool continuations after ConfigureAwait(false).
    /// </summary>
    private readonly ConcurrentQueue<string> itemHridQueue = new();

    private readonly IEDMS_Vault vault;
    private readonly string contentTypeGuid;
    private readonly IULB_Folder ulbFolder;

    /// <summary>
    /// Set by InitClientSideGenerator and used only on the client-side path.
    /// </summary>
    private IULB_ContentType ulbContentType;
    private IBatchItemNameGenerator generator;
    private bool isInitialized;
    /// <summary>
    /// Null until IsServerHridGenerationAllowed first reads it, then fixed for this object's
    /// lifetime.
    /// </summary>
    private bool? isServerHridGenerationAllowed = null;

    public ItemHridGenerator(IEDMS_Vault vault, string contentTypeGuid, IULB_Folder ulbFolder)
    {
        this.vault = vault;
        this.contentTypeGuid = contentTypeGuid;
        this.ulbFolder = ulbFolder;

        // The default is written back into the caller's folder object, so later GetNamingScheme
        // calls on both paths return it.
        if (!EDesignData.ValidateNamingScheme(ulbFolder.GetNamingScheme()))
        {
            // Fall back to a default naming scheme if invalid
            ulbFolder.SetNamingScheme("$CONTENT_TYPE_CODE-{00000}");
        }
    }

    private bool IsServerHridGenerationAllowed
    {
        get
        {
            if (!isServerHridGenerationAllowed.HasValue)
            {
                // Both conditions must hold; the vault feature query runs only when the client
                // option is on.
                isServerHridGenerationAllowed = GlobalVars.Client.GetInternalOptions().ReadBoolean("UseServerItemHRIDGenerator")
                                                && vault.IsFeatureSupported("HRIDGenerationForClientSupport");
            }
            return isServerHridGenerationAllowed.Value;
        }
    }

    public string GetNextReservedHrid()
    {
        string itemHrid;
        // Each failed dequeue triggers a blocking refill of one name, so the loop repeats until a
        // name is queued.
        while (!itemHridQueue.TryDequeue(out itemHrid))
        {
            PrepareMultipleItemHrids(1);
        }

        return itemHrid;
    }

    public async Task<string> GetNextReservedHridAsync(CancellationToken token)
    {
        // The server path returns an empty string when the server hands back no names.
        if (IsServerHridGenerationAllowed)
        {
            return await ServerGenerateAndReserveItemHridAsync().ConfigureAwait(false);
        }

        string hrid = string.Empty;

        try
        {
            // Passing false starts the vault counter retrieval without blocking, which is why the
            // loop below polls.
            InitClientSideGenerator(false);

            // Ensure that the generator has retrieved the HRID counter from vault
            while (generator.IsRunning())
            {
                // A cancelled delay throws, and the catch below turns that into an empty result.
                await Task.Delay(TimeSpan.FromMilliseconds(200), token).ConfigureAwait(true);
                token.ThrowIfCancellationRequested();
            }

            // A local queue keeps this name out of the shared batch queue used by
            // GetNextReservedHrid.
            var queue = new ConcurrentQueue<string>();
            var isSuccessfully = await PrepareMultipleItemHridsInternal(queue, 1, token).ConfigureAwait(false);
            if (isSuccessfully
                && queue.TryDequeue(out hrid))
            {
                return hrid;
            }
        }
        catch (OperationCanceledException)
        {
            // We may have left the asynchronous GetItemNameGenerator running if user cancelled the request
            // This will throw an exception if we then use the generator to obtain new HRIDs
            if (generator.IsRunning())
            {
                generator.ClearAll();
            }
        }

        // Empty after cancellation or when preparation reported failure; an
        // InvalidOperationException from name generation is not caught and reaches the caller.
        return hrid;
    }

    public void PrepareMultipleItemHrids(int number)
    {
        if (IsServerHridGenerationAllowed)
        {
            AsyncHelper.RunSync(() => ServerGenerateAndReserveItemHridsAsync(number, itemHridQueue));
        }
        else
        {
            // Synchronous retrieval means no polling is needed before generating; only the first
            // initialization's mode counts, since later calls return early.
            InitClientSideGenerator(true);
            // Both branches block the caller until the batch is queued or an exception propagates.
            AsyncHelper.RunSync(() => PrepareMultipleItemHridsInternal(itemHridQueue, number, CancellationToken.None));
        }
    }

    private void InitClientSideGenerator(bool isSynchronous)
    {
        if (isInitialized) return;
        isInitialized = true;

        ulbContentType = VaultHelper.GetContentType(vault, contentTypeGuid);
        generator = VaultHelper.LibraryManager.GetItemNameGenerator(vault, ulbFolder, ulbContentType);
        generator.RegisterSimpleScheme(vault, ulbFolder.GetNamingScheme(), 0);
        generator.RetrieveNew(isSynchronous);
    }

    private async Task<bool> PrepareMultipleItemHridsInternal(IProducerConsumerCollection<string> queue, int totalNumber,
        CancellationToken token)
    {
        var folderNamingScheme = ulbFolder.GetNamingScheme();

        int reservedCount = 0;
        // Repeats until totalNumber names are reserved. Example: asked for 5, the vault accepts 3,
        // so the next round generates only the 2 still missing.
        while (reservedCount < totalNumber)
        {
            var remaining = totalNumber - reservedCount;
            var hridList = new List<string>();

            for (var i = 0; i < remaining; i++)
            {
                // Returning false leaves names added in earlier rounds in the queue.
                if (token.IsCancellationRequested) return false;

                var hrid = generator.GetNextItemHRID(vault, folderNamingScheme);
                if (string.IsNullOrEmpty(hrid))
                {
                    throw new InvalidOperationException($"Cannot generate item names of content type \"{ulbContentType.GetHRID()}\" for folder \"{ulbFolder.GetHRID()}\".");
                }

                hridList.Add(hrid);
            }

            // Without reservation support the candidates are queued unreserved and the loop ends
            // after one round, without counting them.
            if (!vault.IsFeatureSupported("HRIDReservationSupport")) // Check support on current vault
            {
                hridList.ForEach(hrid => queue.TryAdd(hrid));
                break;
            }

            // Candidates go to the vault as one pipe-separated string.
            var hridsString = string.Join("|", hridList);
            // Only names reported as rsyOK are kept; the filter is lazy and runs in the foreach
            // below.
            var reservedHrids = (await Task<IEnumerable<IReservationResult>>.Factory.StartNew(() => vault.ReserveItemHRIDs(hridsString).AsEnumerable(), token)
                .ConfigureAwait(false))
                .Where(item => item.GetResult() == TReservationStatus.rsyOK)
                .Select(item => item.GetHRID());

            // Check that the task was not cancelled while waiting for response
            if (token.IsCancellationRequested) return false;

            foreach (var hrid in reservedHrids)
            {
                queue.TryAdd(hrid);
                reservedCount++;
            }
        }

        return true;
    }

    private async Task<bool> ServerGenerateAndReserveItemHridsAsync(int count,
        IProducerConsumerCollection<string> queue)
    {
        // The client reuses the vault's existing session handle.
        VaultClient vaultClient = new VaultClient(vault.GetServiceURL()) { SessionID = vault.GetSessionHandle() };

        // Use default scheme if the folder scheme is undefined
        var itemNamingScheme = ulbFolder.GetNamingScheme();
        if (IsNamingSchemeUndefined(itemNamingScheme))
        {
            itemNamingScheme = "$CONTENT_TYPE_CODE-{00000}";
        }

        // Generation and reservation happen in one remote call, run off the calling thread.
        var result = await Task.Run(() =>
                vaultClient.GenerateAndReserveItemHRIDs(contentTypeGuid, ulbFolder.GetGUID(), itemNamingScheme, 0, count))
            .ConfigureAwait(false);

        foreach (string hrid in result)
        {
            queue.TryAdd(hrid);
        }

        // True when at least one name came back, even if fewer than count.
        return result.Any();
    }

    private async Task<string> ServerGenerateAndReserveItemHridAsync()
    {
        var queue = new ConcurrentQueue<string>();
        // Parses as (awaited result && TryDequeue) ? name : empty string.
        return await ServerGenerateAndReserveItemHridsAsync(1, queue).ConfigureAwait(false)
            && queue.TryDequeue(out string itemHrid) ? itemHrid : string.Empty;
    }

    /// <summary>
    /// The bracketed marker is matched ignoring case.
    /// </summary>
    private bool IsNamingSchemeUndefined(string namingScheme) => string.IsNullOrEmpty(namingScheme) ||
                                                                  string.Equals(namingScheme, "[NO ITEM NAMING SCHEME]", StringComparison.OrdinalIgnoreCase);
}
