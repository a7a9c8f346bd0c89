/*
 * Refresh-all timing: whenever online, or only after coming back online.
 */
namespace Garlelio.Shared.Enums
{
   public enum OfflineSetStrategy
   {
      REFRESH_ALL_IF_ONLINE,
      REFRESH_ALL_ONLY_IF_COME_BACK_ONLINE
   }
}
