// The weather rules: time periods, icon codes to conditions through the replacement server, the
// fall-backs to a random weather, the light and colour data, and how they are applied to the race.
using System.IO;
using System.Net;
using System.Net.Http;
using UnityEngine;
using Xunit;
using Period = WeatherController.TimePeriod;
using W = WeatherController.WeatherConditions;

public class WeatherTests
{
    static WeatherServer.Server Serve(string lines, out int port)
    {
        string path = Path.GetTempFileName();
        File.WriteAllText(path, lines + "\n");
        var server = new WeatherServer.Server(path);
        File.Delete(path);
        port = server.Start();
        return server;
    }

    static void UseProxy(int port) { HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + port); }

    [Fact]
    public void TimePeriodsStartAtTheirBoundAndTheNightWrapsPastMidnight()
    {
        new Game();
        var weather = WeatherController.Instance;
        var cases = new (float hour, Period period)[]
        {
            (4.4f, Period.Night), (4.5f, Period.EarlyInTheMorning), (4.9f, Period.EarlyInTheMorning),
            (5, Period.Morning), (6.9f, Period.Morning), (7, Period.Day), (17.9f, Period.Day),
            (18, Period.Evening), (19.9f, Period.Evening), (20, Period.Twilight), (21.4f, Period.Twilight),
            (21.5f, Period.Night), (23, Period.Night), (0, Period.Night), (3, Period.Night),
        };
        foreach (var c in cases)
            Assert.True(c.period == weather.GetTimePeriod(c.hour, 0), "hour " + c.hour);
        Assert.Equal(Period.EarlyInTheMorning, weather.GetTimePeriod(4, 0.75f));
        Assert.Equal(Period.Night, weather.GetTimePeriod(21, 0.75f));
    }

    [Fact]
    public void IconCodesFromTheServerGiveTheirConditions()
    {
        var cases = new (string icon, W weather)[]
        {
            ("02d", W.Clouds), ("03n", W.Clouds), ("04d", W.Clouds), ("04n", W.Clouds),
            ("10d", W.Rain), ("10n", W.Rain), ("09d", W.RainShower), ("09n", W.RainShower),
            ("11d", W.Thunderstorm), ("11n", W.Thunderstorm), ("50d", W.Fog), ("50n", W.Fog),
            ("13d", W.Clear), ("13n", W.Clear), ("01d", W.Clear), ("02x", W.Clear),
        };
        var first = Serve("127.0.0.1 51.5 -0.1 11d Somewhere", out int port);
        Game game;
        try
        {
            game = new Game(proxyPort: port);
            Assert.DoesNotContain("weather randomiser", game.Run("wait 0.1"));
            Assert.Equal("51.5", WeatherController.Instance.location_data.lat);
            Assert.Equal(W.Thunderstorm, WeatherController.Instance.Weather);
        }
        finally { first.Dispose(); }

        foreach (var c in cases)
        {
            // the location stays; a server with one place answers its icon for any lat and lon
            using (var server = Serve("10.9.9.9 0 0 " + c.icon + " Elsewhere", out int p))
            {
                UseProxy(p);
                WeatherController.Instance.Weather = c.weather == W.Clouds ? W.Fog : W.Clouds;
                WeatherController.Instance.UpdateWeather();
                Assert.DoesNotContain("weather randomiser", game.Run("wait 0.1"));
                Assert.True(c.weather == WeatherController.Instance.Weather, c.icon + " gave " + WeatherController.Instance.Weather);
            }
        }
    }

    [Fact]
    public void WithoutALocationOrAWeatherAnswerTheWeatherIsRandom()
    {
        var game = new Game(); // no network: the proxy is a closed port
        Assert.Contains("weather randomiser", game.Run("wait 0.1"));
        Assert.Null(WeatherController.Instance.location_data.lat);

        using (Serve("10.9.9.9 51.5 -0.1 11d Elsewhere", out int port)) // answers status fail for 127.0.0.1
        {
            UseProxy(port);
            LocationManager.Instance.GetLocationData();
            Assert.Contains("weather randomiser", game.Run("wait 0.1"));
            Assert.Null(WeatherController.Instance.location_data.lat);
        }

        var server = Serve("127.0.0.1 51.5 -0.1 11d Somewhere", out int found);
        try
        {
            UseProxy(found);
            LocationManager.Instance.GetLocationData();
            Assert.DoesNotContain("weather randomiser", game.Run("wait 0.1"));
            Assert.Equal(W.Thunderstorm, WeatherController.Instance.Weather);
        }
        finally { server.Dispose(); }
        WeatherController.Instance.UpdateWeather(); // the location is known, the weather request fails
        Assert.Contains("weather randomiser", game.Run("wait 0.1"));
        Assert.Equal("51.5", WeatherController.Instance.location_data.lat);
    }

    [Fact]
    public void ConditionsDataDimsTheSunAndSkyAndShowsSkyLightsOnlyInWeatherThatLetsThemThrough()
    {
        var data = new WeatherConditionsData();
        var weathers = new (W w, bool lights, string effect, float thunder)[]
        {
            (W.Clear, true, "None", 0), (W.Clouds, true, "None", 0), (W.Rain, false, "LightRain", 0.05f),
            (W.RainShower, false, "HeavyRain", 0.1f), (W.Thunderstorm, false, "HeavyRain", 0.15f),
            (W.Fog, true, "Fog", 0), (W.Snow, true, "Snow", 0),
        };
        foreach (Period period in System.Enum.GetValues(typeof(Period)))
            foreach (var w in weathers)
            {
                data.SetTimePeriod(period);
                data.SetWeatherConditions(w.w);
                string at = period + " " + w.w;
                var light = data.LightAndColValues[period.ToString()];
                var mod = data.WeatherModificatorValues[w.w.ToString()];
                Assert.Equal(light.SunIntensity * (1 - mod.S_int_decrease) * 0.5f, data.GetSunIntensity(), 5);
                Color sky = data.GetSkyColor();
                Assert.Equal(light.SkyColor.r * (1 - mod.SkyColorChangePersent), sky.r, 5);
                Assert.Equal(light.SkyColor.g * (1 - mod.SkyColorChangePersent), sky.g, 5);
                Assert.Equal(light.SkyColor.b * (1 - mod.SkyColorChangePersent), sky.b, 5);

                bool sun = period != Period.Night;
                Assert.True((w.lights && sun) == data.IsSunVisible(), at + " sun");
                Assert.True((w.lights && !sun) == data.IsMoonVisible(), at + " moon");
                bool crickets = period == Period.Twilight || period == Period.Night;
                Assert.True((w.lights && crickets) == data.GetCrickets(), at + " crickets");
                bool shadow = period == Period.Morning || period == Period.Day;
                Assert.True((w.lights && shadow) == data.GetCloudsShadow(), at + " cloud shadow");
                Assert.Equal(w.effect, data.GetWeatherEffect());
                Assert.Equal(w.thunder, data.GetThunderChance(), 5);
            }

        data.SetTimePeriod(Period.Day);
        data.SetWeatherConditions(W.Clear);
        Assert.Equal(0.5f, data.GetSunIntensity(), 5);
        data.SetWeatherConditions(W.Rain);
        Assert.Equal(0.35f, data.GetSunIntensity(), 5);
        data.SetWeatherConditions(W.Thunderstorm);
        Assert.Equal(new Color(0, 190 * 0.6f / 255, 255 * 0.6f / 255, 0), data.GetSkyColor());
    }

    [Fact]
    public void UpdateWeatherConditionsLightsTheRaceAndMovesTheSunAndMoonLeftToRight()
    {
        new Game();
        var weather = WeatherController.Instance;
        var data = new WeatherConditionsData();
        var cases = new (float hour, W w)[]
        {
            (12, W.Clear), (8, W.Rain), (19, W.Thunderstorm), (1, W.Clear), (23, W.Fog),
            (4.5f, W.Snow), (20, W.RainShower), (6, W.Clouds),
        };
        foreach (var c in cases)
        {
            weather.Weather = c.w;
            weather.UpdateWeatherConditions(c.hour, 0);
            data.SetTimePeriod(weather.GetTimePeriod(c.hour, 0));
            data.SetWeatherConditions(c.w);
            string at = c.hour + " " + c.w;
            Assert.Equal(data.GetSkyColor(), weather.ActionCamera.backgroundColor);
            Assert.Equal(data.GetSunIntensity(), weather.GeneralLight.intensity, 5);
            Assert.Equal(data.GetForegroundIntensity(), weather.ForegroundLight.intensity, 5);
            Assert.True(data.IsSunVisible() == weather.Sun_obj.gameObject.activeSelf, at + " sun");
            Assert.True(data.IsMoonVisible() == weather.Moon_obj.gameObject.activeSelf, at + " moon");
            Assert.True(data.IsMoonVisible() == weather.Stars_particle.gameObject.activeSelf, at + " stars");
            foreach (var p in weather.WeatherParticlesList)
                Assert.True((p.key == data.GetWeatherEffect()) == p.value.gameObject.activeSelf, at + " " + p.key);
            Assert.True(data.GetThunderChance() > 0 == weather.ThunderCtr.GetComponent<Animator>().enabled, at + " thunder");
        }

        float half = GetScreen.width / 2;
        weather.Weather = W.Clear;
        float x = float.MinValue;
        foreach (float hour in new[] { 4.5f, 5, 7, 10, 12, 14, 17, 18, 19, 20, 21 })
        {
            weather.UpdateWeatherConditions(hour, 0);
            Vector3 sun = weather.Sun_obj.localPosition;
            Assert.True(sun.x > x, "sun at " + hour);
            x = sun.x;
            if (hour == 5) Assert.Equal(-half, sun.x, 3);
            if (hour == 20) Assert.Equal(half, sun.x, 3);
        }
        weather.UpdateWeatherConditions(12, 0.5f);
        Assert.Equal(0, weather.Sun_obj.localPosition.x, 3);
        Assert.Equal(weather.max_height, weather.Sun_obj.localPosition.y, 3);

        x = float.MinValue;
        foreach (float hour in new[] { 21.5f, 22, 23, 0, 1, 2, 3, 4 })
        {
            weather.UpdateWeatherConditions(hour, 0);
            Vector3 moon = weather.Moon_obj.localPosition;
            Assert.True(moon.x > x, "moon at " + hour);
            x = moon.x;
            if (hour == 21.5f) Assert.Equal(-half, moon.x, 3);
            if (hour == 1) Assert.Equal(0, moon.x, 3);
        }
        weather.UpdateWeatherConditions(1, 0);
        Assert.Equal(weather.max_height, weather.Moon_obj.localPosition.y, 3);
    }
}
