/*
 * Team colours with explicit values. The numbering jumps from Orange = 8 to Pink = 14, so the
 * values are not contiguous.
 */
using SongsOfConquest.Common;

namespace SongsOfConquest.Common
{
    public enum TeamColor
    {
		Default = 0,
	    
	    Blue = 1,
		
		Purple = 2,
		
		Red = 3,

		Green = 4,

		DarkBlue = 5,
		
		Yellow = 6,
		
		Teal = 7,
		
		Orange = 8,

		Pink = 14,
		
		Black = 15,

		Neutral = 16
    }
}
