/*
 * Drives the sky scene from a time of day and a weather condition. UpdateWeatherConditions feeds
 * the period and Weather into WeatherData, positions the sun and moon, then applies sky colour,
 * light intensities, clouds, particle effects and thunder from WeatherData's getters.
 * LocationManager calls UpdateWeather once its lookup finishes; that method requests current
 * weather and maps the returned icon code through the inspector lists, falling back to a random
 * condition. Process forwards cloud updates, and Timelapse runs a simulated clock that rerolls the
 * weather every few hours.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using DG.Tweening;
using SimpleJSON;

public class WeatherController : MonoBehaviour 
{
	public static WeatherController Instance;
	/// <summary>
	/// Each list holds the forecast icon codes that RecoverWeatherID maps to its condition; only
	/// the first two Rain entries count as light rain.
	/// </summary>
	[Header("Encode forecast data")]
	public List<string> Clouds;
	public List<string> Rain;
	public List<string> Snow;
	public List<string> Thunder;
	public List<string> Fog;

	[Header("Clouds controller script (optional)")]
	public CloudsControler CloudsCtr;
	[Header("Camera with backgroud as Sky")]
	public Camera ActionCamera;
	[Header("Weather effects")]
	public List<WeatherParticlesDictionary> WeatherParticlesList;
	public ThunderController ThunderCtr;

	[Header("Sky objects")]
	public Transform Sun_obj;
	public Transform Moon_obj;
	public ParticleSystem Stars_particle;
	float screen_half_width;
	public float max_height, x_padding;

	[Header("Light sources")]
	public Light GeneralLight;
	public Light ForegroundLight;

	[Header("Debug fields")]
	public LocationManager.LocationData location_data;
	public WeatherConditions Weather;
	/// <summary>
	/// Holds the real weather while the timelapse demo overrides Weather, so it can be restored
	/// when the demo stops.
	/// </summary>
	public WeatherConditions ActualWeather;
	/// <summary>
	/// True while real clock and weather are shown. randomised marks that the current matching hour
	/// has already rerolled, and randomise is the request for one call.
	/// </summary>
	bool actual;
	bool randomised;
	bool randomise;
	public bool DemoTimelapse;
	[Range(0,0.5f)] public float Timelapse_speed;
	[Range(2,6)] public float WeatherChangePeriod;
	[Range(0,1)] public float Transition_time;
	[SerializeField] private float _hour;
	[SerializeField] private float _minutes;

	[Serializable]
	public struct SkyObject
	{
		public Vector2 position;
		public bool enabled;
	}
	SkyObject Sun;
	SkyObject Moon;

	public struct TimeBounds
	{
		public float start;
		public float end;
		public TimeBounds(float _start, float _end)
		{
			start = _start;
			end = _end;
		}
	}
	/// <summary>
	/// Bounds are in hours with minutes as a fraction, so 21.5 means 21:30. Night wraps past
	/// midnight, which is why its end is smaller than its start.
	/// </summary>
	TimeBounds EarlyInTheMorning = new TimeBounds(4.5f,5);
	TimeBounds Morning = new TimeBounds(5,7);
	TimeBounds Day = new TimeBounds(7,18);
	TimeBounds Evening = new TimeBounds(18,20);
	TimeBounds Twilight = new TimeBounds(20,21.5f);
	TimeBounds Night = new TimeBounds(21.5f,4.5f);
	public enum TimePeriod
	{
		EarlyInTheMorning,
		Morning,
		Day,
		Evening,
		Twilight,
		Night
	}
	public enum WeatherConditions
	{
		Clear,
		Clouds,
		Rain,
		RainShower,
		Thunderstorm,
		Fog,
		Snow
	}
	/// <summary>
	/// Together these give Thunderstorm 24%, RainShower 9.6%, Rain 6.4%, Clouds 24% and Clear 36%.
	/// Fog and Snow are never picked at random.
	/// </summary>
	float bad_weather_chance = 0.4f;
	float thunder_chance = 0.6f;
	float light_rain_chance = 0.4f;



	public WeatherConditionsData WeatherData = new WeatherConditionsData();

	[Serializable]
	public struct WeatherParticlesDictionary
	{
		public string key;
		public ParticleSystem value;
	}
	Dictionary<string, ParticleSystem> WeatherParticles = new Dictionary<string,ParticleSystem>();
	void Awake()
	{
		Instance = this;
		screen_half_width = GetScreen.width / 2;
		foreach(WeatherParticlesDictionary tmp in WeatherParticlesList)
		{
			// Dictionary.Add throws on a duplicate key, so each effect key may appear only once in
			// WeatherParticlesList.
			WeatherParticles.Add(tmp.key, tmp.value);
		}
	}
	public void Init()
	{
		if(CloudsCtr)
			CloudsCtr.Init();
		UpdateWeatherConditions();
	}
	void Timelapse()
	{
		if(DemoTimelapse)
		{
			// On entering demo mode, the real weather is saved and the simulated clock starts at
			// midnight.
			if(actual)
			{
				ActualWeather = Weather;
				actual = false;
				_hour = 0;
				_minutes = 0;
			}
			randomise = false;
			// The modulo stays zero for every call within a matching hour, so randomised lets only
			// the first of those calls reroll. With a period of 3, rerolls happen at hours 0, 3, 6
			// and so on.
			if(_hour % WeatherChangePeriod == 0)
			{
				randomise = !randomised;
				randomised = true;
			}
			else
				randomised = false;
		
			UpdateWeatherConditions(_hour, _minutes, randomise);
			// _minutes is a fraction of an hour: each call advances by Timelapse_speed and rolls
			// into the next hour after passing 1, and hour 24 wraps to 0.
			_minutes += Timelapse_speed;
			if(_minutes > 1)
			{
				_minutes--;
				_hour++;
				if(_hour > 23)
					_hour = 0;
			}
		}
		else if(!actual)
		{
			// Leaving demo mode restores the saved weather and the real clock exactly once.
			Weather = ActualWeather;
			UpdateWeatherConditions();
			actual = true;
		}
	}
	public void Process()
	{
		if(CloudsCtr)
			CloudsCtr.Process();
	}
	public void Release()
	{
		foreach(KeyValuePair<string, ParticleSystem> tmp in WeatherParticles)
			tmp.Value.gameObject.SetActive(false);
	}
	public WeatherConditions GetWeatherConditions(bool random)
	{
		if(random)
			Weather = GetRandomWeather();
		return Weather;
	}
	Vector2 calcSkyObjPos(float x)
	{
		// Maps x onto a cosine arc: x 0 gives the full max_height, and either screen edge gives 0.
		// Past the right edge the value is negated so the object sinks below the horizon; with
		// half width 10, x 15 gives about -0.71 × max_height.
		float y = Mathf.Abs(Mathf.Cos(x / screen_half_width * 90 * Mathf.Deg2Rad));
		if(x > screen_half_width)
			y *= -1;
		return new Vector2(x, y*max_height);
	}
	void SetWeatherEffects()
	{
		// In demo mode, colours and intensities tween over Transition_time. Otherwise running
		// tweens are killed first so they cannot overwrite the instant values.
		if(DemoTimelapse)
			ActionCamera.DOColor(WeatherData.GetSkyColor(), Transition_time);
		else
		{
			ActionCamera.DOKill();
			ActionCamera.backgroundColor = WeatherData.GetSkyColor();
		}
		if(CloudsCtr)
		{
			CloudsCtr.SetCloudsParams(	WeatherData.GetCloudsColor(), 
										WeatherData.GetCloudsScale(), 
										WeatherData.GetCloudsShadow(),
										DemoTimelapse ? Transition_time : 0);
		}
		// Only the particle system whose key equals the effect name stays active. The default
		// effect "None" matches no key unless one is named that way.
		foreach(KeyValuePair<string, ParticleSystem> tmp in WeatherParticles)
			if(tmp.Key.Equals(WeatherData.GetWeatherEffect()))
				tmp.Value.gameObject.SetActive(true);
			else
				tmp.Value.gameObject.SetActive(false);
		// The lightning animator runs only for conditions with a positive chance: Rain, RainShower
		// and Thunderstorm.
		ThunderCtr.ActivateThunder(	WeatherData.GetThunderChance() > 0, 
										WeatherData.GetThunderChance());
		
		if(DemoTimelapse)
		{
			GeneralLight.DOIntensity(WeatherData.GetSunIntensity(), Transition_time);
			ForegroundLight.DOIntensity(WeatherData.GetForegroundIntensity(), Transition_time);
		}
		else
		{
			GeneralLight.DOKill();
			GeneralLight.intensity = WeatherData.GetSunIntensity();
			ForegroundLight.DOKill();
			ForegroundLight.intensity = WeatherData.GetForegroundIntensity();
		}
	}
	void SetSkyObjectsPos(float hour, float minutes)
	{
		Sun.enabled = WeatherData.IsSunVisible();
		Moon.enabled = WeatherData.IsMoonVisible();
		float time = hour + minutes;
		if(Moon.enabled)
		{
			// The moon crosses the screen over the seven hours from 21.5 to 4.5, and hours after
			// midnight get 24 added so time keeps rising. Example: 23:00 gives time 1.5, and 2:00
			// gives 4.5.
			time = hour - Night.start + minutes;
			if(hour < Night.end)
				time += 24;
			float dist_per_unit_time = screen_half_width*2 / (Night.end + 24 - Night.start );
			float x = -screen_half_width + time * dist_per_unit_time;
			Moon.position = calcSkyObjPos(x);
			Moon_obj.transform.localPosition = Moon.position;
		}
		if(Sun.enabled)
		{
			// The sun crosses over the fifteen hours from 5:00 to 20:00. So 12:30 lands at x 0,
			// the top of the arc, while 21:00 lands past the right edge, below the horizon.
			time = hour - Morning.start + minutes;
			float dist_per_unit_time = screen_half_width*2 / (Evening.end - Morning.start );
			float x = -screen_half_width + time * dist_per_unit_time;
			Sun.position = calcSkyObjPos(x);
			Sun_obj.transform.localPosition = Sun.position;
		}
		Moon_obj.gameObject.SetActive(Moon.enabled);
		// Stars are shown and played only together with the moon.
		Stars_particle.gameObject.SetActive(Moon.enabled);
		if(Moon.enabled)
			Stars_particle.Play();
		else
			Stars_particle.Stop();
		Sun_obj.gameObject.SetActive(Sun.enabled);
	}
	public TimePeriod GetTimePeriod(float hour, float minutes)
	{
		// Minutes must already be a fraction of an hour. Ranges include their start and exclude
		// their end, and any hour outside the first five falls to Night.
		hour += minutes;
		if(hour >= EarlyInTheMorning.start && hour < EarlyInTheMorning.end)
			return TimePeriod.EarlyInTheMorning;
		if(hour >= Morning.start && hour < Morning.end)
			return TimePeriod.Morning;
		if(hour >= Day.start && hour < Day.end)
			return TimePeriod.Day;
		if(hour >= Evening.start && hour < Evening.end)
			return TimePeriod.Evening;
		if(hour >= Twilight.start && hour < Twilight.end)
			return TimePeriod.Twilight;
		else
			return TimePeriod.Night;
	}
	public void UpdateWeatherConditions(float hour = -1, float minutes = -1, bool random_weather = false)
	{
		// Negative arguments mean use the system clock: 14:30 becomes hour 14 and minutes 0.5,
		// which is Day.
		if(hour < 0)
			hour = DateTime.Now.Hour;
		if(minutes < 0)
			minutes = DateTime.Now.Minute/60f;

		// Both WeatherData setters must run before the two calls below, since those calls read its
		// getters.
		WeatherData.SetTimePeriod(GetTimePeriod(hour, minutes));
		WeatherData.SetWeatherConditions(GetWeatherConditions(random_weather));
		SetSkyObjectsPos(hour, minutes);
		SetWeatherEffects();
	}
	/// <summary>
	/// Only sets Weather; the scene changes when UpdateWeatherConditions next runs.
	/// </summary>
	public void UpdateWeather()
	{
		location_data = LocationManager.Instance.GetLocation();
		if(location_data.lat != null && location_data.lon != null)
		{
			StartCoroutine(ReceiveWeather());
		}
		else
			Weather = GetRandomWeather();
	}
	WeatherConditions GetRandomWeather()
	{
		print("weather randomiser");
		if(UnityEngine.Random.value < bad_weather_chance)
		{
			if(UnityEngine.Random.value < thunder_chance)
				return WeatherConditions.Thunderstorm;
			else if(UnityEngine.Random.value < light_rain_chance)
				return WeatherConditions.Rain;
			else
				return WeatherConditions.RainShower;
		}
		else if(UnityEngine.Random.Range(0,5) > 2)
			return WeatherConditions.Clouds;
		return WeatherConditions.Clear;
	}
	IEnumerator ReceiveWeather()
	{
		WWW www = new WWW("http://api.openweathermap.org/data/2.5/weather?lat="+location_data.lat+"&lon="+location_data.lon);
		yield return www;
		// A failed request falls back to the same random choice as missing coordinates.
		if(!string.IsNullOrEmpty(www.error))
		{
			Weather = GetRandomWeather();
		}
		else
			Weather = RecoverWeatherID(www.text);
	}
	WeatherConditions RecoverWeatherID(string json)
	{
		var data = JSON.Parse(json);
		string icon = data["weather"][0]["icon"];
		
		// Lists are checked in order, so a code present in several lists takes the first match,
		// and an unknown code gives Clear.
		int index = Clouds.IndexOf(icon);
		if(index >= 0)
			return WeatherConditions.Clouds;
		index = Rain.IndexOf(icon);
		if(index >= 0)
		{
			if(Rain[0].Equals(icon) || Rain[1].Equals(icon))
				return WeatherConditions.Rain;
			else
				return WeatherConditions.RainShower;
		}
		index = Snow.IndexOf(icon);
		if(index >= 0)
		{
			return WeatherConditions.Snow;
		}
		index = Thunder.IndexOf(icon);
		if(index >= 0)
		{
			return WeatherConditions.Thunderstorm;
		}
		index = Fog.IndexOf(icon);
		if(index >= 0)
		{
			return WeatherConditions.Fog;
		}
		return WeatherConditions.Clear;
	}
}
