/*
 * Checks the rules under the meta screens directly on the game's components rather than through
 * button presses. The randomizer test draws thousands of skins from a fixed seed and checks which
 * ids appear, and in what share, as the completion flags admit harder skins. The crystals test
 * writes saved crystal entries before the scene loads and reads the total and the unlocked pages.
 * The clock test runs a local UDP server that answers one SNTP request, then runs frames until the
 * reply's offset appears in the static correction. The daily test loads with an ended mission and
 * reads the rescheduled end and its notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

// The rules the meta screens rest on: the claw's pick, the collection's pages, the NTP clock, the daily's schedule.
[Collection("Engine")]
public class MetaRulesTests : IDisposable
{
    // the game clock's correction is static: what a test moved is put back
    public void Dispose() { GameSession.timeCorrection = TimeSpan.Zero; }

    [Fact]
    public void TheRandomizerWeighsByDropWeightGatesHardAndExtremeAndRepeatsOnlyAfterARound()
    {
        Fresh.Engine();
        var skins = GameController.Instance.skinsController;
        skins.LoadPlayerPrefabsFromFolder();
        var randomizer = UIController.Instance.uiSkinsMachineCotrnol.GetComponent<SkinRandomizer>();
        Func<int, Dictionary<int, int>> draw = n => Enumerable.Range(0, n).Select(_ => randomizer.GetNextSkin().ID)
            .GroupBy(id => id).ToDictionary(g => g.Key, g => g.Count());
        // A fixed seed keeps the draw counts reproducible within the asserted ranges.
        Randomizer.seed = 7;

        // Cube (Normal, 10), Shark (Hard, 6), Comet (Normal, 6), Rocket (Extreme, 3)
        randomizer.Init(new[] { 1, 2, 3, 4 }.Select(skins.FindSkinByID).ToList());
        // Without the completion flags only Cube and Comet drop; with weights 10 and 6, Cube's
        // share of 3200 draws is 10/16, or 2000, hence the range of 1900 to 2100.
        var counts = draw(3200);
        Assert.Equal(new[] { 1, 3 }, counts.Keys.OrderBy(k => k));
        Assert.InRange(counts[1], 1900, 2100);
        // Completing a hard level admits Shark; completing an extreme one admits Rocket, whose
        // share of the four weights is 3/25, so about 300 of 2500 draws.
        PlayerPrefsX.SetBool(SkinRandomizer.PLAYER_COMPLETED_HARD, true);
        Assert.Equal(new[] { 1, 2, 3 }, draw(200).Keys.OrderBy(k => k));
        PlayerPrefsX.SetBool(SkinRandomizer.PLAYER_COMPLETED_EXTREME, true);
        Assert.InRange(draw(2500)[4], 200, 400);

        // only harder skins left: the easiest of them still drops
        PlayerPrefs.DeleteAll();
        // With the prefs cleared and only Shark and Rocket offered, the gate falls back to the
        // easier of the two, Shark, on every draw.
        randomizer.Init(new[] { 2, 4 }.Select(skins.FindSkinByID).ToList());
        Assert.Equal(new[] { 2 }, draw(50).Keys);

        // a dropped skin (kept in the prefs by Save) waits until the others have dropped
        randomizer.Init(new[] { 1, 3 }.Select(skins.FindSkinByID).ToList());
        // Ids 1 and 3 add up to 4, so 4 - first is the skin that has not yet dropped.
        int first = randomizer.GetNextSkin().ID;
        randomizer.Save();
        randomizer.Init(new[] { 1, 3 }.Select(skins.FindSkinByID).ToList());
        Assert.Equal(new[] { 4 - first }, draw(50).Keys);
        // Once the other skin has also dropped and been saved, the round is complete and both can
        // drop again.
        randomizer.GetNextSkin();
        randomizer.Save();
        Assert.Equal(new[] { 1, 3 }, draw(200).Keys.OrderBy(k => k));
    }

    [Fact]
    public void ASkinPageUnlocksWhenTheCollectedCrystalsReachItsCount()
    {
        Fresh.Engine(loadScene: false);
        // Written before the scene loads so the skins controller reads the entries at start.
        PlayerPrefsX.SetStringArray("SkinsCrystals", new[] { "1:7", "3:7", "300:7" });
        Scene.Load();
        var skins = GameController.Instance.skinsController;
        skins.LoadPlayerPrefabsFromFolder();
        Assert.Equal(9, skins.CollectedCrystalsCount);
        Assert.Equal(new[] { 0 }, skins.UnlockedPages);

        // Three crystals for skin 2 raise the collected total from 9 to 12, which unlocks page 1
        // and records it as the last unlocked page.
        skins.SetSkinCrystals(skins.FindSkinByID(2), 3, 7);
        Assert.Equal(12, skins.CollectedCrystalsCount);
        Assert.Contains(1, skins.UnlockedPages);
        Assert.Equal(1, SkinsManager.LastUnlockedPageIndex);
    }

    [Fact]
    public void AnSntpReplyCorrectsTheGameClockFromTheGameLoop()
    {
        Fresh.Engine(loadScene: false);
        GameSession.timeCorrection = TimeSpan.Zero;
        // Port 0 lets the system pick a free loopback port, which the prefs then point the game's
        // client at.
        using var server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        var serverTime = DateTime.UtcNow.AddHours(1);
        var answered = Task.Run(async () =>
        {
            var request = await server.ReceiveAsync();
            var reply = new byte[48];
            reply[0] = 0x1C; // version 3, mode 4 (server)
            reply[1] = 2;    // stratum
            // NTP times count from the start of 1900: whole seconds fill the high 32 bits and the
            // millisecond remainder is scaled to a 32-bit fraction, so 500 ms gives 0x80000000.
            ulong ms = (ulong)(serverTime - new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
            ulong seconds = ms / 1000, fraction = (ms % 1000) * 0x100000000UL / 1000;
            for (int i = 0; i < 4; i++)
            {
                // Bytes 40 to 47 hold the transmit timestamp in big-endian order, so the lowest
                // byte of each value goes last.
                reply[43 - i] = (byte)(seconds >> (8 * i));
                reply[47 - i] = (byte)(fraction >> (8 * i));
            }
            await server.SendAsync(reply, reply.Length, request.RemoteEndPoint);
        });
        // Set before the scene loads, because the game's start reads the server address from the
        // prefs.
        PlayerPrefs.SetString(SocketClient.ServerPrefsKey, "127.0.0.1:" + ((IPEndPoint)server.Client.LocalEndPoint).Port);

        Scene.Load(); // the game's start (GameSession) asks the server
        Assert.True(answered.Wait(3000));
        // The reply has arrived but the correction is still zero: it is applied only on a later
        // frame of the game loop.
        Assert.Equal(TimeSpan.Zero, GameSession.timeCorrection);
        // Frames run with short sleeps until the correction passes half an hour or 200 frames have
        // passed; by then it should sit close to the server's one-hour lead.
        for (int i = 0; i < 200 && GameSession.timeCorrection.TotalMinutes < 30; i++)
        {
            Thread.Sleep(5);
            Engine.Frame();
        }
        Assert.InRange(GameSession.timeCorrection.TotalMinutes, 59.9, 60.1);
    }

    [Fact]
    public void AnEndedDailyIsScheduledADayAfterItsEndWithItsNotification()
    {
        Fresh.Engine(loadScene: false);
        GameSession.timeCorrection = TimeSpan.Zero;
        // The mission ended an hour ago, so the next end is a day after it, about 23 hours from
        // now, and the completed flag is cleared for the new mission.
        var end = DateTime.UtcNow.AddHours(-1);
        PlayerPrefs.SetString("DailyMissionEndTime", end.ToString());
        PlayerPrefsX.SetBool("DailyCompleted", true);
        Scene.Load();
        var daily = DailyMissionController.Instance;
        Assert.Equal(end.AddDays(1).ToString(), daily.DailyEndTime.ToString());
        Assert.False(PlayerPrefsX.GetBool("DailyCompleted"));
        var note = AndroidNotificationManager.Instance.LoadPendingNotifications(true).Single();
        Assert.Equal("Your daily mission is waiting!", note.message);
        Assert.InRange((note.fireDate - DateTime.Now).TotalHours, 22.9, 23.1);
    }
}
