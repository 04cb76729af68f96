/*
 * Defines serializable records for game data (achievements, items, AI tuning, levels, projectiles,
 * shop entries, tanks) and gathers several of them in TGDatacontainer, which also saves and loads
 * any object with BinaryFormatter. Saving writes without a binder. Loading attaches a binder built
 * from the requested root type. The binder walks that type's serialized fields, array element
 * types and generic arguments, and records every type it reaches by full name. It then rejects any
 * other type name found in the stream. GameSetting stores its key/value integers as a list of
 * small records, so they serialize as plain objects.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace TGDataCommon
{
    public enum ItemType
    {
        EXP,
        EXP_TANK,
        REPAIR,
        TANK_CHANGE,
        LEVELUP,
        MINE,
        RANDOM,
        MAX,
    }

    #region Data Defines
    [System.Serializable]
    public class AchivementData
    {
        public string id;
        public string achivement_type;
        public int target_value;
        public string google_key;
        public string apple_key;
        public string reward_tank;
        public string language_title;
        public string language_desc;
        public string platformkey1;
        public string platformkey2;
    }

    [System.Serializable]
    public class ItemData
    {
        public string id;
        public string type;
        public float value;
        public float time;
        public float percentage;
        public float bossPercentage;
        public string languageId;
    }

    [System.Serializable]
    public class AIData
    {
        public string id;
        public float create;
        public float AI_check;

        // Type
        public float t_ignore;
        public float t_action;

        // Destroy
        public float d_check;
        public float d_run;
        public float d_attack;
        public float d_chase;

        // Mine
        public float m_ignore;
        public float m_check;

        // Flee
        public float f_ignore;
        public float f_run;
        public float f_move;

        // Chase
        public float c_ignore;
        public float c_attack;
        public float c_move;

        //Escape
        public float e_ignore;
        public float e_get;

        public float d_booster;
        public float f_booster;
        public float c_booster;

        public float aimAngle;
    }

    [System.Serializable]
    public class GameSettingData
    {
        public string key;
        public int value;
    }

    [System.Serializable]
    public class GameSetting
    {
        /// <summary>
        /// Lookups scan this list from the start. When a key appears twice, GetData reads the first
        /// entry and SetData updates the first entry.
        /// </summary>
        public System.Collections.Generic.List<GameSettingData> dict;


        public GameSetting()
        {
            dict = new System.Collections.Generic.List<GameSettingData>();
        }

        /// <summary>
        /// Returns the live list, not a copy, so changes made by the caller show up in later
        /// GetData and SetData calls.
        /// </summary>
        public System.Collections.Generic.List<GameSettingData> GetDictionary()
        {
            return dict;
        }

        /// <summary>
        /// Uses ordinal string equality. A missing key returns int.MinValue, so a stored
        /// int.MinValue cannot be told apart from an absent key. For example, GetData("x") on an
        /// empty setting returns -2147483648.
        /// </summary>
        public int GetData(string key)
        {
            foreach(var d in dict)
            {
                if (d.key == key)
                {
                    return d.value;
                }
            }
            return int.MinValue;
        }

        /// <summary>
        /// Works as an upsert: it overwrites the first matching entry in place, or appends a new
        /// one. Calls to this method alone never create duplicate keys, but the list from
        /// GetDictionary or from a loaded file can still hold them.
        /// </summary>
        public void SetData(string key, int value)
        {
            foreach(var d in dict)
            {
                if (d.key == key)
                {
                    d.value = value;
                    return;
                }
            }
            dict.Add(new GameSettingData { key = key, value = value});
        }
    }

    [System.Serializable]
    public class LevelData
    {
        public string id;
        public int needEXP;
        public string iconName;
        public string effectName;
        public string projectileID;
        public int upgradeset;
        public int upgradetype;
    }

    [System.Serializable]
    public class LevelData2
    {
        public string id;
        public int needEXP;
        public string iconName;
        public string effectName;
        public string projectileID;
        public int upgradeset;
        public int upgradetype;

        public int upgrade_hp;
        public int upgrade_dmg;
        public int upgrade_reload;
        public int upgrade_hpregen;
        public int upgrade_mask;

        public float upgrade_delay;
    }

    [System.Serializable]
    public class ProjectileData : System.ICloneable
    {
        public string id;
        public string type;
        public float radius;
        public float distance;
        public float delay;
        public float extraValue;
        /// <summary>
        /// Copies all six fields into a new instance, so later assignments to the copy's fields
        /// leave the original unchanged.
        /// </summary>
        public object Clone()
        {
            return new ProjectileData
            {
                id = id,
                type = type,
                radius = radius,
                distance = distance,
                delay = delay,
                extraValue = extraValue
            };
        }

    }

    [System.Serializable]
    public class ShopData
    {
        public string id;
        public string item_name;
        public string item_type;
        public string data_id;
        public string price;
        public string google_iap_id;
        public string apple_iap_id;
        public string onestore_iap_id;
    }

    [System.Serializable]
    public class TankData
    {
        public string id;
        public string displayName;
        public string prefabName;
        public int order;
        public float radius;
        public float damage;
        public float hp;
        public float hpRegenSpeed;
        public float reloadSpeed;
        public float moveSpeed;
        public float turretSpeed;
        public float turrningSpeed;
        public float splashSize;
        public int package;
        public string t_type;
        public int bot_create_ratio;
        public int change_ratio;
        public int ammoclip;
        public float firedelay;
        public float firepointX;
        public float firepointY;
        public float firepointZ;
        public float sizeWidth;
        public float sizeHeight;
        public float centerX;
        public float centerY;
        public float centerZ;
        public int tank_type;
        public int start_level;
        public int gacha_weight;
        public int tankAttrAtk;
        public int tankAttrDef;
        public int tankAttrSpd;
    }

    [System.Serializable]
    public class TankShapeData
    {
        public float firepointX;
        public float firepointY;
        public float firepointZ;
        public float sizeWidth;
        public float sizeHeight;
        public float centerX;
        public float centerY;
        public float centerZ;
    }
    #endregion
    [System.Serializable]
    public class TGDatacontainer
    {
        public int DATA_VER;

        public GameSetting gameSetting;
        public LevelData2[] levelNewData;

        public TankData[] tankData;
        public ShopData[] shopData;
        public AIData[] aiData;
        public ItemData[] itemData;

        /// <summary>
        /// Starts with an empty GameSetting so a newly built container has a usable settings list.
        /// The arrays stay null until assigned. BinaryFormatter fills fields from the stream
        /// without running this constructor.
        /// </summary>
        public TGDatacontainer()
        {
            gameSetting = new GameSetting();
        }

        #region Getter
        /// <summary>
        /// Returns the index of the first tank whose t_type equals "boss" exactly (case-sensitive),
        /// or -1 if there is none. tankData must already be assigned, because its Length is read
        /// first.
        /// </summary>
        public int GetBossTankIDX()
        {
            int max = this.tankData.Length;
            for (int i = 0; i < max; ++i)
            {
                if (this.tankData[i].t_type == "boss")
                {
                    return i;
                }
            }
            return -1;
        }
        #endregion

        #region Static Function
        /// <summary>
        /// FileMode.Create truncates an existing file, and FileShare.None blocks other opens while
        /// writing. The using block closes the stream even if Serialize throws, but the file may
        /// then be left partly written. Every object in the graph must be marked serializable.
        /// </summary>
        public static void SaveData<T>(T data, string filename)
        {
            var bf = new BinaryFormatter();
            using (var stream = new FileStream(filename,
                        FileMode.Create, FileAccess.Write, FileShare.None))
            {
                bf.Serialize(stream, data);
            }
        }

        /// <summary>
        /// Only types reachable from T can be bound. If the stream's root object is a different
        /// allowed type, the cast to T throws.
        /// </summary>
        public static T LoadData<T>(string filename)
        {
            var bf = new BinaryFormatter { Binder = new PreMergeToMergedDeserializationBinder(typeof(T)) };
            using (Stream stream = File.OpenRead(filename))
            {
                return (T)bf.Deserialize(stream);
            }
        }

        /// <summary>
        /// Same as the file overload, but reads from an in-memory stream over the given bytes.
        /// </summary>
        public static T LoadData<T>(byte[] bytes)
        {
            var bf = new BinaryFormatter { Binder = new PreMergeToMergedDeserializationBinder(typeof(T)) };
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                return (T)bf.Deserialize(stream);
            }
        }
        #endregion
    }


    sealed class PreMergeToMergedDeserializationBinder : SerializationBinder
    {
        /// <summary>
        /// Keyed by Type.FullName. It stays null when the parameterless constructor is used, and
        /// that switches BindToType to plain lookup in the executing assembly.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, System.Type> allowedTypes;

        public PreMergeToMergedDeserializationBinder()
        {
        }

        public PreMergeToMergedDeserializationBinder(System.Type rootType)
        {
            allowedTypes = new System.Collections.Generic.Dictionary<string, System.Type>();
            AddType(rootType);
        }

        /// <summary>
        /// Stops on null, on a type without a FullName, or on a type already recorded. The last
        /// check also ends recursion through self-referencing fields. Array types register their
        /// element type and return without walking fields. Generic types register their arguments
        /// and then fall through to the field walk.
        /// </summary>
        private void AddType(System.Type type)
        {
            if (type == null || type.FullName == null || allowedTypes.ContainsKey(type.FullName))
            {
                return;
            }
            allowedTypes.Add(type.FullName, type);
            if (type.IsArray)
            {
                AddType(type.GetElementType());
                return;
            }
            if (type.IsGenericType)
            {
                foreach (var arg in type.GetGenericArguments())
                {
                    AddType(arg);
                }
            }
            // DeclaredOnly plus the walk up the base chain visits each class's own public and
            // private instance fields exactly once. Fields marked NonSerialized are skipped,
            // because the formatter does not write them.
            const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance
                | System.Reflection.BindingFlags.Public
                | System.Reflection.BindingFlags.NonPublic
                | System.Reflection.BindingFlags.DeclaredOnly;
            for (var t = type; t != null; t = t.BaseType)
            {
                foreach (var field in t.GetFields(flags))
                {
                    if (!field.IsNotSerialized)
                    {
                        AddType(field.FieldType);
                    }
                }
            }
        }

        /// <summary>
        /// In allowlist mode the assembly name from the stream is ignored and only the full type
        /// name is matched. For example, "TGDataCommon.TankData" written by another assembly still
        /// binds to the TankData known here.
        /// </summary>
        public override System.Type BindToType(string assemblyName, string typeName)
        {
            if (allowedTypes == null)
            {
                // Fallback mode pairs the stream's type name with this assembly's full name,
                // whatever assembly the stream recorded.
                string currentAssembly = System.Reflection.Assembly.GetExecutingAssembly().FullName;
                return System.Type.GetType(string.Format("{0}, {1}", typeName, currentAssembly));
            }
            System.Type allowed;
            if (allowedTypes.TryGetValue(typeName, out allowed))
            {
                return allowed;
            }
            // Any type name not collected from the root type aborts deserialization here.
            throw new SerializationException(string.Format("Type '{0}' is not permitted in data files.", typeName));
        }

    }
}
