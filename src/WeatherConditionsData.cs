/*
 * Lookup tables that turn a time period and a weather condition into lighting, sky colour, cloud
 * and effect settings. The tables are keyed by the member names of WeatherController.TimePeriod
 * and WeatherConditions. SetTimePeriod and SetWeatherConditions copy the chosen entries into the
 * current state that the getters read. Both setters must run before any getter; otherwise the
 * getters see default structs with zero intensities, zero cloud scale and a null effect name. The
 * sun, moon, crickets and cloud shadow getters also require sky_lights_visible, which Rain,
 * RainShower and Thunderstorm turn off.
 */
using UnityEngine;
using System.Collections.Generic;

public class WeatherConditionsData
{
	public struct WeatherParams
	{
		public float SunIntensity;
		public float ForegroundIntensity;
		public float TrafficLights;
		public Color SkyColor;
		public bool Sun;
		public bool Crickets;
		public bool CloudsShadow;
		public WeatherParams(float S_int, float FgInt, Color sky, float TL = 0, bool sun = false, bool crickets = false, bool clouds_shadow = false)
		{
			SunIntensity = S_int;
			ForegroundIntensity = FgInt;
			TrafficLights = TL;
			SkyColor = sky;
			Sun = sun;
			Crickets = crickets;
			CloudsShadow = clouds_shadow;
		}
	}
	public struct WeatherModificators
	{
		public float S_int_decrease;
		public float SkyColorChangePercent;
		public float thunder_chance;
		public bool sky_lights_visible;
		public Vector2 CloudsScale;
		public Color CloudsCol;
		public string WeatherEffect;
		public WeatherModificators(float S_dec = 0, float SkyChange = 0, float thunder = 0, bool lights = false, Vector2 cloudsScale = new Vector2(), Color cloudsCol = new Color(), string W_effect = "None")
		{
			S_int_decrease = S_dec;
			SkyColorChangePercent = SkyChange;
			thunder_chance = thunder;
			sky_lights_visible = lights;
			// A zero vector or a fully transparent black colour counts as not given and is
			// replaced by scale one or white, which is what the Fog entry ends up with.
			CloudsScale = cloudsScale == new Vector2() ? Vector2.one : cloudsScale;
			CloudsCol = cloudsCol == new Color() ? Color.white : cloudsCol;
			WeatherEffect = W_effect;
		}
	}
	public Dictionary<string,  WeatherParams> LightAndColValues;
	public Dictionary<string,  WeatherModificators> WeatherModificatorValues;
	WeatherParams w_params;
	WeatherModificators w_modificators;
	float SunMaxIntensity;
	float FGMaxIntensity;
	
	public WeatherConditionsData()
	{
		// Evening and Twilight pass traffic lights, sun, crickets and cloud shadow positionally.
		// So Twilight has crickets, and Night is the only period without a sun.
		LightAndColValues = new Dictionary<string, WeatherParams>(){
			{"EarlyInTheMorning", new WeatherParams(0.55f, 0.8f, new Color32(125, 160, 215, 0), sun:true, clouds_shadow:false)},
			{"Morning", new WeatherParams(0.7f, 0.8f, new Color32(130, 180, 220, 0), sun:true, clouds_shadow:true)},
			{"Day", new WeatherParams(1f, 0.8f, new Color32(0, 190, 255, 0), sun:true, clouds_shadow:true)},
			{"Evening", new WeatherParams(0.6f, 0.8f, new Color32(120, 190, 255, 0), 0.1f, true, false, false)},
			{"Twilight", new WeatherParams(0.4f, 0.6f, new Color32(0, 80, 100, 0), 0.47f, true, true, false)},
			{"Night", new WeatherParams(0.1f, 0.2f, new Color32(0, 35, 45, 0), 0.66f, crickets:true, clouds_shadow:false)}
		};
		// Keys must match WeatherConditions names exactly, because SetWeatherConditions looks them
		// up with ToString.
		WeatherModificatorValues = new Dictionary<string, WeatherModificators>()
		{
			{"Clear", new WeatherModificators(lights: true)},
			{"Clouds", new WeatherModificators(0.1f, 0.05f, cloudsScale:new Vector2(1.1f,1.4f), lights: true)}, 
			{"Rain", new WeatherModificators(0.3f, 0.2f, 0.05f, false, new Vector2(1.2f,1.5f), new Color32(90,130,145,255), "LightRain")},  
			{"RainShower", new WeatherModificators(0.35f, 0.25f, 0.1f, false, new Vector2(1.3f,1.6f), new Color32(70,110,145,255), "HeavyRain")}, 
			{"Thunderstorm", new WeatherModificators(0.4f, 0.4f, 0.15f, false, new Vector2(1.4f,1.8f), new Color32(50,70,100,255), "HeavyRain")},
			{"Snow", new WeatherModificators(0.2f, 0.1f, 0, true, new Vector2(1.2f,1.5f), new Color32(240,240,240,255), "Snow")}, 
			{"Fog", new WeatherModificators(0.2f, 0.1f, 0, true, new Vector2(), new Color(), "Fog")}
		};
		// These cap every intensity, so the brightest sun, Day under Clear, gives 0.5.
		SunMaxIntensity = 0.5f;
		FGMaxIntensity = 0.5f;
	}
	public bool GetCloudsShadow()
	{
		return w_params.CloudsShadow && w_modificators.sky_lights_visible;
	}
	public bool GetCrickets()
	{
		return w_params.Crickets && w_modificators.sky_lights_visible;
	}
	public bool IsSunVisible()
	{
		return w_params.Sun && w_modificators.sky_lights_visible;
	}
	public bool IsMoonVisible()
	{
		// The moon shows for any period without a sun, which in the table is only Night.
		return !w_params.Sun && w_modificators.sky_lights_visible;
	}
	public Color GetSkyColor()
	{
		return ModifyColor(w_modificators.SkyColorChangePercent, w_params.SkyColor);
	}
	public Color GetCloudsColor()
	{
		return w_modificators.CloudsCol;
	}
	public float GetTrafficLights()
	{
		return w_params.TrafficLights;
	}
	public float GetSunIntensity()
	{
		// Example: Day (1) under Thunderstorm (0.4 decrease) gives (1 - 0.4) × 0.5 = 0.3.
		return (w_params.SunIntensity - w_params.SunIntensity * w_modificators.S_int_decrease) * SunMaxIntensity;
	}
	public float GetForegroundIntensity()
	{
		return w_params.ForegroundIntensity * FGMaxIntensity;
	}
	public float GetThunderChance()
	{
		return w_modificators.thunder_chance;
	}
	public Vector2 GetCloudsScale()
	{
		return w_modificators.CloudsScale;
	}
	public string GetWeatherEffect()
	{
		return w_modificators.WeatherEffect;
	}
	public void SetTimePeriod(WeatherController.TimePeriod period)
	{
		// The indexer throws KeyNotFoundException for a missing name; every TimePeriod member has
		// an entry.
		w_params = LightAndColValues[period.ToString()];
	}
	public void SetWeatherConditions(WeatherController.WeatherConditions conditions)
	{
		w_modificators = WeatherModificatorValues[conditions.ToString()];
	}
	/// <summary>
	/// Scales red, green and blue towards black by percent and leaves alpha alone. Thunderstorm's
	/// 0.4 turns Day's sky (0, 190, 255) into (0, 114, 153).
	/// </summary>
	Color ModifyColor(float percent, Color col)
	{
		Color tmp = col;
		tmp.r = col.r - col.r * percent;
		tmp.g = col.g - col.g * percent;
		tmp.b = col.b - col.b * percent;
		return tmp;
	}
}
