/*
 * Holds a team color index from -1 to 15, where -1 means none, and pushes it to every
 * ITeamColorNode under the object, including inactive ones. Setting Color applies it at once and
 * again half a second later. The delayed setters defer the change with Invoke. The push is skipped
 * while fog hides the entity, and becoming visible applies it again. The component also runs in
 * edit mode.
 */
using SongsOfConquest.Client.Adventure;
using SongsOfConquest.Client.Gamestate;
using UnityEngine;

namespace SongsOfConquest.Client.MapEntities
{
    [ExecuteInEditMode]
    public class TeamColorController : AbstractMapEntityBehaviourController
    {
        [Range(-1, 15)]
        [SerializeField]
        private int _color = -1;

        private int _previousColor = -1;
        
        public int Color
        {
            get => _color;
            set => SetColor(value);
        }

        public int SetFactionColor(FactionTypes faction)
        {
            // The faction's enum value minus one is used as the color index, so a value of n gives
            // color n-1.
            return Color = (int) faction - 1;
        }

        private void SetColor(int color)
        {
            _color = _previousColor = color;
            UpdateColor();
            // Repeats the push after 0.5 s, so child nodes added in the meantime also receive the
            // color.
            Invoke(nameof(UpdateColor), 0.5f);
        }

        /// <summary>
        /// Only one pending value is kept; a second delayed call before the first fires overwrites
        /// it, and both invocations then apply the latest value.
        /// </summary>
        private int _delayedColor;
        public void SetColorDelayed(int color, float delay)
        {
            _delayedColor = color;
            Invoke(nameof(SetColorDelayedInternal), delay);
        }
        public void SetColorDelayedSimple(int color)
        {
            _delayedColor = color;
            Invoke(nameof(SetColorDelayedInternal), 0.1f);
        }

        private void SetColorDelayedInternal()
        {
            SetColor(_delayedColor);
        }

        private void UpdateColor()
        {
            if (gameObject == null)
            {
                return;
            }

            if (FogStatus != FogAffectableStatus.Visible)
            {
                return;
            }
            
            foreach (var node in gameObject.GetComponentsInChildren<ITeamColorNode>(true))
            {
                if (node == null)
                {
                    continue;
                }
                node.Color = _color;
            }
        }

        protected override void HandleFogStatusChanged(FogAffectableStatus fogStatus)
        {
            if (fogStatus == FogAffectableStatus.Visible)
            {
                UpdateColor();
            }
        }

        public override void OnDestroy()
        {
            // Cancels pending color pushes so none run after the object is destroyed.
            CancelInvoke();
            base.OnDestroy();
        }

        /// <summary>
        /// Returns the first entry, in array order, that is greater than the current color, and
        /// otherwise wraps to the first entry. With current 3 and {1,4,6} it returns 4; with
        /// current 6 it returns 1; with an empty array it returns 3.
        /// </summary>
        public static int GetNextFreeColor(int currentColor, int[] availableColors)
        {
            foreach (var col in availableColors)
                if (col > currentColor)
                    return col;

            if (availableColors.Length > 0)
                return availableColors[0];

            return currentColor;
        }
    }
}
