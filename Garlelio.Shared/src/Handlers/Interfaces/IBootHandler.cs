/*
 * Contract to get, save and remove the stored BootData.
 */
using Garlelio.Shared.Model;

namespace Garlelio.Shared.Handlers.Interfaces
{
    public interface IBootHandler
    {
        BootData GetBoot();
        void RemoveBoot();
        void SaveBoot(BootData boot);
    }
}
