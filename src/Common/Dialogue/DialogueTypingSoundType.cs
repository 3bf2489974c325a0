/*
 * Lists dialogue typing sounds with sparse explicit values; Default is 0, so an unset field
 * resolves to it.
 */
namespace SongsOfConquest.Common.Dialogue
{
	public enum DialogueTypingSoundType
	{
		Default = 0,
		Silent = 1,
		Rats = 50,
		Ghostly = 100
	}
}
