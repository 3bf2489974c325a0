/*
 * A slider with value, range, settable limits, whole-number and percent display, a value
 * multiplier and nearest decimal, and change and pointer-up callbacks.
 */
using System;
namespace SongsOfConquest.Client.UI
{
    public interface IUISlider : IUITransform, IUIText, IUISelectableHolder
    {
        /// <summary>
        /// Two change callbacks: one receives the slider, the other takes no arguments.
        /// </summary>
        Action<IUISlider> OnSliderValueChanged { get; set; }
        Action OnSliderValueChangedSimple { get; set; }
        Action<IUISlider> OnSliderPointerUp { get; set; }
        float SliderValue { get; set; }
        float SliderMinValue { get; set; }
        float SliderMaxValue { get; set; }
        bool UseWholeNumbers { get; set; }
        bool DrawAsPercent { get; set; }
        float SliderMinLimit { get; set; }
        float SliderMaxLimit { get; set; }
        void ClearLimits();
        bool Interactable { get; set; }
        float ValueMultiplier { get; set; }
        float NearestDecimal { get; set; }

        /// <summary>
        /// Unlike the SliderValue setter, this call takes a sendNotify flag.
        /// </summary>
        void SetSliderValue(float sliderValue, bool sendNotify);
    }
}
