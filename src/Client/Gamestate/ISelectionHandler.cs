/*
 * Tracks one selected commander and one selected map entity. Each has a change callback, a
 * CanSelect check and a Select overload that takes a SelectionSource. There is also a source-only
 * Select, a full clear and a clear for the map entity alone.
 */
using System;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Client.Gamestate
{
	public interface ISelectionHandler
	{
		Action<CommanderChangedPayload> OnCommanderChanged { get; set; }
		ICommanderState SelectedCommander { get; }
		Action<MapEntityChangedPayload> OnMapEntityChanged { get; set; }
		IMapEntity SelectedMapEntity { get; }
		bool Select(SelectionSource selectionSource);
		bool Select(ICommanderState commander, SelectionSource selectionSources);
		bool CanSelect(ICommanderState commanderState);
		bool Select(IMapEntity entity, SelectionSource selectionSource);
		bool CanSelect(IMapEntity entity);
		void Clear();
		void ClearMapEntity();
	}

	public enum SelectionSource
	{
		None,
		CommanderHUD,
		World,
		Hotkey,
		GameLogic,
		TownListHUD,
		StoreCommander,
		/// <summary>
		/// Unspecified aliases None, so both names compare equal and share the value zero.
		/// </summary>
		Unspecified = None,
	}
}
