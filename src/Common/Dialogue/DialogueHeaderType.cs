/*
 * Lists dialogue header styles with explicit values spaced by ten; Default is 0.
 */
namespace SongsOfConquest.Common.Dialogue
{
	public enum DialogueHeaderType
	{
		Default = 0,
		Custom = 10,
		Hidden= 20
	}
}
