/*
 * Checks the lobby's local game table, the player-key derivation, the port config and the stored
 * preferences, each after Runtime.Start. Persistence is tested by calling Runtime.Start again on
 * the same folder. LoadTable adds a LocalDataTest object and steps one frame, so the table is
 * loaded before the lookups.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace GameCenter.Tests
{
    public class SettingsTests
    {
        static void LoadTable()
        {
            new GameObject("data").AddComponent<LocalDataTest>();
            // One 0.02 s step lets the new component run its start-up code.
            Engine.Step(0.02f);
        }

        [Fact]
        public void ShippedTableLoadsAndAnswersByIdAndType()
        {
            Runtime.Start();
            LoadTable();
            // The shipped table has four games.
            Assert.Equal(4, LocalDataUtil.GetGameSettings().Count);
            Assert.Equal("Boxing", LocalDataUtil.GetGameSetting(lo.GameSettingField.id, 1002).name);
            var fighting = LocalDataUtil.GetMultiGameSettings(lo.GameSettingField.type, GameType.GeDouYouXi);
            // Only game 1002 has the fighting type.
            Assert.Equal(new[] { 1002 }, fighting.Select(g => g.id));
            // An unknown id gives null rather than throwing.
            Assert.Null(LocalDataUtil.GetGameSetting(lo.GameSettingField.id, 9999));
            // A second read finds the decoded table again.
            Assert.Equal(4, LocalDataUtil.GetGameSettings().Count);
        }

        [Fact]
        public void WeimaqiPlayerTokenIsThePlayerCode()
        {
            Runtime.Start();
            CommonModel.Instance.payType = PayType.weimaqi;
            CommonModel.Instance.PlayerToken = "/token/player/ab12";
            // Takes the text after the last slash and upper-cases it: "/token/player/ab12" gives
            // "AB12".
            Assert.Equal("AB12", PlayerRefUtils.weimaqi_player_key);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void MissingOrCorruptPackGivesAnEmptyTableAndALogLine(bool corrupt)
        {
            Runtime.Start();
            // Nine bytes that are not a valid pack, or no pack at all.
            if (corrupt) File.WriteAllBytes(Host.TablePack.PackPath, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 });
            else File.Delete(Host.TablePack.PackPath);
            var logged = Debug.Snapshot().Length;
            LocalDataUtil.InitResourcesVersion();
            Assert.Empty(LocalDataUtil.GetGameSettings());
            // At least one log line reports the failure, and the table stays empty rather than
            // throwing.
            Assert.True(Debug.Snapshot().Length > logged);
        }

        [Fact]
        public void PortConfigWrittenIsReadBack()
        {
            Runtime.Start();
            var config = CommonModel.Instance.ReadPortConfig();
            config.SocketPort = 4321;
            config.Log = 2;
            CommonModel.Instance.WritePortConfig(config);
            // Restarting in the folder the config was written to reads it back.
            Runtime.Start(folder: Directory.GetCurrentDirectory());
            Assert.Equal(4321, CommonModel.Instance.ReadPortConfig().SocketPort);
            // Log set to 2 turns on serial data logging.
            Assert.True(CommonModel.Instance.SerialDataLog);
        }

        [Fact]
        public void PreferencesSurviveARestartAndSwitchesKeepTheirVolumes()
        {
            var folder = Runtime.Start();
            PlayerRefUtils.setBackgroundMusicIsOpen(true);
            PlayerRefUtils.backgroundMusicVolumn = 0.4f;
            PlayerRefUtils.effectSoundIsOpen = false;
            PlayerRefUtils.effectSoundVolumn = 0.3f;
            // Same folder, so the stored preferences are read again.
            Runtime.Start(folder: folder);
            Assert.True(PlayerRefUtils.getBackgroundMusicIsOpen());
            Assert.Equal(0.4f, PlayerRefUtils.backgroundMusicVolumn, 3);
            Assert.False(PlayerRefUtils.effectSoundIsOpen);
            Assert.Equal(0.3f, PlayerRefUtils.effectSoundVolumn, 3);
        }
    }
}
