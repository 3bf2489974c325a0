/*
 * Serializable set of sound event keys for menu interactions, edited in the inspector and exposed
 * read-only through IMenuSoundManifest; MenuSoundManager maps each MenuSounds value to one of
 * these keys, and treats a null or empty key as no sound.
 */
using System;
using UnityEngine;

namespace SongsOfConquest.Client.Menu
{
    [Serializable]
    public struct MenuSoundManifest : IMenuSoundManifest
    {
        [SerializeField] private string _clickKey;
        [SerializeField] private string _cancelKey;
        [SerializeField] private string _selectKey;
        [SerializeField] private string _sliderIncreaseKey;
        [SerializeField] private string _sliderDecreaseKey;
        [SerializeField] private string _hoverKey;
        [SerializeField] private string _clickGameButtonKey;
        [SerializeField] private string _clickMenuButtonKey;

        public string ClickKey => _clickKey;
        public string CancelKey => _cancelKey;
        public string SelectKey => _selectKey;
        public string SliderIncreaseKey => _sliderIncreaseKey;
        public string SliderDecreaseKey => _sliderDecreaseKey;
        public string HoverKey => _hoverKey;
        public string ClickGameButtonKey => _clickGameButtonKey;
        public string ClickMenuButtonKey => _clickMenuButtonKey;
    }
}
