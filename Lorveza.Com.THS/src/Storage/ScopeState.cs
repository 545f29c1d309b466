/*
 * Groups a lock object with two int counters, HighestIdAvailableInBatch and LastId.
 */
namespace Lorveza.Com.THS.Storage
{
    class ScopeState
    {
        public readonly object IdGenerationLock = new object();
        public int HighestIdAvailableInBatch;
        public int LastId;
    }

}
