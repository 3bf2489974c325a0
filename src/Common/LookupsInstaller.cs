using Fennelia.Utilities;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Gamestate.Faction;
using SongsOfConquest.Common.Gamestate.Global;
using SongsOfConquest.Common.Research;
using SongsOfConquest.Common.Skills;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common
{
	/// <summary>
	/// The manifests and lookups both the adventure and the battle read, each bound unless a parent has it.
	/// </summary>
	public abstract class LookupsInstaller<TDerived> : Installer<TDerived>
		where TDerived : LookupsInstaller<TDerived>
	{
		public const string BacteriaManifestPath = "Bacterias/BacteriaManifest";
		public const string TroopAbilityManifestPath = "TroopAbilities/TroopAbilityManifest";
		public const string ArtifactManifestPath = "Artifacts/ArtifactManifest";
		public const string ResearchManifestPath = "Research/ResearchManifest";
		public const string SkillManifestPath = "Skills/SkillManifest";
		public const string SkillPoolManifestPath = "Skills/SkillPoolManifest";
		public const string WielderManifestPath = "Commanders/WielderManifest";

		/// <summary>
		/// Binds T in the parent container, resolved from the child's, unless the parent has it.
		/// </summary>
		public static void ExportOne<T>(DiContainer child, DiContainer parent) where T : class
		{
			if (!parent.HasBinding<T>())
			{
				parent.Bind<T>().FromMethod(_ => child.Resolve<T>()).AsSingle();
			}
		}

		protected void BindManifests(IDataLoader dataLoader)
		{
			BindManifest<IBacteriaManifest, BacteriaManifest>(dataLoader, BacteriaManifestPath);
			BindManifest<ITroopAbilityManifest, TroopAbilityManifest>(dataLoader, TroopAbilityManifestPath);
			BindManifest<IArtifactManifest, ArtifactManifest>(dataLoader, ArtifactManifestPath);
			BindManifest<IResearchManifest, ResearchManifest>(dataLoader, ResearchManifestPath);
			BindManifest<ISkillManifest, SkillManifest>(dataLoader, SkillManifestPath);
			BindManifest<ISkillPoolManifest, SkillPoolManifest>(dataLoader, SkillPoolManifestPath);
			BindManifest<IWielderLookup, WielderManifest>(dataLoader, WielderManifestPath);
		}

		protected void BindLookups()
		{
			BindLookup<IBacteriaLookup, BacteriaLookup>();
			BindLookup<IArtifactLookup, ArtifactLookup>();
			BindLookup<IResearchLookup, ResearchLookup>();
			BindLookup<ISkillLookup, SkillLookup>();
			BindLookup<IMenuIconFactory, MenuIconFactory>();
			BindLookup<IFactionLookup, FactionLookup>();
			BindLookup<IAdventureStateFactory, AdventureStateFactory>();
			BindLookup<IMapEntityManifestRetriever, MapEntityManifestRetriever>();
		}

		/// <summary>
		/// own: bound in this container even when a parent binds another one.
		/// </summary>
		protected void BindManifest<TContract, TManifest>(IDataLoader dataLoader, string path, bool own = false)
			where TContract : class
			where TManifest : ScriptableObject, TContract
		{
			if (!own && Container.HasBinding<TContract>())
			{
				return;
			}

			Container.Bind<TContract>().FromInstance(dataLoader.Load<TContract>(path)).AsSingle();
		}

		protected void BindLookup<TContract, TLookup>() where TLookup : TContract
		{
			if (!Container.HasBinding<TContract>())
			{
				Container.BindInterfacesAndSelfTo<TLookup>().AsSingle();
			}
		}
	}
}
