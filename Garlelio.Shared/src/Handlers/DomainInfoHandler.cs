/*
 * Keeps one stored domain record that holds the base URL, the subdomain name and the active
 * workspace id. Every change goes through ReplaceDomainInfo, which deletes all rows and adds the
 * given object in one transaction. GetDomainInfo reads back the first row. The check and ensure
 * methods derive values, from boot data or from a token, and rewrite the record only when the
 * value differs or is missing.
 */
using Garlelio.Shared.Helpers;
using Garlelio.Shared.Handlers.Interfaces;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Token;
using Garlelio.Shared.Repositories.EFRepositories;
using Garlelio.Shared.Repositories.Base;
using Microsoft.EntityFrameworkCore;
using System.Linq;

namespace Garlelio.Shared.Handlers
{
    public class DomainInfoHandler : IDomainInfoHandler
    {
        #region Fields

        private IDomainInfoRepositoryEF _domainInfoRepository;
        private IUnitOfWork _unitOfWork;

        #endregion

        #region Constructors

        public DomainInfoHandler(IDomainInfoRepositoryEF domainInfoRepository, IUnitOfWork unitOfWork)
        {
            this._domainInfoRepository = domainInfoRepository;
            this._unitOfWork = unitOfWork;
        }

        #endregion

        #region Public methods

        public void ReplaceDomainInfo(DomainInfo domainInfo)
        {
            if (domainInfo == null)
            {
                return;
            }

            // Delete and insert share one transaction, so a failed insert does not leave the table
            // empty.
            _unitOfWork.ExecuteInTransaction(dbContext => {
                _domainInfoRepository.DeleteAll(dbContext);
                _domainInfoRepository.Add(domainInfo, dbContext);              
            });
        }

        public DomainInfo GetDomainInfo()
        {
            // A null result from the repository is passed on as null; an empty list gives null
            // through FirstOrDefault.
            var domainInfoRepo = _domainInfoRepository.GetAll();
            if (domainInfoRepo == null)
            {
                return null;
            }

            var domainInfo = domainInfoRepo.FirstOrDefault();
            return domainInfo;
        }

        public void CheckAndValidateExistingDomainInfo(BootData boot)
        {
            var domainInfo = GetDomainInfo();
            if (domainInfo == null)
            {
                return;
            }

            // The subdomain is derived again from the stored BaseUrl and the current boot data,
            // then compared with the stored name.
            var subdomainName = UrlUtil.ExtractSubdomainFromUrl(domainInfo.BaseUrl, boot);

            // The record is rewritten only when the derived name differs, so a call with unchanged
            // data does not write.
            if (!StringUtil.AreEqual(subdomainName, domainInfo.SubdomainName))
            {
                domainInfo.SubdomainName = subdomainName;
                ReplaceDomainInfo(domainInfo);
            }
        }

        public void RemoveDomainInfo()
        {
            // Unlike ReplaceDomainInfo, this delete runs without an explicit transaction.
            _domainInfoRepository.DeleteAll();
        }

        /// <summary>
        /// Ensures the persisted <see cref="DomainInfo.ActiveWorkspaceId"/> is populated by reading it from the
        /// active <paramref name="currentToken"/> when missing. Idempotent.
        /// </summary>
        public void EnsureActiveWorkspaceId(DomainInfo domainInfo, AuthToken currentToken, ITokenHandler tokenHandler)
        {
            if (domainInfo == null || !string.IsNullOrWhiteSpace(domainInfo.ActiveWorkspaceId))
            {
                return;
            }

            if (currentToken == null || tokenHandler == null)
            {
                return;
            }

            // Only the raw token string goes to the handler; an empty or whitespace result leaves
            // the record untouched.
            var workspaceFromToken = tokenHandler.ReadActiveWorkspace(currentToken.token);
            if (!string.IsNullOrWhiteSpace(workspaceFromToken))
            {
                domainInfo.ActiveWorkspaceId = workspaceFromToken;
                ReplaceDomainInfo(domainInfo);
            }
        }

        #endregion
    }
}
