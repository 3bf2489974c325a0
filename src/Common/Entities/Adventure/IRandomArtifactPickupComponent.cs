/*
 * Artifact pickup that exposes an artifact tier and category and lets the concrete artifact type
 * be set afterwards.
 */
using System;
using SongsOfConquest.Client;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using UnityEngine;

namespace SongsOfConquest.Common.Entities.Adventure
{
	public interface IRandomArtifactPickupComponent : IArtifactPickupComponent, IDisposable
	{
		ArtifactTier Tier { get; }

		ArtifactCategory Category { get; }

		void SetArtifact(ArtifactTypes type);
	}
}
