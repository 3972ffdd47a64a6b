/*
 * Looks up approximate coordinates for the device's IP address from a geolocation web service when
 * the object awakes, then asks WeatherController to fetch weather. A network error clears the
 * coordinates to null. A reply whose status is not success leaves them as they were, which on the
 * first request means null.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;

public class LocationManager : MonoBehaviour
{
	public static LocationManager Instance;
	LocationData IP_Location;
	
	[System.Serializable]
	public struct LocationData
	{
		public string lat;
		public string lon;
	}
	public LocationData GetLocation()
	{
		return IP_Location;
	}
	void Awake()
	{
		Instance = this;
		GetLocationData();
	}
	public void GetLocationData()
	{
		StartCoroutine(IP_location());
	}
	IEnumerator IP_location()
	{
		WWW www = new WWW("http://www.ip-api.com/json");
		yield return www;
		if(!string.IsNullOrEmpty(www.error))
		{
			// Null coordinates make WeatherController.UpdateWeather fall back to random weather.
			IP_Location.lat = IP_Location.lon = null;
		}
		else
			RecoverLocation(www.text);
		// Runs after both success and failure, and needs WeatherController.Instance to be assigned
		// by then.
		WeatherController.Instance.UpdateWeather();
	}
	void RecoverLocation(string json)
	{
		var data = JSON.Parse(json);
		if(data["status"].Value.Equals("success"))
		{
			IP_Location.lat = data["lat"].Value;
			IP_Location.lon = data["lon"].Value;
		}
		else if(data["status"].Value.Equals("fail"))
		{
		}
	}
}
