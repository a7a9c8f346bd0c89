/*
 * Stores the single boot configuration record through an EF repository. SaveBoot first removes the
 * existing boot, then checks the new one and adds it, so a later GetBoot reads only the most
 * recent one. The validity check only produces a warning text, so a boot that fails it is still
 * stored.
 */
using Garlelio.Shared.Model;
using Garlelio.Shared.Handlers.Interfaces;
using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using Garlelio.Shared.Repositories.EFRepositories;
using Garlelio.Shared.Logger;

namespace Garlelio.Shared.Handlers
{
    public class BootHandler : IBootHandler
    {
        #region Fields

        private IBootRepositoryEF _bootRepository;

        #endregion

        #region Constructors

        public BootHandler(IBootRepositoryEF bootRepository)
        {
            this._bootRepository = bootRepository;
        }

        #endregion

        #region Public Methods

        public BootData GetBoot()
        {
            try
            {
                // Errors are logged and turned into null, so null means either no boot or a failed
                // read.
                return _bootRepository.GetBoot();
            }
            catch (Exception ex)
            {
                GarlelioLogger.AddError(ex);
                return null;
            }
        }

        public void RemoveBoot()
        {
            // No catch here, so failures from the repository reach the caller.
            _bootRepository.RemoveBoot();
        }

        public void SaveBoot(BootData boot)
        {
            if (boot == null)
            {
                return;
            }

            // The old boot is removed before validation and insert, so only one stored boot is
            // meant to exist at a time.
            RemoveBoot();

            // Validate boot file
            string bootError = CheckBootFileValidityBeforeStoringToDb(boot);
            if (!string.IsNullOrEmpty(bootError))
            {
                GarlelioLogger.AddWarning("Storing invalid boot file to the DB. Boot error:" + bootError);
            }

            // Storing continues even when bootError is non-empty; the check never blocks the save.
            _bootRepository.AddBoot(boot);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Returns an empty string when all three fields pass, otherwise one line per problem. With
        /// the default limits, a 120-character endpoint yields the line "endpoint length is longer
        /// than allowed 100". Each field reports either empty or too long, never both.
        /// </summary>
        internal static string CheckBootFileValidityBeforeStoringToDb(BootData boot, int endpointMaxLength = 100, int apiUrlMaxLength = 70, int socketUrlMaxLength = 70)
        {
            if (boot == null)
            {
                return "boot is null";
            }

            StringBuilder errorBuilder = new StringBuilder();


            // Endpoint
            if (string.IsNullOrEmpty(boot.endpoint))
            {
                errorBuilder.AppendLine("endpoint is empty");
            }
            else
            {
                if (boot.endpoint.Length > endpointMaxLength)
                {
                    errorBuilder.AppendLine($"endpoint length is longer than allowed {endpointMaxLength}");
                }
            }


            // SocketUrl
            if (string.IsNullOrEmpty(boot.SocketUrl))
            {
                errorBuilder.AppendLine("SocketUrl is empty");
            }
            else
            {
                if (boot.SocketUrl.Length > socketUrlMaxLength)
                {
                    errorBuilder.AppendLine($"SocketUrl length is longer than allowed {socketUrlMaxLength}");
                }
            }


            // ApiUrl
            if (string.IsNullOrEmpty(boot.ApiUrl))
            {
                errorBuilder.AppendLine("ApiUrl is empty");
            }
            else
            {
                if (boot.ApiUrl.Length > apiUrlMaxLength)
                {
                    errorBuilder.AppendLine($"ApiUrl length is longer than allowed {apiUrlMaxLength}");
                }
            }

            // AppendLine adds a line break after each message, so a non-empty result ends with a
            // newline.
            return errorBuilder.ToString();
        }

        #endregion
    }
}
