using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Garlelio.Infrastructure.Migrations
{
    public partial class Initial : Migration
    {
    }
}
