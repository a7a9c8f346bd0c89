using Garlelio.Shared.Model.Token;
using Garlelio.Shared.Repositories.Base;

namespace Garlelio.Shared.Repositories.EFRepositories;

public interface ITokenRepositoryEF : IEFRepository<AuthToken>
{
}
