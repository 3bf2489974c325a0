/*
 * Sends a JSON record of each AI adventure decision to a remote host over HTTP. Initialize creates
 * a session id and subscribes to the AI's about-to-execute event and to new-turn commands. Each
 * decision with a selected option becomes a payload holding the map metadata, turn, round, the
 * chosen option and the current team, commanders and troops. The payload is serialized with the
 * custom converters below and sent by PUT to a URL built from the session id, turn, round and a
 * per-turn decision counter. Failures are only logged, so the game carries on whether the send
 * works or not.
 */
using System;
using System.Collections.Generic;
using Fennelia.UtilityAI;
using SongsOfConquest.Common.Ai.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using static SongsOfConquest.Common.Map.MapFormat;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SongsOfConquest.Common.Bacterias;
using UnityEngine;
using UnityEngine.Networking;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public class AiDataReporter : IAiDataReporter, IInitializable, IDisposable
    {
        /// <summary>
        /// Shared by every request. The converters flatten game-state types into strings or plain
        /// numbers so the dump stays small. ReferenceLoopHandling.Ignore skips any property that
        /// would loop back to an object already being written, instead of throwing on the cyclic
        /// references found in game state.
        /// </summary>
        private static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            Converters = new List<JsonConverter>
            {
                new StringEnumConverter(),
                new ColorConverter(),
                new BacteriaConverter(),
                new BacteriaModifierConverter(),
                new BacteriaModifierListConverter(),
                new BacteriaModifierIListConverter(),
                new StatisticsConverter(),
                new StatisticsListConverter(),
                new ModifiableStatsIntConverter(),
                new ModifiableStatsFloatConverter()
            },
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        /// <summary>
        /// Path segment placed between the host and the document id in every request URL.
        /// </summary>
        private const string ADVENTURE_ENDPOINT = "aiadventure/_doc";

        /// <summary>
        /// The converters here are for writing only: each ReadJson ignores the input and returns a
        /// fixed value, which is null for the others and Color.clear for this one.
        /// </summary>
        private class ColorConverter : JsonConverter<Color>
        {
            public override void WriteJson(JsonWriter writer, Color value, JsonSerializer serializer)
            {
                // A colour is written as the single string from Color.ToString rather than as an
                // object with r, g, b and a fields.
                writer.WriteValue(value.ToString());
            }

            public override Color ReadJson(JsonReader reader, Type objectType, Color existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                return Color.clear;
            }
        }

        private class StatisticsConverter : JsonConverter<ITeamStatisticsState>
        {
            public override void WriteJson(JsonWriter writer, ITeamStatisticsState value, JsonSerializer serializer)
            {
                // A null statistics state is written as an empty string, not as JSON null.
                writer.WriteValue(value?.ToString() ?? string.Empty);
            }

            public override ITeamStatisticsState ReadJson(JsonReader reader, Type objectType, ITeamStatisticsState existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                return null;
            }
        }

        private class StatisticsListConverter : JsonConverter<IList<ITeamStatisticsState>>
        {
            public override void WriteJson(JsonWriter writer, IList<ITeamStatisticsState> value, JsonSerializer serializer)
            {
                // Writes ToString of the list object itself, so none of the entries' contents are
                // written.
                writer.WriteValue(value?.ToString() ?? string.Empty);
            }

            public override IList<ITeamStatisticsState> ReadJson(JsonReader reader, Type objectType, IList<ITeamStatisticsState> existingValue, bool hasExistingValue,
                JsonSerializer serializer)
            {
                return null;
            }
        }

        private class BacteriaConverter : JsonConverter<BacteriaReference>
        {
            public override void WriteJson(JsonWriter writer, BacteriaReference value, JsonSerializer serializer)
            {
                // A null reference is written as BacteriaTypes.Plain, so the field always holds a
                // type value.
                writer.WriteValue(value != null ? value.BacteriaType : BacteriaTypes.Plain);
            }

            public override BacteriaReference ReadJson(JsonReader reader, Type objectType, BacteriaReference existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                return null;
            }
        }

        private class BacteriaModifierConverter : JsonConverter<BacteriaModifier>
        {
            public override void WriteJson(JsonWriter writer, BacteriaModifier value, JsonSerializer serializer)
            {
                // Every modifier is replaced by the same placeholder text, whatever it contains.
                writer.WriteValue("RemovedFromDumpToSaveSpace");
            }

            public override BacteriaModifier ReadJson(JsonReader reader, Type objectType, BacteriaModifier existingValue, bool hasExistingValue,
                JsonSerializer serializer)
            {
                return null;
            }
        }

        private class BacteriaModifierListConverter : JsonConverter<List<BacteriaModifier>>
        {
            public override void WriteJson(JsonWriter writer, List<BacteriaModifier> value, JsonSerializer serializer)
            {
                // The whole list, however many modifiers it holds, collapses to one placeholder
                // string.
                writer.WriteValue("RemovedFromDumpToSaveSpace");
            }

            public override List<BacteriaModifier> ReadJson(JsonReader reader, Type objectType, List<BacteriaModifier> existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                return null;
            }
        }

        private class BacteriaModifierIListConverter : JsonConverter<IList<BacteriaModifier>>
        {
            public override void WriteJson(JsonWriter writer, IList<BacteriaModifier> value, JsonSerializer serializer)
            {
                writer.WriteValue("RemovedFromDumpToSaveSpace");
            }

            public override IList<BacteriaModifier> ReadJson(JsonReader reader, Type objectType, IList<BacteriaModifier> existingValue, bool hasExistingValue,
                JsonSerializer serializer)
            {
                return null;
            }
        }

        private class ModifiableStatsIntConverter : JsonConverter<IModifiableStats<int>>
        {
            public override void WriteJson(JsonWriter writer, IModifiableStats<int> value, JsonSerializer serializer)
            {
                // Writes only the number returned by GetValue, so the stat appears in the JSON as
                // a plain value.
                writer.WriteValue(value.GetValue());
            }

            public override IModifiableStats<int> ReadJson(JsonReader reader, Type objectType, IModifiableStats<int> existingValue,
                bool hasExistingValue, JsonSerializer serializer)
            {
                return null;
            }
        }

        private class ModifiableStatsFloatConverter : JsonConverter<IModifiableStats<float>>
        {
            public override void WriteJson(JsonWriter writer, IModifiableStats<float> value, JsonSerializer serializer)
            {
                writer.WriteValue(value.GetValue());
            }

            public override IModifiableStats<float> ReadJson(JsonReader reader, Type objectType, IModifiableStats<float> existingValue,
                bool hasExistingValue, JsonSerializer serializer)
            {
                return null;
            }
        }

        /// <summary>
        /// Base URL without trailing slashes, so that joining it with "/" never gives a double
        /// slash.
        /// </summary>
        private string Host { get; }
        private string ScmVersion { get; }
        /// <summary>
        /// Null until Initialize runs. It is used as the Session field and as the first part of
        /// every document id.
        /// </summary>
        private string Guid { get; set; }

        /// <summary>
        /// One document per decision. Newtonsoft writes the public fields under their own names as
        /// JSON keys.
        /// </summary>
        private class ElasticPayload
        {
            public DateTime Timestamp;
            public string Session;
            public string Version;
            public AdventureMapMetadata Map;
            public int Turn;
            public int Round;
            public IAiOption<IDecisionInput> AiOption;
            public ITeamState CurrentTeam;
            public ICommanderState[] CurrentCommanders;
            public ITroopState[] CurrentTroops;
        }

        [Inject] private IAdventureAi _adventureAi;
        [Inject] private ICommonAdventureFacade _adventureFacade;
        /// <summary>
        /// Counts decisions within the current turn, starting at 1. It keeps document ids unique
        /// when the same turn and round produce several decisions.
        /// </summary>
        private int _decisionIndex = 1;

        [Inject]
        public AiDataReporter(string hostUrl)
        {
            Host = hostUrl.TrimEnd('/').Trim();
            var rev = SystemInfo.CloudBuildInfo.gitHash;
            // Any null or empty revision hash is recorded as "unknown", so the Version field is
            // never empty.
            ScmVersion = string.IsNullOrEmpty(rev) ? "unknown" : rev;
        }

        private void HandleAboutToExecute(AiDecisionMadePayload payload)
        {
            // Decisions with no selected option are neither sent nor counted.
            if (payload.SelectedOption == null) return;
            PublishData(payload);
            // Incremented after publishing, so the URL used the value from before the increment.
            // It is also incremented when PublishData caught an exception, so a failed send still
            // uses up its index.
            _decisionIndex++;
        }

        private void PublishData(AiDecisionMadePayload data)
        {
            // Building the payload, serializing it or starting the request can throw. The
            // exception is logged as a warning and not rethrown, so the AI's decision goes ahead
            // anyway.
            try
            {
                var elasticPayload = CreatePayload(data);
                var request = CreateWebRequest(elasticPayload).SendWebRequest();
                // The request runs asynchronously. LogOnError is called once it finishes and only
                // reports; nothing retries.
                request.completed += LogOnError;
            }
            catch (Exception e)
            {
                Log.Warning($"{nameof(AiDataReporter)} could not send {data}, will print exception and continue");
                Log.Warning($"{e.Message}");
            }
        }

        /// <summary>
        /// Snapshots the decision at call time. Timestamp is local time, and Map is read from the
        /// level that is loaded right then.
        /// </summary>
        private ElasticPayload CreatePayload(AiDecisionMadePayload data) => new ElasticPayload()
        {
            Timestamp = DateTime.Now,
            Session = Guid,
            Version = ScmVersion,
            Map = _adventureFacade.Level.GetMap().Metadata,
            Turn = data.Turn,
            Round = data.Round,
            AiOption = data.SelectedOption,
            CurrentTeam = data.CurrentTeam,
            CurrentCommanders = data.CurrentCommanders,
            CurrentTroops = data.CurrentTroops
        };

        private UnityWebRequest CreateWebRequest(ElasticPayload elasticPayload)
        {
            var serialized = JsonConvert.SerializeObject(elasticPayload, SerializerSettings);
            // Sent as a PUT with the serialized payload as the body. The id is in the URL, so the
            // host stores the document under that chosen id.
            var request = UnityWebRequest.Put(CreateUrlEndpoint(elasticPayload), serialized);
            request.SetRequestHeader("Content-Type", "application/json");
            return request;
        }

        /// <summary>
        /// For example, in turn 3, round 2, the second decision of that turn goes to
        /// Host/aiadventure/_doc/&lt;session&gt;_3_2_2.
        /// </summary>
        private string CreateUrlEndpoint(ElasticPayload data) => $"{Host}/{ADVENTURE_ENDPOINT}/{Guid}_{data.Turn}_{data.Round}_{_decisionIndex}";

        private void LogOnError(AsyncOperation asyncOperation)
        {
            var req = asyncOperation as UnityWebRequestAsyncOperation;
            // The operation is the one returned by SendWebRequest in PublishData. On anything
            // other than success, it logs the error, the request body decoded as UTF-8 and the
            // response text.
            if (req.webRequest.result != UnityWebRequest.Result.Success)
            {
                UnityEngine.Debug.LogWarning($"{nameof(AiDataReporter)} Error posting AI decision data to elastisearch: {req.webRequest.error}");
                UnityEngine.Debug.LogWarning($"{nameof(AiDataReporter)} Request: {System.Text.Encoding.UTF8.GetString(req.webRequest.uploadHandler.data)}");
                UnityEngine.Debug.LogWarning($"{nameof(AiDataReporter)} Response: {req.webRequest.downloadHandler.text}");
            }
        }

        public void Initialize()
        {
            UnityEngine.Debug.Log($"Elasticsearch URL: {Host}");

            // A new id is made on each Initialize, so every session's documents have their own id
            // prefix. It is set before the subscriptions below, so no payload is built without it.
            Guid = System.Guid.NewGuid().ToString();
            UnityEngine.Debug.Log($"Elasticsearch id: {Guid}");

            _adventureAi.OnAboutToExecute += HandleAboutToExecute;
            _adventureFacade.Commands.OnNewTurn += HandleNewTurn;
        }

        private void HandleNewTurn(OnNewTurnPayload obj)
        {
            // The counter restarts with each new turn. Ids still stay distinct because the turn
            // and round numbers are part of them.
            _decisionIndex = 1;
        }

        public void Dispose()
        {
            // Removes the same two handlers that Initialize added, so a disposed reporter no
            // longer sends anything.
            _adventureAi.OnAboutToExecute -= HandleAboutToExecute;
            _adventureFacade.Commands.OnNewTurn -= HandleNewTurn;
        }
    }
}
