using System;
using System.Data;
using System.Threading.Tasks;

namespace ZENVIVIO.RetailPDA.Interfaces
{
    /// <summary>
    /// Contract for running an async DataSet operation, with the exception type to retry on given
    /// as TException.
    /// </summary>
    public interface IRetry
    {
        Task<DataSet> RetryOnExceptionAsync<TException>(Func<Task<DataSet>> operation) where TException : Exception;
    }
}
