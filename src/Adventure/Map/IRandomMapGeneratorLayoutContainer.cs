/*
 * Exposes a named map generator layout, a forced flag, and node metadata looked up by node id.
 */
namespace SongsOfConquest.Adventure.Map
{
	using Fennelia.MapGenerator;

	public interface IRandomMapGeneratorLayoutContainer
	{
		string name { get;  }
		bool isForced { get;  }
		MapGeneratorLayout layout { get; }
		bool TryGetMetadata(int nodeId, out NodeMetadata metadata);
	}
}
