/*
 * Writes a small sample data container to the file named on the command line, reads it back from
 * that same path and prints what was loaded. The printed settings, boss index and tank list come
 * from the loaded copy, so the output shows what survived the save and load round trip.
 */
using TGDataCommon;

namespace TGDataCommon.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // With no path argument, nothing is written and the exit code is 1.
            if (args.Length < 1)
            {
                System.Console.Error.WriteLine("usage: dotnet run --project example -- FILE");
                return 1;
            }

            var data = new TGDatacontainer { DATA_VER = 1 };
            data.gameSetting.SetData("start_level", 1);
            data.gameSetting.SetData("max_bots", 12);
            data.tankData = new[]
            {
                new TankData { id = "T01", displayName = "Scout", t_type = "normal", hp = 100f },
                new TankData { id = "T02", displayName = "Heavy", t_type = "normal", hp = 220f },
                new TankData { id = "T99", displayName = "Fortress", t_type = "boss", hp = 1500f },
            };
            // The same path is used for both SaveData and LoadData, so the file is overwritten and
            // then read back.
            TGDatacontainer.SaveData(data, args[0]);

            var loaded = TGDatacontainer.LoadData<TGDatacontainer>(args[0]);
            System.Console.WriteLine("DATA_VER: {0}", loaded.DATA_VER);
            foreach (var setting in loaded.gameSetting.GetDictionary())
            {
                System.Console.WriteLine("setting {0} = {1}", setting.key, setting.value);
            }
            // The tests expect the index of the first tank whose t_type is exactly "boss", which
            // is 2 ("Fortress") for this data.
            System.Console.WriteLine("boss tank index: {0}", loaded.GetBossTankIDX());
            foreach (var tank in loaded.tankData)
            {
                System.Console.WriteLine("tank {0} {1} ({2}) hp {3}", tank.id, tank.displayName, tank.t_type, tank.hp);
            }
            return 0;
        }
    }
}
