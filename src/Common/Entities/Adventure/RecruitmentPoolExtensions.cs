/*
 * Extension helpers that check a requested troop list against a recruitment pool's stock, and that
 * look up available counts by TroopReference instead of its three fields.
 */
using SongsOfConquest.Common.Economy;

namespace SongsOfConquest.Common.Entities.Adventure {
	public static class RecruitmentPoolExtensions {
		/// <summary>
		/// Returns false at the first reference whose Size is more than the pool holds; for
		/// example, asking for 5 when 3 are available fails. An empty array returns true.
		/// </summary>
		public static bool HasEnoughInRecruitmentPool(this IRecruitmentPoolComponent recruitmentPool,
			TroopReference[] troopReferences) {
			for (int i = 0; i < troopReferences.Length; i++) {
				TroopReference checkReference = troopReferences[i];

				if (checkReference.Size > recruitmentPool.GetAvailableTroops(checkReference)) {
					return false;
				}
			}

			return true;
		}

		public static int GetAvailableTroops(this IRecruitmentPoolComponent recruitmentPool, TroopReference reference) {
			return recruitmentPool.GetAvailableTroops(reference.FactionIndex, reference.UnitIndex, reference.UpgradeType);
		}
	}
}
