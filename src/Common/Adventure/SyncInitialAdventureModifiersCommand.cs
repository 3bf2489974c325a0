/*
 * Rebuilds, on clients only, the initial set of bacteria modifiers that arrives split across
 * several responses. Each response's bytes are appended to one static buffer; part numbers start
 * at 1, and part 1 resets the buffer. When the last part arrives, the whole buffer is decompressed
 * to JSON and deserialized. Each change set found there selects a bacteria owner by id and type
 * name, and that owner's modifiers are replaced with the listed ones. Parts must arrive in order
 * and not interleave with another transfer, because the buffer has no per-transfer identity.
 */
using Cysharp.Threading.Tasks;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Utilities;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Rewards;
using System;
using System.Collections.Generic;
using System.Linq;
using Zenject;

namespace SongsOfConquest.Common.Adventure
{
    public class SyncInitialAdventureModifiersCommand : ISyncCommandContainer
    {
        public class Response : ICommandResponse
        {
            public int CurrentPart;
            public int TotalParts;
            public byte[] PartialData;

            public Response(int currentPart, int totalParts, byte[] partialData)
            {
                CurrentPart = currentPart;
                TotalParts = totalParts;
                PartialData = partialData;
            }
        }

        public class ResponseExecutor : AbstractCommandResponseExecutor<Response>
        {
            [InjectOptional]
            private IClientAdventureFacade _clientAdventureFacade;

            [Inject(Id = "Fast")]
            private ICompressionUtility _compressionUtility;

            [Inject]
            private IJsonSerializer _jsonSerializer;

            /// <summary>
            /// Static, so it is shared by every executor instance and keeps bytes between calls
            /// until the final part.
            /// </summary>
            private static List<byte> _compiledData = new List<byte>();

            protected override void Execute(Response response, ExecutorInfo info)
            {
                if (info.isServer == false)
                { 
                    // A value of 1 or less starts a new transfer. With one part, the buffer is
                    // cleared, filled and decoded in the same call, since CurrentPart 1 equals
                    // TotalParts 1.
                    if (response.CurrentPart <= 1)
                    {
                        _compiledData.Clear();
                    }

                    _compiledData.AddRange(response.PartialData);

                    // With TotalParts 3, parts 1 and 2 only accumulate bytes, and part 3 triggers
                    // decoding of the joined bytes.
                    if (response.CurrentPart == response.TotalParts)
                    {
                        string jsonData = _compressionUtility.Decompress(_compiledData.ToArray());
                        InitialSyncModifiers deserializedData = _jsonSerializer.FromJson<InitialSyncModifiers>(jsonData);

                        // A payload with no modifier array leaves all owners untouched.
                        if (deserializedData.AllModifiers != null)
                        {
                            for (int i = 0; i < deserializedData.AllModifiers.Length; i++)
                            {
                                ModifierChangeSet modifierSet = deserializedData.AllModifiers[i];
                                // Type.GetType returns null when the stored name cannot be
                                // resolved from this context.
                                Type modifierType = Type.GetType(modifierSet.TargetTypeName);
                                var bacteriaOwner = _clientAdventureFacade.Bacterias.GetOwner(modifierSet.TargetId, modifierType);
                                ModifyBacteriaOwner(bacteriaOwner, modifierSet.Changes);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Rebuilds one owner's modifier list from scratch. It purges the current modifiers,
            /// ensures the list exists and empties it, appends every change in order, and then
            /// calls ApplyAllModifiers once.
            /// </summary>
            private void ModifyBacteriaOwner(IBacteriaOwner bacteriaOwner, ModifierChangeSet.Change[] changes)
            {
                bacteriaOwner.PurgeBacteriaModifiers();

                if (bacteriaOwner.BacteriaModifiers == null)
                {
                    bacteriaOwner.BacteriaModifiers = new List<BacteriaModifier>();
                }

                bacteriaOwner.BacteriaModifiers.Clear();

                for (int i = 0; i < changes.Length; i++)
                {
                    ModifierChangeSet.Change change = changes[i];

                    // Only Apply changes are accepted. Any other type throws partway through,
                    // leaving the modifiers added so far in place and ApplyAllModifiers uncalled.
                    if (change.ChangeType == BacteriaModifierChangeType.Apply)
                    {
                        //Add to the end
                        bacteriaOwner.BacteriaModifiers.Add(change.Modifier);
                    }
                    else
                    {
                        //This should be IMPOSSIBLE at this point, because it never is called when a modifier exists already by first syncing!
                        throw new InvalidOperationException("Bacteria Modifiers should only be applied at this stage! Something has been coded wrong.");
                    }
                }

                // Runs once after the full list is in place, so the modifiers are applied in the
                // order the changes listed them.
                bacteriaOwner.ApplyAllModifiers();
            }
        }
    }
}
