/*
 * Contract for the stored DomainInfo: get, replace or remove it, check it against BootData, and
 * ensure it has an active workspace id.
 */
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Token;

namespace Garlelio.Shared.Handlers.Interfaces
{
   public interface IDomainInfoHandler
   {
      void RemoveDomainInfo();
      DomainInfo GetDomainInfo();
      void ReplaceDomainInfo(DomainInfo domainInfo);
      void CheckAndValidateExistingDomainInfo(BootData boot);
      /// <summary>
      /// The ITokenHandler is passed in on each call.
      /// </summary>
      void EnsureActiveWorkspaceId(DomainInfo domainInfo, AuthToken currentToken, ITokenHandler tokenHandler);
   }
}
