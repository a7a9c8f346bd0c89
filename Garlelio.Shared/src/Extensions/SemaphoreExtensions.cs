/*
 * Releases a SemaphoreSlim and swallows any exception, such as releasing past its maximum count or
 * after disposal.
 */
using System.Threading;

namespace Garlelio.Shared.Extensions
{
    public static class SemaphoreExtensions
    {
        public static void ReleaseSafe(this SemaphoreSlim semaphore)
        {
            try
            {
                semaphore.Release();
            }
            catch { }
        }
    }
}
