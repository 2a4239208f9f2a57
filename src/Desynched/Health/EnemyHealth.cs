/*
 * Sets up an enemy's health at full strength from the inspector value UnitMaxHealth, and on each
 * client mirrors every health change into an optional slider and text label.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Desynched.Health {
	public class EnemyHealth : EntityHealth {
		public float UnitMaxHealth;

		[SerializeField] private Slider HealthBarSlider;
		[SerializeField] private TextMeshProUGUI HealthBarText;

		protected override void Awake() {
			base.Awake();

			// maxHealth is assigned first because the next line copies it into currentHealth.
			NetworkmaxHealth = UnitMaxHealth;
			NetworkcurrentHealth = maxHealth;
		}

		public override void OnStartClient() {
			base.OnStartClient();

			OnHealthChanged += UpdateCanvas;
			UpdateCanvas(PercentHealth, 0f);
		}

		private void UpdateCanvas(float percent, float delta) {
			if (HealthBarSlider) {
				HealthBarSlider.value = percent;
			}

			if (HealthBarText) {
				HealthBarText.SetText($"{currentHealth}");
			}
		}
	}
}
