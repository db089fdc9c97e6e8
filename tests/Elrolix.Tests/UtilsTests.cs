/*
 * Exercises the core utility layer through xUnit facts. It covers value comparison and equality,
 * and reading, changing and setting model members by dotted paths. It also covers smart-object
 * full paths, the colour and vector JSON converters, and the server-clock timer. Model tests
 * create an SdkHost before any DataManager lookup and dispose it when the method ends. Timer tests
 * share global state: EngineLoop, IxvotraTime's server-date hook and ElrolixTimer's subscriptions.
 * Each of them therefore resets the loop and installs a controllable clock before Init, then
 * restores both in finally so later tests are not affected.
 */
using System;
using System.Diagnostics;
using System.IO;
using Elrolix.Core;
using Elrolix.Models.SmartObjects;
using Elrolix.Models.SmartObjects.Conditions;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

namespace Elrolix.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void CompareFollowsEachComparisonForStringsNumbersAndVersions()
        {
            // Strings compare by character code, so a lower-case letter is above every capital.
            Assert.True(Utils.Compare("a", "B", ComparisonType.Greater));
            // "a" is 97 and "B" is 66, so Greater holds and LowerOrEqual must not.
            Assert.False(Utils.Compare("a", "B", ComparisonType.LowerOrEqual));
            Assert.True(Utils.Compare("abc", "abd", ComparisonType.NotEqual));
            // IsNullOrEmpty looks only at the first argument: null with "x" is true, "x" with null
            // is false.
            Assert.True(Utils.Compare(null, "x", ComparisonType.IsNullOrEmpty));
            Assert.False(Utils.Compare("x", null, ComparisonType.IsNullOrEmpty));

            Assert.True(Utils.Compare(2.5m, 2.5m, ComparisonType.GreaterOrEqual));
            Assert.False(Utils.Compare(3m, 2m, ComparisonType.Lower));
            // For decimals IsNullOrEmpty has no meaning, and Compare throws rather than returning
            // false.
            Assert.Throws<ArgumentOutOfRangeException>(() => Utils.Compare(1m, 1m, ComparisonType.IsNullOrEmpty));

            // Versions compare part by part, not as text.
            Assert.True(Utils.Compare(new Version(1, 10), new Version(1, 9), ComparisonType.Greater));
            Assert.True(Utils.Compare(new Version(2, 0, 0), new Version(2, 0, 0), ComparisonType.Equal));

            // Equal compares numbers across types, so int 5 matches long 5 and float 0.5 matches
            // double 0.5, but the text "5" does not match the number 5.
            Assert.True(Utils.Equal(5, 5L));
            Assert.True(Utils.Equal(0.5f, 0.5d));
            Assert.False(Utils.Equal("5", 5));
        }

        /// <summary>
        /// When ChangeObjectParam crosses a referenced model, it clones that model and writes to
        /// the clone. It returns the path of the id member now pointing at the clone and hands back
        /// the previous id through old.
        /// </summary>
        [Fact]
        public void ChangeObjectParamClonesAReferencedModelAndReturnsAPathThatResolves()
        {
            using var host = new SdkHost();
            var storeItem = DataManager.GetModelByIxvotraId<StoreItem>("3001");

            // "a.b.c": the reference sits below the first segment.
            var recorded = Utils.ChangeObjectParam(storeItem, "Price.Items.[0].Item.MaxStack", 7, out var old);
            Assert.Equal("Price.Items.[0].ixvotraIdItem", recorded);
            Assert.Equal("2001", old);
            // The clone's id joins the owner's id to the member name, so 3001 and Item give
            // "3001.Item", and the recorded path reads it back.
            Assert.Equal("3001.Item", Utils.GetObjectParam(storeItem, recorded));
            Assert.Equal(7, storeItem.Price.Items[0].Item.MaxStack);
            // The shared Item 2001 keeps MaxStack 0, which shows the write reached only the clone.
            Assert.Equal(0, DataManager.GetModelByIxvotraId<Item>("2001").MaxStack);

            // A reference in the first segment is recorded under its id member alone.
            var offer = DataManager.GetModelByIxvotraId<GameOffer>("1002");
            // Duration is saved first so the out value of the plain-member change can be checked
            // against it.
            var duration = offer.Duration;
            Assert.Equal("ixvotraIdStoreItem", Utils.ChangeObjectParam(offer, "StoreItem.Price.Ads", 3, out old));
            Assert.Equal("3001", old);
            // The clone's id is built from the offer id, 1002, plus the member name.
            Assert.Equal("1002.StoreItem", offer.StoreItem.IxvotraId);
            Assert.Equal(3, offer.StoreItem.Price.Ads);

            // A plain member is changed in place; a path that does not exist changes nothing.
            Assert.Equal("Duration", Utils.ChangeObjectParam(offer, "Duration", 60, out old));
            Assert.Equal(duration, old);
            Assert.Equal(60, offer.Duration);
            // An unknown path yields null rather than throwing.
            Assert.Null(Utils.ChangeObjectParam(offer, "No.Such", 1, out _));
        }

        /// <summary>
        /// SetObjectParam converts the text to the type of the value already in the member and
        /// reports whether the member was found and written.
        /// </summary>
        [Fact]
        public void SetObjectParamParsesTheTextIntoTheTypeOfTheCurrentValue()
        {
            using var host = new SdkHost();
            var offer = DataManager.GetModelByIxvotraId<GameOffer>("1002");
            var storeItem = DataManager.GetModelByIxvotraId<StoreItem>("3002");

            Assert.True(Utils.SetObjectParam(offer, "Duration", "42"));
            Assert.Equal(42, offer.Duration);
            // A true result alone does not mean the value changed: capitalised "True" leaves Wait
            // false, while lower-case "true" turns it on.
            Assert.True(Utils.SetObjectParam(offer, "Wait", "True"));
            Assert.False(offer.Wait);
            Assert.True(Utils.SetObjectParam(offer, "Wait", "true"));
            Assert.True(offer.Wait);
            // For the Name member the text becomes its Key.
            Assert.True(Utils.SetObjectParam(offer, "Name", "offer.sword.name"));
            Assert.Equal("offer.sword.name", offer.Name.Key);

            // Path segments match members regardless of case, so "count" writes what "Count"
            // reads, and "[0]" indexes the list.
            Assert.True(Utils.SetObjectParam(storeItem, "Reward.Items.[0].count", "250"));
            Assert.Equal(250, Utils.GetObjectParam(storeItem, "Reward.Items.[0].Count"));
            Assert.False(Utils.SetObjectParam(offer, "No.Such", "1"));

            // Long and decimal members take their own types; a text that is no number changes nothing.
            var level = JsonConvert.DeserializeObject<ProfileFieldLong>("{\"value\": 5}");
            // 5000000000 exceeds the int range of 2147483647, so it only fits because the member
            // is a long.
            Assert.True(Utils.SetObjectParam(level, "Value", "5000000000"));
            Assert.Equal(5000000000L, level.Value);
            var revenue = JsonConvert.DeserializeObject<Revenue>("{\"value\": 1}");
            Assert.True(Utils.SetObjectParam(revenue, "Value", "2.5"));
            Assert.Equal(2.5m, revenue.Value);
            // "soon" fails to parse, the call returns false, and Duration keeps the 42 set
            // earlier.
            Assert.False(Utils.SetObjectParam(offer, "Duration", "soon"));
            Assert.Equal(42, offer.Duration);
        }

        [Fact]
        public void ASmartObjectFullPathRoundTripsAndOnlyLettersDigitsAndDotsAreRead()
        {
            var full = Utils.CreateSmartObjectFullPath("SmartObjects.IxvotraProfile", "GeneralInfo.Level");
            Assert.Equal("<SmartObjects.IxvotraProfile>|<GeneralInfo.Level>", full);

            // The profile and path are read back from inside the angle brackets on either side of
            // the bar.
            var paths = Utils.GetSmartObjectPathsFromFullPath(full);
            Assert.Equal("SmartObjects.IxvotraProfile", paths.Profile);
            Assert.Equal("GeneralInfo.Level", paths.Path);
            // Only the segment after the dot, "IxvotraProfile", is returned.
            Assert.Equal("IxvotraProfile", paths.GetCollectionNameOnly());

            // An underscore, missing angle brackets or null input each make the parse return null.
            Assert.Null(Utils.GetSmartObjectPathsFromFullPath("<Ixvotra_Profile>|<Level>"));
            Assert.Null(Utils.GetSmartObjectPathsFromFullPath("IxvotraProfile|Level"));
            Assert.Null(Utils.GetSmartObjectPathsFromFullPath(null));
        }

        [Fact]
        public void ColorsAreReadFromHexAndWrittenAsRgbaHexAndAnUnreadableColorIsWhite()
        {
            // As override colour values carry them.
            var data = JsonConvert.DeserializeObject<OverrideDataColor>("{\"ixvotraId\":\"c1\",\"value\":\"#ff800080\"}");
            // The value is read as RRGGBBAA: ff is 255, 80 is 128, 00 is 0 and 80 is 128.
            Assert.Equal((Color) new Color32(255, 128, 0, 128), data.Value);
            // On output the hex is upper case with alpha last.
            Assert.Contains("\"value\":\"#FF800080\"", JsonConvert.SerializeObject(data));
            Assert.Equal(Color.white,
                JsonConvert.DeserializeObject<OverrideDataColor>("{\"ixvotraId\":\"c2\",\"value\":\"not a colour\"}").Value);

            // Short forms double each digit; a missing alpha is opaque.
            Assert.Equal((Color) new Color32(255, 136, 0, 255), ColorConverter.HexToRGB("f80"));
            Assert.Equal((Color) new Color32(17, 34, 51, 68), ColorConverter.HexToRGB("#1234"));
            Assert.Equal((Color) new Color32(18, 52, 86, 255), ColorConverter.HexToRGB("123456"));
        }

        [Fact]
        public void VectorConvertersWriteOnlyTheirComponentsAndReadThemBack()
        {
            var json = JsonConvert.SerializeObject(new Vector3(1.5f, -2f, 3f), new Vector3Converter());
            // Only x, y and z are written, and floats keep one decimal, as in -2.0. The Vector2Int
            // output below writes its ints with no decimals.
            Assert.Equal("{\"x\":1.5,\"y\":-2.0,\"z\":3.0}", json);

            // ReadJson is called directly on a fresh reader, with no existing value.
            using (var reader = new JsonTextReader(new StringReader(json)))
                Assert.Equal(new Vector3(1.5f, -2f, 3f),
                    new Vector3Converter().ReadJson(reader, typeof(Vector3), null, JsonSerializer.CreateDefault()));

            Assert.Equal("{\"x\":4,\"y\":5}", JsonConvert.SerializeObject(new Vector2Int(4, 5), new Vector2IntConverter()));
            Assert.Equal("{\"x\":1.0,\"y\":2.0,\"z\":3.0,\"w\":4.0}",
                JsonConvert.SerializeObject(new Vector4(1f, 2f, 3f, 4f), new Vector4Converter()));
        }

        [Fact]
        public void ElrolixTimerFiresItsPeriodicAndMinuteCallbacksByTheServerClockAsFramesRun()
        {
            // The clock starts ten seconds before a minute boundary, so the minute callback is due
            // on the third step.
            var now = new DateTime(2030, 1, 1, 0, 0, 50, DateTimeKind.Utc);
            var ticks = 0;
            var minutes = 0;
            Action tick = () => ticks++;
            Action minute = () => minutes++;

            // Pumps engine frames for about 0.3 s of real time while the clock stands still, to
            // show that nothing more fires.
            void RunFrames()
            {
                var watch = Stopwatch.StartNew();
                SdkHost.RunUntil(() => watch.Elapsed.TotalSeconds > 0.3);
            }

            // The loop is reset before hooking the clock so no earlier test's timers run on it.
            EngineLoop.Reset();
            IxvotraTime.OnGetServerDateRequested = () => now;
            try
            {
                ElrolixTimer.Init();
                ElrolixTimer.SubscribeForTimer(5, tick);
                ElrolixTimer.SubscribeForMinuteChanged(minute);

                // At 00:00:54 only four of the five seconds have passed, so no tick.
                now = now.AddSeconds(4);
                RunFrames();
                Assert.Equal(0, ticks);

                // At 00:00:55 the period is reached and tick fires once, while the minute has not
                // changed.
                now = now.AddSeconds(1);
                SdkHost.RunUntil(() => ticks == 1);
                Assert.Equal(0, minutes);

                // 00:01:00: the next period and a new minute.
                now = now.AddSeconds(5);
                SdkHost.RunUntil(() => ticks == 2 && minutes == 1);
                // With the clock frozen, extra frames must not repeat either callback.
                RunFrames();
                Assert.Equal(2, ticks);
                Assert.Equal(1, minutes);

                // After unsubscribing, the jump to 00:02:00 still raises the minute callback, but
                // tick stays at 2.
                ElrolixTimer.UnsubscribeFromTimer(5, tick);
                now = now.AddSeconds(60);
                SdkHost.RunUntil(() => minutes == 2);
                Assert.Equal(2, ticks);
            }
            finally
            {
                // The minute callback is removed even when an assertion fails, so it cannot count
                // in another test.
                ElrolixTimer.UnsubscribeFromMinuteChanged(minute);
                IxvotraTime.OnGetServerDateRequested = null;
                EngineLoop.Reset();
            }
        }

        /// <summary>
        /// A 1-second callback removes itself and subscribes a 2-second one while the timer is
        /// dispatching.
        /// </summary>
        [Fact]
        public void ATimerCallbackMaySubscribeToANewDelayAndTheTimersKeepRunning()
        {
            var now = new DateTime(2030, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            var later = 0;
            var subscribed = false;
            Action onLater = () => later++;
            Action subscribe = null;
            subscribe = () =>
            {
                // Removing itself first stops this callback from subscribing again on a later
                // second.
                ElrolixTimer.UnsubscribeFromTimer(1, subscribe);
                ElrolixTimer.SubscribeForTimer(2, onLater);
                subscribed = true;
            };

            EngineLoop.Reset();
            IxvotraTime.OnGetServerDateRequested = () => now;
            try
            {
                ElrolixTimer.Init();
                ElrolixTimer.SubscribeForTimer(1, subscribe);
                now = now.AddSeconds(1);
                SdkHost.RunUntil(() => subscribed);
                // The new timer fires two seconds after it was subscribed, which shows that
                // changing subscriptions during dispatch left the timer running.
                now = now.AddSeconds(2);
                SdkHost.RunUntil(() => later == 1);
            }
            finally
            {
                IxvotraTime.OnGetServerDateRequested = null;
                EngineLoop.Reset();
            }
        }
    }
}
