/*
 * Runs an operation and, while it throws TException and fewer than maxRetries retries have been
 * made, waits and runs it again, doubling the wait up to maxDelayMilliseconds. Any other
 * exception, or TException after the last retry, goes to the caller, because the filter lets it
 * pass.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using ZENVIVIO.RetailPDA.Interfaces;

namespace ZENVIVIO.RetailPDA.Services.DataLayer
{
    // Runs an operation again when it fails with the given exception, waiting twice as long each time (up to a maximum).
    public class RetryWithExponentialBackoff : IRetry
    {
        private readonly int maxRetries;
        private readonly int delayMilliseconds;
        private readonly int maxDelayMilliseconds;

        public RetryWithExponentialBackoff(int maxRetries, int delayMilliseconds, int maxDelayMilliseconds)
        {
            this.maxRetries = maxRetries;
            this.delayMilliseconds = delayMilliseconds;
            this.maxDelayMilliseconds = maxDelayMilliseconds;
        }

        public async Task<DataSet> RetryOnExceptionAsync<TException>(Func<Task<DataSet>> operation) where TException : Exception
        {
            int retries = 0;
            int delay = delayMilliseconds;
            while (true)
            {
                try
                {
                    return await operation();
                }
                catch (TException) when (retries < maxRetries)
                {
                    retries++;
                    await Task.Delay(delay);
                    // With maxRetries 3, a delay of 500 and a maximum of 2000, the waits are 500,
                    // 1000 and 2000 ms, and the fourth failure is thrown. With maxRetries 0 there
                    // is a single attempt.
                    delay = Math.Min(delay * 2, maxDelayMilliseconds);
                }
            }
        }
    }
}
