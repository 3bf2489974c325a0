/*
 * Exposes a settable callback that receives an AI turn report payload.
 */
using System;
using UnityEngine;

namespace SongsOfConquest.Common.Ai.Adventure.Analytics
{
	public interface IAiAnalyticsEvents
	{
		Action<AiTurnReportPayload> OnTurnReport { get; set; }
	}
}
