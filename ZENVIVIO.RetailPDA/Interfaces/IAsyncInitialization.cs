/*
 * Exposes a Task that completes when an object's asynchronous setup finishes.
 */
using System.Threading.Tasks;

namespace ZENVIVIO.RetailPDA.Interfaces
{
    public interface IAsyncInitialization
    {
        Task Initialization { get; }
    }
}
