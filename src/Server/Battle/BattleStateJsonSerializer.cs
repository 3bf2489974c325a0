using System;
using Fennelia.Utilities;
using UnityEngine;

namespace SongsOfConquest.Server.Battle
{
    /// <summary>
    /// JSON for the battle state and the other engine-serialized battle data: their serialized
    /// fields and serialization callbacks, as the engine's JsonUtility writes and reads them. The
    /// battle facades copy, sync and clear the state with it.
    /// </summary>
    public class BattleStateJsonSerializer : IJsonSerializer
    {
        public string ToJson(object value)
        {
            return JsonUtility.ToJson(value);
        }

        public T FromJson<T>(string json)
        {
            return JsonUtility.FromJson<T>(json);
        }

        public object FromJson(string json, Type type)
        {
            return JsonUtility.FromJson(json, type);
        }

        public void FromJsonOverwrite(string json, object target)
        {
            JsonUtility.FromJsonOverwrite(json, target);
        }
    }
}
