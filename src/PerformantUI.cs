/*
 * Extension setters for UI text, slider value and colour that assign only when the new value
 * differs, so an unchanged value causes no write.
 */
using UnityEngine;
using UnityEngine.UI;

public static class PerformantUI {
	public static void PerformantSetText(this Text textObj, string text) {
		if (text != textObj.text) textObj.text = text;
	}
    public static void PerformantSetValue(this Slider slider, float value) {
		if (value != slider.value) slider.value = value;
	}
    public static void PerformantSetColor(this Graphic graphic, Color color) {
		if (color != graphic.color) graphic.color = color;
	}
	/// <summary>
	/// Only alpha is compared; the RGB part is carried over from the current colour.
	/// </summary>
	public static void PerformantSetAlpha(this Graphic graphic, float alpha) {
		Color col = graphic.color;
		if (col.a != alpha) {
			col.a = alpha;
			graphic.color = col;
		}
	}
}
