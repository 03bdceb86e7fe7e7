using System;
using System.Collections.Generic;
using WelsaLor.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace WelsaLor.Migrations
{
    [DbContext(typeof(GameContext))]
    [Migration("20220520075512_renaming")]
    partial class renaming
    {
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "6.0.5")
                .HasAnnotation("Relational:MaxIdentifierLength", 63);

            NpgsqlModelBuilderExtensions.UseIdentityByDefaultColumns(modelBuilder);

            modelBuilder.Entity("WelsaLor.Data.Entities.CharacterSession", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                    b.Property<int>("Deaths")
                        .HasColumnType("integer");

                    b.Property<int>("Kills")
                        .HasColumnType("integer");

                    b.Property<string>("NftIdentifier")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<int>("PlayerSessionId")
                        .HasColumnType("integer");

                    b.Property<int>("SecondsPlayed")
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    b.HasIndex("PlayerSessionId");

                    b.ToTable("CharactersNftsInfo");
                });

            modelBuilder.Entity("WelsaLor.Data.Entities.GameSession", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                    b.Property<DateTime>("Date")
                        .HasColumnType("timestamp with time zone");

                    b.Property<int>("GameSessionId")
                        .HasColumnType("integer");

                    b.Property<string>("GameType")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<List<decimal>>("TeamScore")
                        .IsRequired()
                        .HasColumnType("numeric[]");

                    b.HasKey("Id");

                    b.ToTable("SessionsInfo");
                });

            modelBuilder.Entity("WelsaLor.Data.Entities.PlayerSession", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                    b.Property<int>("Deaths")
                        .HasColumnType("integer");

                    b.Property<int>("Kills")
                        .HasColumnType("integer");

                    b.Property<int>("SessionId")
                        .HasColumnType("integer");

                    b.Property<int>("SessionSessionId")
                        .HasColumnType("integer");

                    b.Property<int>("TeamNumber")
                        .HasColumnType("integer");

                    b.Property<string>("UserId")
                        .IsRequired()
                        .HasColumnType("text");

                    b.HasKey("Id");

                    b.HasIndex("SessionSessionId");

                    b.ToTable("PlayersInfo");
                });

            modelBuilder.Entity("WelsaLor.Data.Entities.WeaponNftInfo", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                    b.Property<decimal>("Attacks")
                        .HasColumnType("numeric");

                    b.Property<decimal>("Damage")
                        .HasColumnType("numeric");

                    b.Property<int>("Kills")
                        .HasColumnType("integer");

                    b.Property<int>("PlayerSessionId")
                        .HasColumnType("integer");

                    b.Property<decimal>("SecondsPlayed")
                        .HasColumnType("numeric");

                    b.Property<decimal>("Total")
                        .HasColumnType("numeric");

                    b.Property<string>("WeaponId")
                        .IsRequired()
                        .HasColumnType("text");

                    b.HasKey("Id");

                    b.HasIndex("PlayerSessionId");

                    b.ToTable("WeaponsNftsInfo");
                });

            modelBuilder.Entity("WelsaLor.Data.Entities.CharacterSession", b =>
                {
                    b.HasOne("WelsaLor.Data.Entities.PlayerSession", "PlayerSession")
                        .WithMany("CharactersSession")
                        .HasForeignKey("PlayerSessionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("PlayerSession");
                });

            modelBuilder.Entity("WelsaLor.Data.Entities.PlayerSession", b =>
                {
                    b.HasOne("WelsaLor.Data.Entities.GameSession", "SessionSession")
                        .WithMany("PlayersSession")
                        .HasForeignKey("SessionSessionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("SessionSession");
                });

            modelBuilder.Entity("WelsaLor.Data.Entities.WeaponNftInfo", b =>
                {
                    b.HasOne("WelsaLor.Data.Entities.PlayerSession", "PlayerSession")
                        .WithMany("WeaponsSession")
                        .HasForeignKey("PlayerSessionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("PlayerSession");
                });

            modelBuilder.Entity("WelsaLor.Data.Entities.GameSession", b =>
                {
                    b.Navigation("PlayersSession");
                });

            modelBuilder.Entity("WelsaLor.Data.Entities.PlayerSession", b =>
                {
                    b.Navigation("CharactersSession");

                    b.Navigation("WeaponsSession");
                });
#pragma warning restore 612, 618
        }
    }
}
