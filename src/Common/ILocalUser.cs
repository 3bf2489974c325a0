/*
 * The local user's profile data, with a change callback and a VIP info preference.
 */
using System;

namespace SongsOfConquest.Common
{
	public interface ILocalUser
	{
		string Name { get; }
		string Description { get; }
		string[] Tags { get; }
		bool IsVIP { get; }
		Action OnChanged { get; set; }
		
		bool AllowVipInfo { get; set; }
	}
}
