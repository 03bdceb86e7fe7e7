using System;
using System.Collections.Generic;
using Common.Data;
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
    [Migration("20220824114530_m-win-points-pa-history")]
    partial class mwinpointspahistory
    {
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "6.0.5")
                .HasAnnotation("Relational:MaxIdentifierLength", 63);

            NpgsqlModelBuilderExtensions.UseIdentityByDefaultColumns(modelBuilder);

            modelBuilder.Entity("WelsaLor.Data.Entities.GameAssets", b =>
                {
                    b.Property<string>("Key")
                        .HasColumnType("text");

                    b.Property<string>("Data")
                        .HasColumnType("text");

                    b.HasKey("Key");

                    b.ToTable("GameAssets");
                });

            modelBuilder.Entity("WelsaLor.Data.Entities.GameSession", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("bigint");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<long>("Id"));

                    b.Property<int?>("BotsCount")
                        .HasColumnType("integer");

                    b.Property<DateTime>("Date")
                        .HasColumnType("timestamp with time zone");

                    b.Property<int>("GameSessionInfoRawId")
                        .HasColumnType("integer");

                    b.Property<int>("GameType")
                        .HasColumnType("integer");

                    b.Property<string>("SessionID")
                        .HasColumnType("text");

                    b.Property<List<float>>("TeamScore")
                        .HasColumnType("real[]");

                    b.Property<decimal>("TotalGameTimeInSeconds")
                        .HasColumnType("numeric");

                    b.HasKey("Id");

                    b.ToTable("GameSession");
                });

            modelBuilder.Entity("WelsaLor.Data.Entities.PlayerAccount", b =>
                {
                    b.Property<string>("AccountId")
                        .HasColumnType("text");

                    b.Property<int>("AccountLevel")
                        .HasColumnType("integer");

                    b.Property<decimal>("AccountXP")
                        .HasColumnType("numeric");

                    b.Property<string>("AvatarUrl")
                        .HasColumnType("text");

                    b.Property<int>("ELOScore")
                        .HasColumnType("integer");

                    b.Property<int>("FFAModeLosses")
                        .HasColumnType("integer");

                    b.Property<int>("FFAModeWins")
                        .HasColumnType("integer");

                    b.Property<int>("FFAModeWins_Rank")
                        .HasColumnType("integer");

                    b.Property<decimal>("FFAWin2LossRatio")
                        .HasColumnType("numeric");

                    b.Property<int>("GamesCount")
                        .HasColumnType("integer");

                    b.Property<decimal>("Kill2DeathRatio")
                        .HasColumnType("numeric");

                    b.Property<DateTime?>("LastUtcLogin")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime?>("LastUtcUpdated")
                        .HasColumnType("timestamp with time zone");

                    b.Property<long?>("LastVerkoSessionId")
                        .HasColumnType("bigint")
                        .HasColumnName("LastVerkoSession");

                    b.Property<string>("Nickname")
                        .HasColumnType("text");

                    b.Property<string>("NormilizedNickName")
                        .HasColumnType("text");

                    b.Property<int>("OnevOneMode_Wins")
                        .HasColumnType("integer");

                    b.Property<int>("OnevOneMode_Wins_Rank")
                        .HasColumnType("integer");

                    b.Property<int>("SessionsCount")
                        .HasColumnType("integer");

                    b.Property<int>("TDNModeWins")
                        .HasColumnType("integer");

                    b.Property<int>("TDNModeWins_Rank")
                        .HasColumnType("integer");

                    b.Property<int>("TotalDeaths")
                        .HasColumnType("integer");

                    b.Property<int>("TotalKills")
                        .HasColumnType("integer");

                    b.Property<int>("TotalKills_Rank")
                        .HasColumnType("integer");

                    b.Property<DateTime?>("UtcCreated")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("VerkoChecksum")
                        .HasColumnType("text");

                    b.Property<decimal>("WinsPoints")
                        .HasColumnType("numeric");

                    b.HasKey("AccountId");

                    b.HasIndex("LastVerkoSessionId");

                    b.ToTable("PlayerAccounts");
                });

            modelBuilder.Entity("WelsaLor.Data.Entities.PlayerSession", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("bigint");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<long>("Id"));

                    b.Property<string>("CharacterID")
                        .HasColumnType("text");

                    b.Property<int>("DamageReceived")
                        .HasColumnType("integer");

                    b.Property<int>("Deaths")
                        .HasColumnType("integer");

                    b.Property<long>("GameSessionId")
                        .HasColumnType("bigint");

                    b.Property<bool>("HasFirstBlood")
                        .HasColumnType("boolean");

                    b.Property<bool>("IsCharacterAValidNft")
                        .HasColumnType("boolean");

                    b.Property<List<int>>("KillStreaks")
                        .HasColumnType("integer[]");

                    b.Property<string>("NftCharacterId")
                        .HasColumnType("text");

                    b.Property<int>("Placement")
                        .HasColumnType("integer");

                    b.Property<string>("PlayerAccountId")
                        .HasColumnType("text");

                    b.Property<long>("RewardId")
                        .HasColumnType("bigint");

                    b.Property<int>("TeamNumber")
                        .HasColumnType("integer");

                    b.Property<string>("UserSessionId")
                        .HasColumnType("text");

                    b.Property<int>("VerkoNftsCount")
                        .HasColumnType("integer");

                    b.Property<decimal>("WinsPoints")
                        .HasColumnType("numeric");

                    b.HasKey("Id");

                    b.HasIndex("GameSessionId");

                    b.HasIndex("NftCharacterId");

                    b.HasIndex("PlayerAccountId");

                    b.HasIndex("RewardId");

                    b.ToTable("PlayerSession");
                });

            modelBuilder.Entity("Common.Data.Entities.Character", b =>
                {
                    b.Property<string>("NftCharacterId")
                        .HasColumnType("text");

                    b.Property<string>("Perk1")
                        .HasColumnType("text");

                    b.Property<string>("Perk2")
                        .HasColumnType("text");

                    b.Property<string>("RarityClass")
                        .HasColumnType("text");

                    b.HasKey("NftCharacterId");

                    b.ToTable("Character");
                });

            modelBuilder.Entity("Common.Data.Entities.DateRange", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                    b.Property<DateTime>("DateFrom")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("DateTo")
                        .HasColumnType("timestamp with time zone");

                    b.Property<bool>("IsCurrent")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("boolean")
                        .HasDefaultValue(false);

                    b.Property<string>("Name")
                        .HasColumnType("text");

                    b.HasKey("Id");

                    b.ToTable("DateRanges");
                });

            modelBuilder.Entity("Common.Data.Entities.GameSessionInfoRaw", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                    b.Property<DateTime>("DateCreated")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("RawData")
                        .HasColumnType("text");

                    b.HasKey("Id");

                    b.ToTable("GameSessionInfoRaws");
                });

            modelBuilder.Entity("Common.Data.Entities.Googlesheet", b =>
                {
                    b.Property<string>("Key")
                        .HasColumnType("text");

                    b.Property<string>("Data")
                        .HasColumnType("text");

                    b.HasKey("Key");

                    b.ToTable("Googlesheets");
                });

            modelBuilder.Entity("Common.Data.Entities.LastTimeFuncCall", b =>
                {
                    b.Property<int>("id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("id"));

                    b.Property<string>("function_name")
                        .HasColumnType("text");

                    b.Property<DateTime>("last_time_update_call")
                        .HasColumnType("timestamp with time zone");

                    b.HasKey("id");

                    b.ToTable("LastTimeFuncCalls");
                });

            modelBuilder.Entity("Common.Data.Entities.PlayerAccountHistory", b =>
                {
                    b.Property<int>("DateRangeId")
                        .HasColumnType("integer");

                    b.Property<string>("AccountId")
                        .HasColumnType("text");

                    b.Property<int>("AccountLevel")
                        .HasColumnType("integer");

                    b.Property<decimal>("AccountXP")
                        .HasColumnType("numeric");

                    b.Property<int>("ELOScore")
                        .HasColumnType("integer");

                    b.Property<int>("FFAModeLosses")
                        .HasColumnType("integer");

                    b.Property<int>("FFAModeWins")
                        .HasColumnType("integer");

                    b.Property<int>("FFAModeWins_Rank")
                        .HasColumnType("integer");

                    b.Property<decimal>("FFAWin2LossRatio")
                        .HasColumnType("numeric");

                    b.Property<int>("GamesCount")
                        .HasColumnType("integer");

                    b.Property<decimal>("Kill2DeathRatio")
                        .HasColumnType("numeric");

                    b.Property<int>("OnevOneMode_Wins")
                        .HasColumnType("integer");

                    b.Property<int>("OnevOneMode_Wins_Rank")
                        .HasColumnType("integer");

                    b.Property<int>("SessionsCount")
                        .HasColumnType("integer");

                    b.Property<int>("TDNModeWins")
                        .HasColumnType("integer");

                    b.Property<int>("TDNModeWins_Rank")
                        .HasColumnType("integer");

                    b.Property<int>("TotalDeaths")
                        .HasColumnType("integer");

                    b.Property<int>("TotalKills")
                        .HasColumnType("integer");

                    b.Property<int>("TotalKills_Rank")
                        .HasColumnType("integer");

                    b.Property<decimal>("WinsPoints")
                        .HasColumnType("numeric");

                    b.HasKey("DateRangeId", "AccountId");

                    b.HasIndex("AccountId");

                    b.ToTable("PlayerAccountHistory", (string)null);
                });

            modelBuilder.Entity("Common.Data.Entities.PlayerCharacterStat", b =>
                {
                    b.Property<int>("DateRangeId")
                        .HasColumnType("integer");

                    b.Property<string>("AccountId")
                        .HasColumnType("text");

                    b.Property<string>("CharacterId")
                        .HasColumnType("text");

                    b.Property<int>("AccountLevel")
                        .HasColumnType("integer");

                    b.Property<decimal>("AccountXP")
                        .HasColumnType("numeric");

                    b.Property<int>("ELOScore")
                        .HasColumnType("integer");

                    b.Property<int>("FFAModeLosses")
                        .HasColumnType("integer");

                    b.Property<int>("FFAModeWins")
                        .HasColumnType("integer");

                    b.Property<int>("FFAModeWins_Rank")
                        .HasColumnType("integer");

                    b.Property<decimal>("FFAWin2LossRatio")
                        .HasColumnType("numeric");

                    b.Property<int>("GamesCount")
                        .HasColumnType("integer");

                    b.Property<decimal>("Kill2DeathRatio")
                        .HasColumnType("numeric");

                    b.Property<int>("OnevOneMode_Wins")
                        .HasColumnType("integer");

                    b.Property<int>("OnevOneMode_Wins_Rank")
                        .HasColumnType("integer");

                    b.Property<int>("SessionsCount")
                        .HasColumnType("integer");

                    b.Property<int>("TDNModeWins")
                        .HasColumnType("integer");

                    b.Property<int>("TDNModeWins_Rank")
                        .HasColumnType("integer");

                    b.Property<int>("TotalDeaths")
                        .HasColumnType("integer");

                    b.Property<int>("TotalKills")
                        .HasColumnType("integer");

                    b.Property<int>("TotalKills_Rank")
                        .HasColumnType("integer");

                    b.HasKey("DateRangeId", "AccountId", "CharacterId");

                    b.HasIndex("AccountId");

                    b.ToTable("PlayerCharacterStat", (string)null);
                });

            modelBuilder.Entity("Common.Data.Entities.PlayerCharacterWeaponStat", b =>
                {
                    b.Property<int>("DateRangeId")
                        .HasColumnType("integer");

                    b.Property<string>("AccountId")
                        .HasColumnType("text");

                    b.Property<string>("CharacterId")
                        .HasColumnType("text");

                    b.Property<string>("WeaponID")
                        .HasColumnType("text");

                    b.Property<int>("GamesCount")
                        .HasColumnType("integer");

                    b.Property<int>("PvPAssists")
                        .HasColumnType("integer");

                    b.Property<int>("PvPAssists_Rank")
                        .HasColumnType("integer");

                    b.Property<int>("PvPDoubleKills")
                        .HasColumnType("integer");

                    b.Property<int>("PvPKills")
                        .HasColumnType("integer");

                    b.Property<int>("PvPMonsterKills")
                        .HasColumnType("integer");

                    b.Property<int>("PvPQuadKills")
                        .HasColumnType("integer");

                    b.Property<int>("PvPTripleKills")
                        .HasColumnType("integer");

                    b.Property<int>("PvpKills_Rank")
                        .HasColumnType("integer");

                    b.Property<int>("SessionsCount")
                        .HasColumnType("integer");

                    b.Property<int>("TotalAttacks")
                        .HasColumnType("integer");

                    b.Property<float>("TotalDamageDone")
                        .HasColumnType("real");

                    b.Property<int>("TotalHits")
                        .HasColumnType("integer");

                    b.HasKey("DateRangeId", "AccountId", "CharacterId", "WeaponID");

                    b.HasIndex("AccountId");

                    b.ToTable("PlayerCharacterWeaponStat", (string)null);
                });

            modelBuilder.Entity("Common.Data.Entities.PlayerNftHistory", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("bigint");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<long>("Id"));

                    b.Property<int>("Count")
                        .HasColumnType("integer");

                    b.Property<DateTime>("Date")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Nfts")
                        .HasColumnType("text");

                    b.Property<string>("PlayerAccountId")
                        .HasColumnType("text");

                    b.Property<string>("Wallet")
                        .HasColumnType("text");

                    b.HasKey("Id");

                    b.HasIndex("PlayerAccountId");

                    b.ToTable("PlayerNftHistory");
                });

            modelBuilder.Entity("Common.Data.Entities.PlayerRewardHistory", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                    b.Property<string>("AccountId")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<decimal>("CRTToGiveRewards")
                        .HasColumnType("numeric");

                    b.Property<int?>("DateRangeId")
                        .HasColumnType("integer");

                    b.Property<DateTime?>("DateUtcSend")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Description")
                        .HasColumnType("text");

                    b.Property<decimal>("FinalKillsAfterNFTExtraAddition")
                        .HasColumnType("numeric");

                    b.Property<decimal>("KillsCappedAt200")
                        .HasColumnType("numeric");

                    b.Property<DateTime?>("LastDateUpdated")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Message")
                        .HasColumnType("text")
                        .HasColumnName("Message");

                    b.Property<decimal>("Proportion")
                        .HasColumnType("numeric");

                    b.Property<string>("Signature")
                        .HasColumnType("text");

                    b.Property<int>("State")
                        .HasColumnType("integer");

                    b.Property<decimal>("SumOfKillsForMaximumCap")
                        .HasColumnType("numeric");

                    b.Property<decimal>("SumOfNewKills")
                        .HasColumnType("numeric");

                    b.Property<string>("Type")
                        .HasColumnType("text");

                    b.Property<int>("VerkoNftCount")
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    b.HasIndex("DateRangeId");

                    b.ToTable("PlayerRewardHistory");
                });

            modelBuilder.Entity("Common.Data.Entities.PlayerSessionWeapon", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("bigint");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<long>("Id"));

                    b.Property<long>("PlayerSessionId")
                        .HasColumnType("bigint");

                    b.Property<int>("PvPAssists")
                        .HasColumnType("integer");

                    b.Property<int>("PvPDoubleKills")
                        .HasColumnType("integer");

                    b.Property<int>("PvPKills")
                        .HasColumnType("integer");

                    b.Property<int>("PvPMonsterKills")
                        .HasColumnType("integer");

                    b.Property<int>("PvPQuadKills")
                        .HasColumnType("integer");

                    b.Property<int>("PvPTripleKills")
                        .HasColumnType("integer");

                    b.Property<int>("TotalAttacks")
                        .HasColumnType("integer");

                    b.Property<float>("TotalDamageDone")
                        .HasColumnType("real");

                    b.Property<int>("TotalHits")
                        .HasColumnType("integer");

                    b.Property<string>("WeaponID")
                        .HasColumnType("text");

                    b.HasKey("Id");

                    b.HasIndex("PlayerSessionId");

                    b.ToTable("PlayerSessionWeapon");
                });

            modelBuilder.Entity("Common.Data.Entities.PlayerStat", b =>
                {
                    b.Property<int>("DateRangeId")
                        .HasColumnType("integer");

                    b.Property<string>("AccountId")
                        .HasColumnType("text");

                    b.Property<int>("AccountLevel")
                        .HasColumnType("integer");

                    b.Property<decimal>("AccountXP")
                        .HasColumnType("numeric");

                    b.Property<int>("ELOScore")
                        .HasColumnType("integer");

                    b.Property<int>("FFAModeLosses")
                        .HasColumnType("integer");

                    b.Property<int>("FFAModeWins")
                        .HasColumnType("integer");

                    b.Property<int>("FFAModeWins_Rank")
                        .HasColumnType("integer");

                    b.Property<decimal>("FFAWin2LossRatio")
                        .HasColumnType("numeric");

                    b.Property<int>("GamesCount")
                        .HasColumnType("integer");

                    b.Property<decimal>("Kill2DeathRatio")
                        .HasColumnType("numeric");

                    b.Property<int>("OnevOneMode_Wins")
                        .HasColumnType("integer");

                    b.Property<int>("OnevOneMode_Wins_Rank")
                        .HasColumnType("integer");

                    b.Property<int>("SessionsCount")
                        .HasColumnType("integer");

                    b.Property<int>("TDNModeWins")
                        .HasColumnType("integer");

                    b.Property<int>("TDNModeWins_Rank")
                        .HasColumnType("integer");

                    b.Property<int>("TotalDeaths")
                        .HasColumnType("integer");

                    b.Property<int>("TotalKills")
                        .HasColumnType("integer");

                    b.Property<int>("TotalKills_Rank")
                        .HasColumnType("integer");

                    b.HasKey("DateRangeId", "AccountId");

                    b.HasIndex("AccountId");

                    b.ToTable("PlayerStat", (string)null);
                });

            modelBuilder.Entity("Common.Data.Entities.PlayerWeaponStat", b =>
                {
                    b.Property<int>("DateRangeId")
                        .HasColumnType("integer");

                    b.Property<string>("AccountId")
                        .HasColumnType("text");

                    b.Property<string>("WeaponID")
                        .HasColumnType("text");

                    b.Property<int>("GamesCount")
                        .HasColumnType("integer");

                    b.Property<int>("PvPAssists")
                        .HasColumnType("integer");

                    b.Property<int>("PvPAssists_Rank")
                        .HasColumnType("integer");

                    b.Property<int>("PvPDoubleKills")
                        .HasColumnType("integer");

                    b.Property<int>("PvPKills")
                        .HasColumnType("integer");

                    b.Property<int>("PvPMonsterKills")
                        .HasColumnType("integer");

                    b.Property<int>("PvPQuadKills")
                        .HasColumnType("integer");

                    b.Property<int>("PvPTripleKills")
                        .HasColumnType("integer");

                    b.Property<int>("PvpKills_Rank")
                        .HasColumnType("integer");

                    b.Property<int>("SessionsCount")
                        .HasColumnType("integer");

                    b.Property<int>("TotalAttacks")
                        .HasColumnType("integer");

                    b.Property<float>("TotalDamageDone")
                        .HasColumnType("real");

                    b.Property<int>("TotalHits")
                        .HasColumnType("integer");

                    b.HasKey("DateRangeId", "AccountId", "WeaponID");

                    b.HasIndex("AccountId");

                    b.ToTable("PlayerWeaponStat", (string)null);
                });

            modelBuilder.Entity("Common.Data.Entities.ReaderPosition", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("bigint");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<long>("Id"));

                    b.Property<DateTime>("Date")
                        .HasColumnType("timestamp with time zone");

                    b.Property<long>("Position")
                        .HasColumnType("bigint");

                    b.Property<string>("ReaderId")
                        .HasColumnType("text");

                    b.HasKey("Id");

                    b.ToTable("ReaderPosition");
                });

            modelBuilder.Entity("Common.Data.Entities.Reward", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("bigint");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<long>("Id"));

                    b.Property<int>("AccountXP")
                        .HasColumnType("integer");

                    b.Property<int>("CharacterXP")
                        .HasColumnType("integer");

                    b.Property<int>("Crowns")
                        .HasColumnType("integer");

                    b.Property<int>("NewEloSore")
                        .HasColumnType("integer");

                    b.Property<int>("Shards")
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    b.ToTable("Reward");
                });

            modelBuilder.Entity("Common.Data.Entities.SessionStat", b =>
                {
                    b.Property<DateTime>("UtcDate")
                        .HasColumnType("timestamp with time zone");

                    b.Property<int>("Count")
                        .HasColumnType("integer");

                    b.HasKey("UtcDate");

                    b.ToTable("SessionStat");
                });

            modelBuilder.Entity("Common.Data.Entities.UserSession", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                    b.Property<int>("GameSessionCount")
                        .HasColumnType("integer");

                    b.Property<string>("IP")
                        .HasColumnType("text");

                    b.Property<string>("Sid")
                        .HasColumnType("text");

                    b.Property<string>("UA")
                        .HasColumnType("text");

                    b.Property<string>("UserId")
                        .HasColumnType("text");

                    b.Property<DateTime>("UtcExpired")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("UtcStarted")
                        .HasColumnType("timestamp with time zone");

                    b.Property<long?>("VerkoSessionId")
                        .HasColumnType("bigint");

                    b.Property<bool?>("WasTerminated")
                        .HasColumnType("boolean");

                    b.HasKey("Id");

                    b.HasIndex("VerkoSessionId");

                    b.HasIndex(new[] { "UserId" }, "IX_UserSession_UserId");

                    b.ToTable("ActiveSessions");
                });

            modelBuilder.Entity("Common.Data.Entities.VerkoSession", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("bigint");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<long>("Id"));

                    b.Property<string>("AccountId")
                        .HasColumnType("text");

                    b.Property<string>("Browser")
                        .HasColumnType("text");

                    b.Property<string>("Country")
                        .HasColumnType("text");

                    b.Property<string>("CountryName")
                        .HasColumnType("text");

                    b.Property<string>("Deevice")
                        .HasColumnType("text");

                    b.Property<string>("IP")
                        .HasColumnType("text");

                    b.Property<string>("Platform")
                        .HasColumnType("text");

                    b.Property<string>("Region")
                        .HasColumnType("text");

                    b.Property<string>("UA")
                        .HasColumnType("text");

                    b.Property<DateTime?>("UtcEnd")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("UtcStart")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("VerkoSid")
                        .HasColumnType("text");

                    b.HasKey("Id");

                    b.ToTable("VerkoSessions");
                });

            modelBuilder.Entity("Common.Data.Entities.WorkerState", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                    b.Property<DateTime>("LastTimeUpdated")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("WorkerName")
                        .HasColumnType("text");

                    b.HasKey("Id");

                    b.ToTable("WorkerStates");
                });

            modelBuilder.Entity("WelsaLor.Data.Entities.PlayerAccount", b =>
                {
                    b.HasOne("Common.Data.Entities.VerkoSession", "LastVerkoSession")
                        .WithMany()
                        .HasForeignKey("LastVerkoSessionId");

                    b.Navigation("LastVerkoSession");
                });

            modelBuilder.Entity("WelsaLor.Data.Entities.PlayerSession", b =>
                {
                    b.HasOne("WelsaLor.Data.Entities.GameSession", "GameSession")
                        .WithMany("PlayerSessions")
                        .HasForeignKey("GameSessionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Common.Data.Entities.Character", "Character")
                        .WithMany("PlayerSessions")
                        .HasForeignKey("NftCharacterId");

                    b.HasOne("WelsaLor.Data.Entities.PlayerAccount", "PlayerAccount")
                        .WithMany("PlayerSessions")
                        .HasForeignKey("PlayerAccountId");

                    b.HasOne("Common.Data.Entities.Reward", "Reward")
                        .WithMany()
                        .HasForeignKey("RewardId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Character");

                    b.Navigation("GameSession");

                    b.Navigation("PlayerAccount");

                    b.Navigation("Reward");
                });

            modelBuilder.Entity("Common.Data.Entities.PlayerAccountHistory", b =>
                {
                    b.HasOne("WelsaLor.Data.Entities.PlayerAccount", "Account")
                        .WithMany()
                        .HasForeignKey("AccountId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Common.Data.Entities.DateRange", "DateRange")
                        .WithMany()
                        .HasForeignKey("DateRangeId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Account");

                    b.Navigation("DateRange");
                });

            modelBuilder.Entity("Common.Data.Entities.PlayerCharacterStat", b =>
                {
                    b.HasOne("WelsaLor.Data.Entities.PlayerAccount", "Account")
                        .WithMany()
                        .HasForeignKey("AccountId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Common.Data.Entities.DateRange", "DateRange")
                        .WithMany()
                        .HasForeignKey("DateRangeId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Account");

                    b.Navigation("DateRange");
                });

            modelBuilder.Entity("Common.Data.Entities.PlayerCharacterWeaponStat", b =>
                {
                    b.HasOne("WelsaLor.Data.Entities.PlayerAccount", "Account")
                        .WithMany()
                        .HasForeignKey("AccountId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Common.Data.Entities.DateRange", "DateRange")
                        .WithMany()
                        .HasForeignKey("DateRangeId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Account");

                    b.Navigation("DateRange");
                });

            modelBuilder.Entity("Common.Data.Entities.PlayerNftHistory", b =>
                {
                    b.HasOne("WelsaLor.Data.Entities.PlayerAccount", "PlayerAccount")
                        .WithMany()
                        .HasForeignKey("PlayerAccountId");

                    b.Navigation("PlayerAccount");
                });

            modelBuilder.Entity("Common.Data.Entities.PlayerRewardHistory", b =>
                {
                    b.HasOne("Common.Data.Entities.DateRange", "DateRange")
                        .WithMany()
                        .HasForeignKey("DateRangeId");

                    b.Navigation("DateRange");
                });

            modelBuilder.Entity("Common.Data.Entities.PlayerSessionWeapon", b =>
                {
                    b.HasOne("WelsaLor.Data.Entities.PlayerSession", "PlayerSession")
                        .WithMany("PlayerSessionWeapons")
                        .HasForeignKey("PlayerSessionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("PlayerSession");
                });

            modelBuilder.Entity("Common.Data.Entities.PlayerStat", b =>
                {
                    b.HasOne("WelsaLor.Data.Entities.PlayerAccount", "Account")
                        .WithMany()
                        .HasForeignKey("AccountId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Common.Data.Entities.DateRange", "DateRange")
                        .WithMany()
                        .HasForeignKey("DateRangeId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Account");

                    b.Navigation("DateRange");
                });

            modelBuilder.Entity("Common.Data.Entities.PlayerWeaponStat", b =>
                {
                    b.HasOne("WelsaLor.Data.Entities.PlayerAccount", "Account")
                        .WithMany()
                        .HasForeignKey("AccountId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Common.Data.Entities.DateRange", "DateRange")
                        .WithMany()
                        .HasForeignKey("DateRangeId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Account");

                    b.Navigation("DateRange");
                });

            modelBuilder.Entity("Common.Data.Entities.UserSession", b =>
                {
                    b.HasOne("Common.Data.Entities.VerkoSession", "VerkoSession")
                        .WithMany()
                        .HasForeignKey("VerkoSessionId");

                    b.Navigation("VerkoSession");
                });

            modelBuilder.Entity("WelsaLor.Data.Entities.GameSession", b =>
                {
                    b.Navigation("PlayerSessions");
                });

            modelBuilder.Entity("WelsaLor.Data.Entities.PlayerAccount", b =>
                {
                    b.Navigation("PlayerSessions");
                });

            modelBuilder.Entity("WelsaLor.Data.Entities.PlayerSession", b =>
                {
                    b.Navigation("PlayerSessionWeapons");
                });

            modelBuilder.Entity("Common.Data.Entities.Character", b =>
                {
                    b.Navigation("PlayerSessions");
                });
#pragma warning restore 612, 618
        }
    }
}
