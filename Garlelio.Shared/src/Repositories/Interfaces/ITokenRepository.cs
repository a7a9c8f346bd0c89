using Garlelio.Shared.Model.Token;
using Garlelio.Shared.Repositories.Base;

namespace Garlelio.Shared.Repositories.Interfaces;

public interface ITokenRepository : IOldRepository<AuthToken>
{
}
