using System.Collections.Generic;
using Lorveza.Com.THS.Constants;
using Lorveza.Com.THS.Storage.Interfaces;

namespace Lorveza.Com.THS.Storage
{
    /// <summary>
    /// Hands out ids that are unique per scope across every device sharing the data store. Ids are
    /// taken in batches: the store keeps the first id of the next free batch, and a batch is claimed
    /// with an optimistic write, so two generators never hand out the same id.
    /// </summary>
    public class UniqueIdGenerator
    {
        // A new scope starts above the support desk's member id 300000000, the lowest id login takes.
        private const string FirstIdOfNewScope = "300000001";
        private const string IdStoreContainerName = "ths-unique-ids";
        private const int BatchSize = 10;
        private const int MaxWriteAttempts = 5;

        private readonly IOptimisticDataStore _optimisticDataStore;
        private readonly IDictionary<string, ScopeState> _states = new Dictionary<string, ScopeState>();
        private readonly object _statesLock = new object();
        private bool _isStoreReady;

        public static UniqueIdGenerator Instance { get; private set; } = new UniqueIdGenerator(
            new BlobOptimisticDataStore(CONSTANT.BlobStorageConnString, IdStoreContainerName, FirstIdOfNewScope));

        public UniqueIdGenerator(IOptimisticDataStore optimisticDataStore)
        {
            _optimisticDataStore = optimisticDataStore;
        }

        public int NextId(string scopeName)
        {
            var state = _states.GetValue(scopeName, _statesLock, () => new ScopeState());

            lock (state.IdGenerationLock)
            {
                if (state.LastId == state.HighestIdAvailableInBatch)
                {
                    UpdateFromSyncStore(scopeName, state);
                }
                return ++state.LastId;
            }
        }

        /// <summary>
        /// Claims the next batch: reads the first free id, then writes the id after the batch back,
        /// conditional on nobody else having written since the read. Throws
        /// UniqueIdGenerationException when the store is not ready or every write attempt lost.
        /// </summary>
        private void UpdateFromSyncStore(string scopeName, ScopeState state)
        {
            if (!_isStoreReady)
            {
                _isStoreReady = _optimisticDataStore.Init();
                if (!_isStoreReady)
                {
                    throw new UniqueIdGenerationException($"The id store for scope '{scopeName}' is not available.");
                }
            }

            for (var attempt = 1; attempt <= MaxWriteAttempts; attempt++)
            {
                var data = _optimisticDataStore.GetData(scopeName);
                if (!int.TryParse(data, out var nextId))
                {
                    throw new UniqueIdGenerationException($"The id seed of scope '{scopeName}' could not be read as a number: '{data}'.");
                }

                var highestIdInBatch = nextId + BatchSize - 1;
                if (_optimisticDataStore.TryOptimisticWrite(scopeName, (highestIdInBatch + 1).ToString()))
                {
                    state.LastId = nextId - 1;
                    state.HighestIdAvailableInBatch = highestIdInBatch;
                    return;
                }
            }

            throw new UniqueIdGenerationException($"Failed to claim a batch of ids for scope '{scopeName}' after {MaxWriteAttempts} attempts.");
        }
    }
}
