/*
 * Keeps per-page counters for the account profile page and for cart item removal: a call count, a
 * success count and a running total of response ticks for each. The fields are static, so every
 * instance adds to the same process-wide totals. Interlocked keeps concurrent requests from losing
 * updates.
 */
using System.Threading;

namespace VellevanX.Core
{
    /// <summary>
    /// Counts calls, successful calls and summed response ticks of the monitored pages, in process
    /// memory.
    /// </summary>
    public class MonitoringClass
    {
        private static long accountProfileCalls;
        private static long accountProfileSuccessCalls;
        /// <summary>
        /// Ticks are summed, not averaged; three calls totalling 30,000 ticks give a mean of 10,000
        /// per call when divided by the call count.
        /// </summary>
        private static long accountProfileTicks;
        private static long accountShoppingCartRemoveItemCalls;
        private static long accountShoppingCartRemoveItemSuccessCalls;
        private static long accountShoppingCartRemoveItemTicks;

        public void AccountProfileCall()
        {
            Interlocked.Increment(ref accountProfileCalls);
        }

        public void AccountProfileSuccessCall()
        {
            Interlocked.Increment(ref accountProfileSuccessCalls);
        }

        public void AccountProfileResponseTime(long ticks)
        {
            Interlocked.Add(ref accountProfileTicks, ticks);
        }

        public void AccountShoppingCartRemoveItemCall()
        {
            Interlocked.Increment(ref accountShoppingCartRemoveItemCalls);
        }

        public void AccountShoppingCartRemoveItemSuccessCall()
        {
            Interlocked.Increment(ref accountShoppingCartRemoveItemSuccessCalls);
        }

        public void AccountShoppingCartRemoveItemResponseTime(long ticks)
        {
            Interlocked.Add(ref accountShoppingCartRemoveItemTicks, ticks);
        }
    }
}
