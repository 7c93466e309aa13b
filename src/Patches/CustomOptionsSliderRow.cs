/*
 * Links a slider row to VisualEffectsSettings.IntensityPercent, showing the value as a whole
 * percentage in its label. Init has to run first so it can find the label and slider and hook the
 * listener. RefreshUI copies the stored value into the controls, and OnSliderValueChanged writes
 * the user's changes back.
 */
using ChaosRuPack.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ChaosRuPack.Patches
{
    public class CustomOptionsSliderRow : MonoBehaviour
    {
        private Slider? _slider;
        private TMP_Text? _label;
        /// <summary>
        /// True while RefreshUI writes the slider, so the change event that write raises is
        /// ignored.
        /// </summary>
        private bool _updating;

        public void Init()
        {
            var labels = GetComponentsInChildren<TMP_Text>(true);
            if (labels != null && labels.Length > 0)
            {
                // The first TMP_Text found, inactive ones included, becomes the row's label.
                _label = labels[0];
                CyrillicFontManager.EnsureCyrillicOnText(_label);
                _label.enableAutoSizing = true;
                _label.fontSizeMin = 14f;
                _label.fontSizeMax = 28f;
            }

            _slider = GetComponentInChildren<Slider>(true);
            if (_slider != null)
            {
                // Clears runtime listeners, so calling Init again does not subscribe the handler
                // twice.
                _slider.onValueChanged.RemoveAllListeners();
                _slider.minValue = 0f;
                _slider.maxValue = 1f;
                _slider.wholeNumbers = false;
                _slider.onValueChanged.AddListener(OnSliderValueChanged);
            }

            RefreshUI();
        }

        /// <summary>
        /// If this runs before Init, both fields are null and RefreshUI changes nothing.
        /// </summary>
        private void OnEnable()
        {
            RefreshUI();
        }

        public void RefreshUI()
        {
            _updating = true;
            float current = VisualEffectsSettings.IntensityPercent;
            if (_slider != null)
            {
                // The slider holds the percentage divided by 100, so 75 becomes 0.75.
                _slider.value = current * 0.01f;
            }
            if (_label != null)
            {
                _label.text = $"ТРЯСКА И ЭФФЕКТЫ: {Mathf.RoundToInt(current)}%";
            }
            _updating = false;
        }

        private void OnSliderValueChanged(float normalizedValue)
        {
            if (_updating) return;
            
            // Snaps the stored value to whole percents, so 0.734 becomes 73.4 and then 73.
            float value = Mathf.Round(normalizedValue * 100f);
            VisualEffectsSettings.IntensityPercent = value;
            
            if (_label != null)
            {
                _label.text = $"ТРЯСКА И ЭФФЕКТЫ: {Mathf.RoundToInt(value)}%";
            }
        }
    }
}
