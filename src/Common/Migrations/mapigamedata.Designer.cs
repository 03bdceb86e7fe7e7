using System;
using Common.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace Common.Migrations
{
    [DbContext(typeof(GameDataContext))]
    [Migration("20221129100434_m-api-game-data")]
    public class mapigamedata : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "GameDataVersions",
                columns: table => new
                {
                    ApiVersion = table.Column<string>(type: "text", nullable: false),
                    GameData = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_GameDataVersions", x => x.ApiVersion);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "GameDataVersions");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "6.0.5")
                .HasAnnotation("Relational:MaxIdentifierLength", 63);

            NpgsqlModelBuilderExtensions.UseIdentityByDefaultColumns(modelBuilder);

            modelBuilder.Entity("Common.Data.Entities.GameData", b =>
                {
                    b.Property<string>("Key")
                        .HasColumnType("text");

                    b.Property<string>("Version")
                        .HasColumnType("text");

                    b.Property<string>("Value")
                        .HasColumnType("text");

                    b.HasKey("Key", "Version");

                    b.ToTable("GameDatas");
                });

            modelBuilder.Entity("Common.Data.Entities.GameDataVersion", b =>
                {
                    b.Property<string>("ApiVersion")
                        .HasColumnType("text");

                    b.Property<string>("GameData")
                        .HasColumnType("text");

                    b.HasKey("ApiVersion");

                    b.ToTable("GameDataVersions");
                });
#pragma warning restore 612, 618
        }
    }
}
