/*
 * A column header button that cycles a sort arrow on each click: None or Ascending becomes
 * Descending, and Descending becomes Ascending, so None is reached only through Reset.
 */
using System.Collections;
using SongsOfConquest.Common.Details;
using UnityEngine;
using UnityEngine.UI;

namespace SongsOfConquest.Client.UI
{
	public class TableSortUIButton : UIButton
	{
		public enum SortMode
		{
			Descending,
			Ascending,
			None
		}

		[SerializeField] 
		private Image _sortImage;
		
		public SortMode CurrentSortMode { get; private set; } = SortMode.None;

		private void Awake()
		{
			OnClicked += HandleClicked;
			_sortImage.gameObject.SetActive(false);
		}

		private void OnDestroy()
		{
			OnClicked -= HandleClicked;
		}

		private void HandleClicked()
		{
			if (CurrentSortMode == SortMode.Ascending || CurrentSortMode == SortMode.None)
			{
				CurrentSortMode = SortMode.Descending;
			}
			else
			{
				CurrentSortMode = SortMode.Ascending;
			}
			
			UpdateGraphics();
		}

		private void OnEnable()
		{
			StartCoroutine(AddOverflowToTooltip());
		}

		/// <summary>
		/// Checks truncation 0.1 s after enable; a clipped label then gets its full text as
		/// plain-text details.
		/// </summary>
		private IEnumerator AddOverflowToTooltip()
		{
			yield return new WaitForSeconds(0.1f);
			
			if (TextMesh.isTextTruncated)
			{
				SetDetails(new PlainTextDetails() { Text = TextMesh.Text });
			}
		}

		private void UpdateGraphics()
		{
			_sortImage.gameObject.SetActive(CurrentSortMode != SortMode.None);
			// Ascending turns the arrow to 90 degrees; every other mode turns it to -90.
			_sortImage.transform.localRotation = Quaternion.Euler(0f, 0f, CurrentSortMode == SortMode.Ascending ? 90 : -90);
		}

		public void Reset()
		{
			CurrentSortMode = SortMode.None;
			UpdateGraphics();
		}
	}
}
