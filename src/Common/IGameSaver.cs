/*
 * Game saving as asynchronous UniTask operations that can be cancelled, plus a callback raised
 * after a save.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Common
{
    public interface IGameSaver
    {
		/// <summary>
		/// OnGameSaved is a settable Action, so assigning it with = replaces any earlier listener;
		/// add further listeners with +=.
		/// </summary>
		public Action OnGameSaved { get; set; }

        UniTask SaveAs(AdventureGameMode gameMode, string name, CancellationToken cancellationToken = default);
        /// <summary>
        /// Unlike the other members, this returns bytes synchronously rather than a UniTask.
        /// </summary>
        byte[] SerializeForBugreport();
        UniTask QuickSave(AdventureGameMode gameMode, CancellationToken cancellationToken = default);
        UniTask AutoSave(AdventureGameMode gameMode, CancellationToken cancellationToken = default);
		/// <summary>
		/// Unlike the other save calls, this takes no AdventureGameMode.
		/// </summary>
		UniTask AutoSaveOnCampaignWin(CancellationToken cancellationToken = default);
	}
}
