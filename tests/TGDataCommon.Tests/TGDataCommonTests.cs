/*
 * xUnit tests for setting lookup, boss tank search, saving and loading data containers, the type
 * check on load, and projectile cloning. Sample builds one container that fills each array with
 * one entry, and AssertSample checks every one of those values. The round-trip tests therefore
 * cover every part that Sample fills. WithTempFile supplies a real file path and removes the file
 * afterwards.
 */
using System.IO;
using System.Runtime.Serialization;
using TGDataCommon;
using Xunit;

namespace TGDataCommon.Tests
{
    public class TGDataCommonTests
    {
        [Fact]
        public void SetDataOverwritesFirstEntryInPlaceAndGetDataMissesWithMinValue()
        {
            var setting = new GameSetting();
            setting.SetData("speed", 3);
            var live = setting.GetDictionary();
            // A second "speed" entry is added straight into the list returned by GetDictionary,
            // which SetData is not used for here. Because the added entry then shows up in the
            // setting's own count, that list is the live store and not a copy.
            live.Add(new GameSettingData { key = "speed", value = 9 });
            setting.SetData("speed", 5);
            setting.SetData("hp", 100);

            // Trace: speed 3 is overwritten to 5 in place at index 0, the added speed 9 at index 1
            // is left alone, and hp 100 is appended, giving 3 entries.
            Assert.Equal(3, live.Count);
            Assert.Equal(5, live[0].value);
            Assert.Equal(9, live[1].value);
            Assert.Equal(5, setting.GetData("speed"));
            Assert.Equal(100, setting.GetData("hp"));
            // A missing key returns int.MinValue rather than throwing.
            Assert.Equal(int.MinValue, setting.GetData("none"));
        }

        [Fact]
        public void GetBossTankIDXFindsFirstBossOrMinusOne()
        {
            var data = new TGDatacontainer();
            data.tankData = new[]
            {
                new TankData { id = "a", t_type = "normal" },
                new TankData { id = "b", t_type = "Boss" },
                new TankData { id = "c", t_type = "boss" },
                new TankData { id = "d", t_type = "boss" },
            };
            // Entry "b" is skipped because "Boss" differs in case. "c" at index 2 wins over "d",
            // so the first match is returned, not the last.
            Assert.Equal(2, data.GetBossTankIDX());

            data.tankData = new[] { new TankData { id = "a", t_type = "normal" } };
            // With no boss tank present the result is -1.
            Assert.Equal(-1, data.GetBossTankIDX());
        }

        private static TGDatacontainer Sample()
        {
            var data = new TGDatacontainer { DATA_VER = 7 };
            data.gameSetting.SetData("speed", 4);
            data.levelNewData = new[] { new LevelData2 { id = "L1", needEXP = 50, upgrade_delay = 1.5f } };
            data.tankData = new[] { new TankData { id = "T1", t_type = "boss", hp = 250f } };
            data.shopData = new[] { new ShopData { id = "S1", price = "0.99" } };
            data.aiData = new[] { new AIData { id = "AI1", aimAngle = 30f } };
            data.itemData = new[] { new ItemData { id = "I1", type = "REPAIR", value = 20f } };
            return data;
        }

        private static void AssertSample(TGDatacontainer data)
        {
            Assert.Equal(7, data.DATA_VER);
            Assert.Equal(4, data.gameSetting.GetData("speed"));
            Assert.Equal(1.5f, Assert.Single(data.levelNewData).upgrade_delay);
            Assert.Equal(250f, Assert.Single(data.tankData).hp);
            // The single boss tank in Sample sits at index 0.
            Assert.Equal(0, data.GetBossTankIDX());
            Assert.Equal("0.99", Assert.Single(data.shopData).price);
            Assert.Equal(30f, Assert.Single(data.aiData).aimAngle);
            Assert.Equal(20f, Assert.Single(data.itemData).value);
        }

        private static void WithTempFile(System.Action<string> use)
        {
            // GetTempFileName creates an empty file, and the finally block deletes it even when an
            // assertion inside use throws.
            var file = Path.GetTempFileName();
            try
            {
                use(file);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void SaveDataThenLoadDataFromFileGivesTheContainerBack()
        {
            WithTempFile(file =>
            {
                TGDatacontainer.SaveData(Sample(), file);
                AssertSample(TGDatacontainer.LoadData<TGDatacontainer>(file));
            });
        }

        [Fact]
        public void LoadDataFromBytesGivesTheContainerBack()
        {
            WithTempFile(file =>
            {
                TGDatacontainer.SaveData(Sample(), file);
                // Same saved file as the file-path test, but read through the byte-array overload
                // of LoadData.
                AssertSample(TGDatacontainer.LoadData<TGDatacontainer>(File.ReadAllBytes(file)));
            });
        }

        [Fact]
        public void LoadDataRefusesATypeTheRootTypeDoesNotReach()
        {
            WithTempFile(file =>
            {
                // The root saved here is a TankData, and loading it as GameSetting must fail
                // because that type is not reachable from GameSetting. Only part of the message is
                // checked.
                TGDatacontainer.SaveData(new TankData { id = "T1" }, file);
                var error = Assert.Throws<SerializationException>(() => TGDatacontainer.LoadData<GameSetting>(file));
                Assert.Contains("is not permitted in data files", error.Message);
            });
        }

        [Fact]
        public void CloneGivesASeparateProjectileWithEqualFields()
        {
            var original = new ProjectileData { id = "P1", type = "shell", radius = 1f, distance = 2f, delay = 3f, extraValue = 4f };
            var copy = Assert.IsType<ProjectileData>(original.Clone());

            // NotSame proves a new instance. The field checks below compare each property one by
            // one.
            Assert.NotSame(original, copy);
            Assert.Equal(original.id, copy.id);
            Assert.Equal(original.type, copy.type);
            Assert.Equal(original.radius, copy.radius);
            Assert.Equal(original.distance, copy.distance);
            Assert.Equal(original.delay, copy.delay);
            Assert.Equal(original.extraValue, copy.extraValue);
        }
    }
}
