/*
 * Serializable record of a fired random event: the team, the seed it was rolled with, the event
 * reference, and the recipient identified by id and type name.
 */
using System;

namespace SongsOfConquest.Common.Adventure
{
	[Serializable]
	public class RandomEventResult
	{
		public int TeamId;
		public int EventSeed;
		public int RecipientId;
		public string RecipientTypeName;

		public RandomEventReference EventReference;

		/// <summary>
		/// Resolved with Type.GetType on every access; gives null when the name cannot be resolved.
		/// </summary>
		public Type RecipientType => Type.GetType(RecipientTypeName); 
		
		public RandomEventResult(int teamId, int eventSeed, int recipientId, string recipientTypeName, RandomEventReference reference)
		{
			TeamId = teamId;
			EventSeed = eventSeed;
			RecipientId = recipientId;
			RecipientTypeName = recipientTypeName;
			
			EventReference = reference;
		}
	}
}
