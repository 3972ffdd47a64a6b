// The live weather through the replacement server, touchable objects, ads,
// the no-ads purchase and the store links.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using OnePF;
using UnityEngine;
using Xunit;

public class ServiceTests
{
    [Fact]
    public void WeatherFromTheServerScalesTheCloudsAndAStormRainsAndFlashes()
    {
        // Each data line holds an address, latitude, longitude, icon code and place name. This
        // line matches the local address.
        string data = Path.GetTempFileName();
        File.WriteAllText(data, "127.0.0.1 51.5 -0.1 03d Cloudy\n");
        using (var server = new WeatherServer.Server(data))
        {
            // The third Game argument is the server's port. The start-up location and weather
            // requests reach that server, so the weather comes from its answer and not from the
            // randomiser.
            var game = new Game(null, 1, server.Start());
            Assert.DoesNotContain("weather randomiser", game.Run("wait 4"));
            Assert.Equal(WeatherController.WeatherConditions.Clouds, WeatherController.Instance.Weather);
            game.Run("tap CharacterSelectMenuBaby", "wait 1", "tap Play2", "wait 1");
            // Under clouds, the race clouds are scaled between 1.1 and 1.4.
            Assert.InRange(game.Value("RaceCloud(Clone)", "scale"), 1.1f, 1.4f);

            File.WriteAllText(data, "10.9.9.9 0 0 11d Stormy\n"); // any place: the location found stays
            using (var storm = new WeatherServer.Server(data))
            {
                // Pointing HttpClient's default proxy at the storm server makes the next weather
                // request answer thunderstorm. That request is made on the return to the menu.
                HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + storm.Start());
                game.Run("back", "wait 1", "tap Menu", "wait 3");
            }
            Assert.Equal(WeatherController.WeatherConditions.Thunderstorm, WeatherController.Instance.Weather);
            // The storm race plays heavy rain and rain music and keeps light rain off. It also
            // enables the thunder animator, darkens the clouds' red to 50/255 and fires a
            // thunderbolt within 20 s.
            string race = game.Run("tap CharacterSelectMenuBaby", "wait 1", "tap Play2", "wait 1");
            Assert.Contains("particles: HeavyRain plays", race);
            Assert.Contains("BackMusic plays Rain (loop True", race);
            Assert.StartsWith("LightRain: inactive", game.Show("LightRain"));
            Assert.True(game.Get<Animator>("Thunder").enabled);
            Assert.Equal(50 / 255f, game.Get<SpriteRenderer>("RaceCloud(Clone)").color.r, 2);
            Assert.Contains("particles: Thunderbolt", game.Run("wait 20"));
        }
    }

    [Fact]
    public void TouchedDecorationWobblesAndTheDuckQuacksWithFeathers()
    {
        var game = Game.AtMenu();
        // A tapped tree rustles and tilts. A second tap while it still moves is ignored. Once it
        // settles back at angle 0 after 0.5 s, it reacts again.
        Assert.Contains("one-shot plays Rustle", game.Run("tap Tree", "wait 0.1"));
        Assert.NotEqual(0, game.Value("Tree", "angle"));
        Assert.DoesNotContain("Rustle", game.Run("tap Tree"));
        game.Run("wait 0.5");
        Assert.Equal(0, game.Value("Tree", "angle"));
        Assert.Contains("one-shot plays Rustle", game.Run("tap Tree"));

        // The duck answers a tap with a quack and a burst of feathers.
        string duck = game.Run("tap Duck");
        Assert.Contains("one-shot plays Quack", duck);
        Assert.Contains("particles: Feathers plays", duck);
    }

    [Fact]
    public void AdRequestsReachTheAdStandInAndNoneIsShown()
    {
        var game = new Game();
        // Start-up initialises ads and loads a smart banner at the bottom centre and an
        // interstitial. The refresh button refreshes the banner.
        string start = game.Run("wait 4");
        Assert.Contains("admob: Init", start);
        Assert.Contains("admob: LoadBannerAd SmartBanner BottomCenter", start);
        Assert.Contains("admob: LoadInterstitialAd", start);
        Assert.Contains("admob: RefreshBannerAd", game.Run("tap RefreshSmallBanner"));
        // A race reached through the menu logs no ad shown and no new interstitial load.
        string play = game.Run("tap Play", "wait 2", "tap Pause", "tap Menu", "wait 2", "tap CharacterSelectMenuBaby", "wait 1", "tap Play2", "wait 2");
        Assert.Contains("analytics: screen Baby Racing", play);
        Assert.DoesNotContain("admob: Show", play);
        Assert.DoesNotContain("admob: LoadInterstitialAd", play);
    }

    /// <summary>
    /// Calls the private static purchaseSucceededEvent delegate of OpenIABEventManager through
    /// reflection, as if the store had reported the sku as paid.
    /// </summary>
    static void RaisePaid(string sku)
    {
        var field = typeof(OpenIABEventManager).GetField("purchaseSucceededEvent", BindingFlags.Static | BindingFlags.NonPublic);
        ((Action<Purchase>)field.GetValue(null))(new Purchase(sku));
    }

    [Fact]
    public void NoAdsSetsBillingUpThenIsRefusedUnlessATestAnswersPaid()
    {
        var game = Game.AtMenu();
        // The first NoAds tap only initialises billing. The second tries the purchase, which is
        // refused as unpaid; this raises the failure event and leaves adverts on, even after a
        // restart.
        string first = game.Run("tap NoAds");
        Assert.Contains("billing: init", first);
        Assert.DoesNotContain("purchaseProduct", first);
        string second = game.Run("tap NoAds");
        Assert.Contains("billing: purchaseProduct admob refused, unpaid", second);
        Assert.Contains("purchaseFailedEvent", second);
        Assert.False(AdmobManager.Instance.isAdvertsDisabled);
        Application.Quit();
        Assert.Contains("admob: LoadInterstitialAd", new Game(game.Prefs).Run("wait 1"));

        // A paid admob purchase turns adverts off. A restart on the same prefs keeps them off,
        // with no ad init and no banner load at all.
        RaisePaid("admob");
        Assert.True(AdmobManager.Instance.isAdvertsDisabled);
        Application.Quit();
        string next = new Game(game.Prefs).Run("wait 4", "tap Play", "wait 2");
        Assert.True(AdmobManager.Instance.isAdvertsDisabled);
        Assert.DoesNotContain("admob: Init", next);
        Assert.DoesNotContain("admob: LoadBannerAd", next);
    }

    [Fact]
    public void StoreLinksOpenTheMarket()
    {
        var game = Game.AtMenu();
        game.Run("tap ShowMenu", "wait 1");
        // Rate opens the app's market page, and OtherGames opens a market search by publisher.
        Assert.Contains("open: market://details?id=", game.Run("tap Rate"));
        Assert.Contains("open: market://search?q=pub:", game.Run("tap OtherGames"));
    }
}
