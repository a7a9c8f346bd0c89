/*
 * Maps a Currency to a storage record holding only its id and code, and back; neither direction
 * fills ContainerId.
 */
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Base;

namespace Garlelio.Infrastructure.Models
{
    public class CurrencyDb : BaseModel
    {
        public string ContainerId { get; set; }
        public string Code { get; set; }

        public CurrencyDb()
        {
        }

        public CurrencyDb(Currency currency)
        {
            // currency is dereferenced without a null check, so the argument must not be null.
            id = currency.id;
            Code = currency.code;
        }

        public Currency ToDomainModel()
        {
            return new Currency()
            {
                id = id,
                code = Code
            };
        }
    }
}
