// The weather rules: time periods, icon codes to conditions through the replacement server, the
// fall-backs to a random weather, the light and colour data, and how they are applied to the race.
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using UnityEngine;
using Xunit;
using Period = WeatherController.TimePeriod;
using W = WeatherController.WeatherConditions;

public class WeatherTests
{
    /// <summary>
    /// Writes the lines to a temporary file and deletes it right after the server is built, so the
    /// server must have read them by then. Start returns the port the server listens on.
    /// </summary>
    static WeatherServer.Server Serve(string lines, out int port)
    {
        string path = Path.GetTempFileName();
        File.WriteAllText(path, lines + "\n");
        var server = new WeatherServer.Server(path);
        File.Delete(path);
        port = server.Start();
        return server;
    }

    /// <summary>
    /// Every HttpClient without its own proxy now sends its requests through the local server.
    /// </summary>
    static void UseProxy(int port) { HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + port); }

    [Fact]
    public void TimePeriodsStartAtTheirBoundAndTheNightWrapsPastMidnight()
    {
        // The Game is built only so that WeatherController.Instance exists.
        new Game();
        var weather = WeatherController.Instance;
        // The cases set the bounds, each of which belongs to the later period. Night lasts until
        // 4.5, EarlyInTheMorning starts at 4.5, Morning at 5, Day at 7, Evening at 18 and Twilight
        // at 20. Night starts again at 21.5 and runs through midnight.
        var cases = new (float hour, Period period)[]
        {
            (4.4f, Period.Night), (4.5f, Period.EarlyInTheMorning), (4.9f, Period.EarlyInTheMorning),
            (5, Period.Morning), (6.9f, Period.Morning), (7, Period.Day), (17.9f, Period.Day),
            (18, Period.Evening), (19.9f, Period.Evening), (20, Period.Twilight), (21.4f, Period.Twilight),
            (21.5f, Period.Night), (23, Period.Night), (0, Period.Night), (3, Period.Night),
        };
        foreach (var c in cases)
            Assert.True(c.period == weather.GetTimePeriod(c.hour, 0), "hour " + c.hour);
        // Both results match the hour plus the second argument. 4 with 0.75 gives 4.75, inside
        // EarlyInTheMorning; 21 with 0.75 gives 21.75, past the Night bound of 21.5.
        Assert.Equal(Period.EarlyInTheMorning, weather.GetTimePeriod(4, 0.75f));
        Assert.Equal(Period.Night, weather.GetTimePeriod(21, 0.75f));
    }

    [Fact]
    public void WithoutALocationOrAWeatherAnswerTheWeatherIsRandomElseIconCodesGiveTheirConditions()
    {
        var game = new Game(); // no network: the proxy is a closed port
        // With no server reachable, the weather falls back to the randomiser and no latitude is
        // stored.
        Assert.Contains("weather randomiser", game.Run("wait 0.1"));
        Assert.Null(WeatherController.Instance.location_data.lat);

        using (Serve("10.9.9.9 51.5 -0.1 11d Elsewhere", out int port)) // answers status fail for 127.0.0.1
        {
            UseProxy(port);
            // The location request is repeated here. A failed status still leaves the randomiser
            // in charge.
            LocationManager.Instance.GetLocationData();
            Assert.Contains("weather randomiser", game.Run("wait 0.1"));
            Assert.Null(WeatherController.Instance.location_data.lat);
        }

        var server = Serve("127.0.0.1 51.5 -0.1 11d Somewhere", out int found);
        try
        {
            UseProxy(found);
            // Once the local address is found, its icon code 11d gives Thunderstorm.
            LocationManager.Instance.GetLocationData();
            Assert.DoesNotContain("weather randomiser", game.Run("wait 0.1"));
            Assert.Equal(W.Thunderstorm, WeatherController.Instance.Weather);
        }
        finally { server.Dispose(); }
        // With the server gone, the weather request fails and the randomiser takes over. The
        // latitude found earlier is kept.
        WeatherController.Instance.UpdateWeather(); // the location is known, the weather request fails
        Assert.Contains("weather randomiser", game.Run("wait 0.1"));
        Assert.Equal("51.5", WeatherController.Instance.location_data.lat);

        // Day and night suffixes map alike. 02x, with an unknown suffix, falls to Clear, while 02d
        // gives Clouds.
        var cases = new (string icon, W weather)[]
        {
            ("02d", W.Clouds), ("03n", W.Clouds), ("04d", W.Clouds), ("04n", W.Clouds),
            ("10d", W.Rain), ("10n", W.Rain), ("09d", W.RainShower), ("09n", W.RainShower),
            ("11n", W.Thunderstorm), ("50d", W.Fog), ("50n", W.Fog),
            ("13d", W.Snow), ("13n", W.Snow), ("01d", W.Clear), ("02x", W.Clear),
        };
        foreach (var c in cases)
        {
            // the location stays; a server with one place answers its icon for any lat and lon
            using (Serve("10.9.9.9 0 0 " + c.icon + " Elsewhere", out int p))
            {
                UseProxy(p);
                // Setting a weather other than the expected one first means an old value left in
                // place cannot pass the check.
                WeatherController.Instance.Weather = c.weather == W.Clouds ? W.Fog : W.Clouds;
                WeatherController.Instance.UpdateWeather();
                Assert.DoesNotContain("weather randomiser", game.Run("wait 0.1"));
                Assert.True(c.weather == WeatherController.Instance.Weather, c.icon + " gave " + WeatherController.Instance.Weather);
            }
        }
    }

    [Fact]
    public void ConditionsDataDimsTheSunAndSkyAndShowsSkyLightsOnlyInWeatherThatLetsThemThrough()
    {
        var data = new WeatherConditionsData();
        // lights marks the weathers in which sun, moon, crickets and cloud shadows can show.
        // effect and thunder are expected the same for every period.
        var weathers = new (W w, bool lights, string effect, float thunder)[]
        {
            (W.Clear, true, "None", 0), (W.Clouds, true, "None", 0), (W.Rain, false, "LightRain", 0.05f),
            (W.RainShower, false, "HeavyRain", 0.1f), (W.Thunderstorm, false, "HeavyRain", 0.15f),
            (W.Fog, true, "Fog", 0), (W.Snow, true, "Snow", 0),
        };
        // Every period is crossed with every weather, and each sky light shows only when lights is
        // set. The sun shows outside Night and the moon only at Night. Crickets sound at Twilight
        // and Night, and cloud shadows fall in Morning and Day.
        foreach (Period period in System.Enum.GetValues(typeof(Period)))
            foreach (var w in weathers)
            {
                data.SetTimePeriod(period);
                data.SetWeatherConditions(w.w);
                string at = period + " " + w.w;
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

        // sun: intensity * (1 - decrease) * 0.5; sky: the period's colour * (1 - change), in 0..255
        var values = new (Period period, W w, float sun, float r, float g, float b)[]
        {
            (Period.Day, W.Clear, 0.5f, 0, 190, 255), (Period.Morning, W.Clouds, 0.315f, 123.5f, 171, 209),
            (Period.Day, W.Rain, 0.35f, 0, 152, 204), (Period.Evening, W.RainShower, 0.195f, 90, 142.5f, 191.25f),
            (Period.Night, W.Thunderstorm, 0.03f, 0, 21, 27), (Period.Twilight, W.Fog, 0.16f, 0, 72, 90),
            (Period.EarlyInTheMorning, W.Snow, 0.22f, 112.5f, 144, 193.5f),
        };
        // Day Rain traced against Day Clear: the sky is 0.8 of 0, 190, 255, which gives 0, 152,
        // 204. Day Clear's 0.5 means intensity 1 with no decrease, so rain's 0.35 is 1 × (1 − 0.3)
        // × 0.5.
        foreach (var v in values)
        {
            data.SetTimePeriod(v.period);
            data.SetWeatherConditions(v.w);
            Assert.Equal(v.sun, data.GetSunIntensity(), 4);
            Color sky = data.GetSkyColor();
            // The expected channels are given in 0..255 and divided by 255 to compare with the
            // Color's 0..1 values, to four places.
            Assert.Equal(v.r / 255, sky.r, 4);
            Assert.Equal(v.g / 255, sky.g, 4);
            Assert.Equal(v.b / 255, sky.b, 4);
        }
    }

    /// <summary>
    /// Reads the GameObject's private activeSelfValue field by reflection. The check therefore sees
    /// the object's own flag, not whether its parents are active.
    /// </summary>
    static bool On(Component c) { return (bool)typeof(GameObject).GetField("activeSelfValue", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(c.gameObject); }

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
        // Each case is checked against a fresh WeatherConditionsData set to the same period and
        // weather. The controller must carry that data through to the camera colour, both lights,
        // sun, moon, stars, weather particles and thunder.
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
            Assert.True(data.IsSunVisible() == On(weather.Sun_obj), at + " sun");
            Assert.True(data.IsMoonVisible() == On(weather.Moon_obj), at + " moon");
            Assert.True(data.IsMoonVisible() == On(weather.Stars_particle), at + " stars");
            // Only the particle keyed by the current effect is on; every other particle is off.
            foreach (var p in weather.WeatherParticlesList)
                Assert.True((p.key == data.GetWeatherEffect()) == On(p.value), at + " " + p.key);
            Assert.True(data.GetThunderChance() > 0 == weather.ThunderCtr.GetComponent<Animator>().enabled, at + " thunder");
        }

        // The sun's x grows strictly from hour 4.5 to hour 21. It sits at minus half the screen
        // width at 5 and plus half at 20.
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
        // 12 plus 0.5 gives 12.5, midway between 5 and 20, so the sun stands at x 0 and at
        // max_height.
        weather.UpdateWeatherConditions(12, 0.5f);
        Assert.Equal(0, weather.Sun_obj.localPosition.x, 3);
        Assert.Equal(weather.max_height, weather.Sun_obj.localPosition.y, 3);

        x = float.MinValue;
        // The moon's x grows across midnight. It sits at minus half at 21.5 and at 0 at 1, the
        // middle of the seven hours from 21.5 to 4.5, where it also reaches max_height.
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

        // Clouds at midday, as a race runs them: each shadow dims the sun, then gives it all back.
        weather.CloudsCtr.Init();
        weather.UpdateWeatherConditions(12, 0);
        float full = weather.GeneralLight.intensity, brightest = 0;
        // 1200 frames of 1/30 s run 40 s of cloud movement. From frame 600 on, the brightest light
        // seen must equal the unshaded value, so no shadow dims the sun for good.
        for (int frame = 0; frame < 1200; frame++)
        {
            Engine.Step(1 / 30f);
            weather.Process();
            if (frame >= 600) brightest = Mathf.Max(brightest, weather.GeneralLight.intensity);
        }
        Assert.Equal(full, brightest, 4);
    }
}
