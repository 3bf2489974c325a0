/*
 * Magic gate component with a color and a barrier flag, plus a status that has a getter, a setter
 * and a change callback.
 */
using System;

namespace SongsOfConquest.Common.Entities.Adventure
{
    public interface IMagicGateCommonComponent : IMapEntityComponent, IDisposable
	{
		Action<MagicGateStatus> onStatusChanged { get; set; }

		MagicGateColor color { get; }

		void SetStatus(MagicGateStatus status);

		MagicGateStatus GetStatus();

		bool isBarrier { get; }
	}
}
