using Garlelio.Infrastructure.Repositories.Base;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
namespace Garlelio.Infrastructure.Migrations;

[DbContext(typeof(AppDbContext))]
[Migration("20251223131611_Initial")]
public partial class Initial : Migration { }
