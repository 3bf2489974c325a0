/*
 * Sends at most one SocialEvent per instance. Tick polls until analytics has started and the
 * social platform is logged in, then submits and clears _isDirty, which nothing sets again, so
 * later logins send nothing.
 */
using System;
using Fennelia.SocialPlatforms;
using UnityEngine;
using Zenject;

namespace Analytics {

	public class SocialAnalyticsManager : ITickable {

		private readonly IAnalytics _analytics;

		private readonly ISocialManager _socialManager;

		private bool _isDirty = true;

		public SocialAnalyticsManager(IAnalytics analytics, ISocialManager socialManager) {
			_analytics = analytics;
			_socialManager = socialManager;
		}

		public void Tick()
		{

			if (!_isDirty || !_analytics.isStarted || !_socialManager.IsLoggedIn)
				return;

			try
			{
				var ev = new SocialEvent()
				{
					platform_name = _socialManager.PlatformName,
					beta_name = _socialManager.CurrentBetaName
				};

				_analytics.SubmitEvent(ev);
			}
			catch (Exception e)
			{
				Debug.LogError(e.Message);
			}

			_isDirty = false;
		}
	}
}
