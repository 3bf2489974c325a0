/*
 * Classifies attack sounds by weapon type and body sounds by material; IAudioUnitDefinition uses
 * both enums.
 */
namespace SongsOfConquest.Client.Audio
{
	public enum AttackSoundType
	{
		/// <summary>
		/// None is value zero, so it is the default of an unset AttackSoundType.
		/// </summary>
		None,
		Piercing,
		Slashing,
		Crushing,
		Magic,
		Bolt,
	}

	public enum BodySoundType
	{
		ClothFlesh,
		LightArmor,
		PlateArmor,
		MagicFlesh,
		Bone,
	}
}
