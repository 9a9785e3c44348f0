/*
 * Result contract that exposes a single read-only integer counter value.
 */
namespace VelvoVex{
    public interface IGetFreeRunningCounterResult{
        int FreeRunningCounter {get;}
    }
}
