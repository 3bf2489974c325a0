/*
 * Chooses a config environment (public test realm, production or develop) from the platform beta
 * name and the cloud build branch. It then initializes the analytics cloud service with that
 * environment's name and id before initializing the game config with the same name.
 */
using Fennelia.Analytics;
using Fennelia.GameConfig;
using SongsOfConquest.SocialPlatforms;

namespace SongsOfConquest.Common
{
	public class GameConfigInitializer
	{
		public GameConfigInitializer(IGameConfig gameConfig, PlatformInformation platformInformation)
		{
			var betaName = platformInformation.BetaName.ToLower();
			GameConfigEnvironment environment;
			// The match is case-insensitive and needs all three words somewhere in the name, in
			// any order.
			if (betaName.Contains("public") && betaName.Contains("test") && betaName.Contains("realm"))
			{
				environment = GameConfigEnvironment.PublicTestRealm;
			}
			else
			{
				// Only a cloud build from the "master" branch counts as production. Missing build
				// info falls to Develop.
				environment = SystemInfo.CloudBuildInfo?.gitBranch == "master" ? GameConfigEnvironment.Production : GameConfigEnvironment.Develop;
			}
			string environmentName = GetEnvironmentName(environment, out string id);
			UnityCloud.Initialize(environmentName, id);
			gameConfig.Initialize(environmentName);
		}
		
		/// <summary>
		/// Maps each environment to its config name and service id. Any unlisted value falls
		/// through to the develop pair.
		/// </summary>
		string GetEnvironmentName(GameConfigEnvironment environment, out string id)
		{
			switch (environment)
			{
				case GameConfigEnvironment.Production:
					id = "YOUR_PRODUCTION_ENVIRONMENT_ID";
					return "production";
				case GameConfigEnvironment.PublicTestRealm:
					id = "YOUR_PUBLIC_TEST_REALM_ENVIRONMENT_ID";
					return "public-test-realm";
				default:
				case GameConfigEnvironment.Develop:
					id = "YOUR_DEVELOP_ENVIRONMENT_ID";
					return "develop";
				
			}
		}
	}
}
