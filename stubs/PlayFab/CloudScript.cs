// Stand-in only (no PlayFab counterpart): the title's CloudScript functions that the game calls. Each stores what the
// client sends and answers with the fields the client reads, filled from the stored state; the real server's game
// rules (ratings, prizes, prices) are not stood in. An unknown function answers with CloudScript's error shape.
using System;
using System.Collections.Generic;
using System.Linq;
using Firebase.Internal;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;
using PlayFab.Json;

namespace PlayFab.Internal
{
    public static class CloudScript
    {
        class Call
        {
            public PlayFabAccount Me;
            public JToken Args;                       // the game's `param`
            public JObject Out = new JObject();

            JObject ArgsObject { get { return Args as JObject ?? new JObject(); } }
            public JToken Arg(string name) { return ArgsObject.GetValue(name, StringComparison.OrdinalIgnoreCase); }
            public string Str(string name) { var v = Arg(name); return v == null || v.Type == JTokenType.Null ? null : (string)v; }
            public int Int(string name) { var v = Arg(name); return v == null || v.Type == JTokenType.Null ? 0 : (int)v; }

            public JToken Get(string key) { string s; return Me.ReadOnlyData.TryGetValue(key, out s) && !string.IsNullOrEmpty(s) ? JToken.Parse(s) : null; }
            public JObject Obj(string key) { return Get(key) as JObject ?? new JObject(); }
            public JArray List(string key) { return Get(key) as JArray ?? new JArray(); }
            public JToken Set(string key, JToken value) { Me.ReadOnlyData[key] = value.ToString(Newtonsoft.Json.Formatting.None); return value; }
            public int Stat(string name) { int v; return name != null && Me.Statistics.TryGetValue(name, out v) ? v : 0; }
            public void Return(string key, JToken value) { Out[key] = value ?? JValue.CreateNull(); }

            // Guilds: shared group data {membersData:{members:[...]}, clanData:{...}} by guild id; the player's GuildData {guildName, guildID}.
            // A guild's rating is the sum of its members' ratings (as the client sums them); clanData.stats holds its other leaderboard
            // values (the last season's rating, each event's rating) and clanData.season the season whose change it has kept.
            public string GuildId { get { return (string)Obj("GuildData")["guildID"]; } }
            public JObject Guild(string id) { string s; return id != null && PlayFabServer.Guilds.TryGetValue(id, out s) ? JObject.Parse(s) : null; }
            public void SaveGuild(string id, JObject g)
            {
                g["clanData"]["rating"] = Members(g).Sum(m => (int?)m["rating"] ?? 0);
                PlayFabServer.Guilds[id] = g.ToString(Newtonsoft.Json.Formatting.None); Publish(id, g); PublishToFirebase(id, g);
            }
            public static JObject Stats(JObject g) { return (JObject)(g["clanData"]["stats"] ?? (g["clanData"]["stats"] = new JObject())); }
            // After a match: the player's rating and event rating kept in the guild's record, and a guild statistic (an event's) raised.
            public void KeepInGuild(string stat = null, int gained = 0)
            {
                var g = Guild(GuildId);
                var m = g == null ? null : Member(g, Me.PlayFabId);
                if (m == null) return;
                m["rating"] = Stat("Rating"); m["eventrating"] = Stat("EventRating");
                if (stat != null) Stats(g)[stat] = ((int?)Stats(g)[stat] ?? 0) + gained;
                SaveGuild(GuildId, g);
            }
            // The guild's record in the Firebase database, where the client searches guilds by name.
            static void PublishToFirebase(string id, JObject g)
            {
                var d = g["clanData"];
                FirebaseServer.Set("guilds/" + id, JObject.FromObject(new
                {
                    id, associateId = (string)d["associatedId"], name = (string)d["name"], description = (string)d["description"], badge = (int?)d["badgeId"] ?? 0,
                    region = (int?)d["region"] ?? 0, access = (int?)d["accesibility"] ?? 0, titleId = PlayFabSettings.TitleId
                }));
            }
            // A guild's leaderboard entry lives on its leader's account (clanData.associatedId): GuildId/GuildDesc tags, ClanSpots[region] (spots left, 0 when closed), ClanRating, its stats.
            static void Publish(string id, JObject g)
            {
                var d = g["clanData"];
                var leader = PlayFabServer.Find(a => a.PlayFabId == (string)d["associatedId"]);
                if (leader == null) return;
                Unpublish(leader);
                int spots = (int?)d["accesibility"] == 0 ? 20 - ((JArray)g["membersData"]["members"]).Count : 0;
                leader.Tags.Add("GuildId." + id + ".N." + d["name"] + ".B." + d["badgeId"] + ".R." + d["region"]);
                leader.Tags.Add("GuildDesc." + d["description"]);
                leader.Statistics["ClanSpots"] = spots;
                if ((int?)d["region"] > 0) leader.Statistics["ClanSpots" + d["region"]] = spots;
                leader.Statistics["ClanRating"] = (int?)d["rating"] ?? 0;
                foreach (var stat in Stats(g).Properties()) leader.Statistics[stat.Name] = (int)stat.Value;
            }
            static void Unpublish(PlayFabAccount a)
            {
                a.Tags.RemoveAll(t => t.StartsWith("GuildId.") || t.StartsWith("GuildDesc."));
                foreach (var stat in a.Statistics.Keys.Where(k => k.StartsWith("Clan")).ToList()) a.Statistics.Remove(stat);
            }
            public void MakeMeLeader(JObject g)
            {
                foreach (var m in Members(g)) if ((int?)m["position"] == 0) m["position"] = 1;
                var me = Member(g, Me.PlayFabId); if (me != null) me["position"] = 0;
                var old = PlayFabServer.Find(a => a.PlayFabId == (string)g["clanData"]["associatedId"]);
                if (old != null) Unpublish(old);
                g["clanData"]["associatedId"] = Me.PlayFabId;
            }
            public JArray Members(JObject g) { return (JArray)g["membersData"]["members"]; }
            public JObject Member(JObject g, string playFabId) { return Members(g).OfType<JObject>().FirstOrDefault(m => (string)m["id"] == playFabId); }
            // The guild as this player sees it: the event prizes the player has claimed (ClaimedGuildPrizes) are left out, and so
            // is a claimed event as currentevent (else the client would wait for that event's prizes to be set).
            public JObject MyGuild()
            {
                var g = Guild(GuildId);
                var clan = g == null ? null : g["clanData"] as JObject;
                if (clan == null) return g;
                foreach (var id in List("ClaimedGuildPrizes").Select(i => (string)i))
                {
                    (clan["eventRewards"] as JObject)?.Remove(id);
                    if ((string)clan["currentevent"] == id) clan["currentevent"] = "";
                }
                return g;
            }
            public void ReturnGuild() { Return("SGDData", MyGuild()); Return("GuildData", GuildId == null ? null : Obj("GuildData")); }
            public void ChangeMyGuild(Action<JObject> change) { var g = Guild(GuildId); if (g != null) { change(g); SaveGuild(GuildId, g); } ReturnGuild(); }
            public void Join(string id, int position)
            {
                var g = Guild(id);
                if (g == null) throw new PlayFabRefusal(PlayFabErrorCode.InvalidParams, "Guild " + id + " not found");
                if (Member(g, Me.PlayFabId) == null)
                    Members(g).Add(JObject.FromObject(new { id = Me.PlayFabId, name = Me.DisplayName, position, rating = Stat("Rating"), eventrating = Stat("EventRating"), enterDate = PlayFabServer.Now().ToString("o") }));
                SaveGuild(id, g);
                Set("GuildData", JObject.FromObject(new { guildName = (string)g["clanData"]["name"], guildID = id }));
                Set("GuildInvites", new JObject { ["invites"] = new JArray(((JArray)Obj("GuildInvites")["invites"] ?? new JArray()).Where(i => (string)i["guildID"] != id)) });
                ReturnGuild();
            }
            public void Leave(PlayFabAccount who)
            {
                var call = new Call { Me = who };
                var g = call.Guild(call.GuildId);
                if (g != null)
                {
                    var m = Member(g, who.PlayFabId); if (m != null) m.Remove();
                    if ((string)g["clanData"]["associatedId"] == who.PlayFabId) { Unpublish(who); g["clanData"]["associatedId"] = "null"; }
                    SaveGuild(call.GuildId, g);
                }
                who.ReadOnlyData.Remove("GuildData");
            }

            public void Items(IEnumerable<ItemInstance> granted)
            {
                // one entry per granted instance; changedAmount is the gems given for a duplicate, and nothing is converted here
                Return("Items", new JArray(granted.Select(i => JObject.FromObject(new { originalId = i.ItemId, changedAmount = 0 }))));
            }
            // A prize: the contents of the catalog item of that id (the title's prize table), granted and returned as Items.
            public bool Prize(string itemId)
            {
                var prize = itemId == null ? null : PlayFabServer.FindItem(itemId);
                Items(prize == null ? new List<ItemInstance>() : prize.Contents.SelectMany(i => PlayFabServer.Grant(Me, i)).ToList());
                return prize != null;
            }
            // Prize crates ([{CrateId, PrizeQty}]) opened: the contents of each are granted.
            public List<ItemInstance> OpenCrates(JArray prizes)
            {
                return (prizes ?? new JArray()).SelectMany(p => Enumerable.Repeat((string)p["CrateId"], (int?)p["PrizeQty"] ?? 1))
                    .Select(PlayFabServer.FindItem).Where(i => i != null).SelectMany(i => i.Contents).SelectMany(id => PlayFabServer.Grant(Me, id)).ToList();
            }
            public void ReturnEvent() { Out = Obj("ActiveEvent"); }
            // the match's result for the player (1 a win, 0 a loss); PlayerResult: a match left unfinished, settled at login
            public float Result { get { return (float?)(Arg("matchWon") ?? Arg("PlayerResult")) ?? 0f; } }
            // An achievement's progress as the client reads it at login (AchievementsCurrentData: [{id, count}]), changed and kept.
            public int Progress(string id, Func<int, int> change)
            {
                var list = List("AchievementsCurrentData");
                var entry = list.OfType<JObject>().FirstOrDefault(a => (string)a["id"] == id);
                if (entry == null) list.Add(entry = new JObject { ["id"] = id, ["count"] = 0 });
                entry["count"] = change((int)entry["count"]);
                Set("AchievementsCurrentData", list);
                return (int)entry["count"];
            }
            // The battle log, newest first: the finished match as the client describes it (its matchInfo, or the flat fields of a
            // practice match or, in PascalCase, of a match settled at login); the client then saves the match's recording under the
            // entry's recordingIndex. The player's XP after the match is its total, and its level (ownLevel, read through GetHeroLevel).
            public void LogMatch(int matchType, int xp)
            {
                var info = Arg("matchInfo") as JObject ?? ArgsObject;
                Func<string, string> field = name => (string)info.GetValue(name, StringComparison.OrdinalIgnoreCase);
                var log = List("BattleLogData");
                log.Insert(0, JObject.FromObject(new
                {
                    enemyId = field("opponentId"), matchWin = Result == 1f, matchLose = Result == 0f, matchType, ownName = Str("playerName"), enemyName = field("opponentName"),
                    ownHeroName = field("playerHeroId"), enemyHeroName = field("opponentHeroId"), recordingIndex = log.Count, ownExp = xp, ownTotalExp = Stat("Xp"), ownLevel = Stat("Xp")
                }));
                Set("BattleLogData", log);
            }
            // A match's figures (XpPerVictory, XpPerDefeat, RatingStep, Reward) applied: the XP, the rating one step up on a win and down
            // on a loss (floored at one step, the tutorial's: the game takes a rating of 0 for a player who has not won the tutorial),
            // the coins and a daily-quest victory (while the quest is on) per win. Answers the XP gained.
            public int Score(JToken figures)
            {
                float result = Result;
                int xp = (int?)figures?[result == 1f ? "XpPerVictory" : "XpPerDefeat"] ?? 0, step = (int?)figures?["RatingStep"] ?? 0, rating = Stat("Rating"), reward = result == 1f ? (int?)figures?["Reward"] ?? 0 : 0, coins;
                Me.Statistics["Xp"] = Stat("Xp") + xp;
                Me.Statistics["Rating"] = Math.Max(step, rating + step * (result == 1f ? 1 : result == 0f ? -1 : 0));
                Me.Currencies.TryGetValue("C1", out coins);
                Me.Currencies["C1"] = coins + reward;
                Return("EarnedRating", Stat("Rating") - rating); Return("Reward", reward);
                var counters = Obj("DailyCounters");
                counters["DailyQuestVictories"] = ((int?)counters["DailyQuestVictories"] ?? 0) + 1;
                if (result == 1f && ((long?)counters["DailyQuestActivationTime"] ?? 0) <= PlayFabServer.NowMillis()) Set("DailyCounters", counters);
                return xp;
            }
            public void ReturnMatchResult(string guildStat = null, int gained = 0)
            {
                Me.ReadOnlyData.Remove("LastOpponentInfo");
                KeepInGuild(guildStat, gained);
                Return("XP", Stat("Xp")); Return("NewRating", Stat("Rating"));
                Return("DailyCounters", Obj("DailyCounters")); Return("BattleLogData", List("BattleLogData"));
            }
            // A season change ends the season for every player and every guild at once, whoever notices it first (once per season
            // number): each one's rating is kept under the statistic of the last season, the game's "Last season" boards
            void EndSeason(JObject season, string previous)
            {
                int number = (int)season["SeasonNumber"];
                if (PlayFabServer.State.SeasonEnded >= number) return;
                PlayFabServer.State.SeasonEnded = number;
                foreach (var a in PlayFabServer.Accounts.Where(a => a.Statistics.ContainsKey("Rating") && (int?)new Call { Me = a }.Obj("PlayerSeason")["LastSeasonLogin"] < number))
                    a.Statistics[previous] = a.Statistics["Rating"];
                foreach (var id in PlayFabServer.Guilds.Keys.ToList())
                {
                    var g = Guild(id);
                    if (((int?)g["clanData"]["season"] ?? 0) >= number) continue;
                    Stats(g)["Clan" + previous] = g["clanData"]["rating"]; g["clanData"]["season"] = number;
                    SaveGuild(id, g);
                }
            }
            public void ReturnSeason()
            {
                var season = Title("CurrentSeason") as JObject ?? new JObject();
                var playerSeason = Obj("PlayerSeason");
                // a season change reached the player: the season's end, and the player's place among all players by the rating each
                // ended the season with (0 the first), for the end-of-season popup
                if ((int?)playerSeason["LastSeasonLogin"] < (int?)season["SeasonNumber"])
                {
                    string previous = (string)season["PreviousStatisticName"];
                    EndSeason(season, previous);
                    Set("LastSeasonPosition", PlayFabServer.Accounts.Count(a => new Call { Me = a }.Stat(previous) > Stat(previous)));
                }
                playerSeason["LastSeasonLogin"] = season["SeasonNumber"] ?? 0;
                if (playerSeason["LastSeasonPrize"] == null) playerSeason["LastSeasonPrize"] = 0;
                Return("PlayerSeason", Set("PlayerSeason", playerSeason));
                Return("CurrentSeason", season); Return("UpdateSeason", season);
                Return("LastPosition", Get("LastSeasonPosition") ?? 0);
                Return("NewRating", Stat("Rating")); Return("PreviousRating", Stat((string)season["PreviousStatisticName"])); Return("LegendPoints", Stat("LegendPoints"));
            }
        }

        static JToken Title(string key) { string s; return PlayFabServer.TitleData.TryGetValue(key, out s) ? JToken.Parse(s) : null; }

        static readonly Action<Call> Nothing = c => { };
        static readonly Action<Call> NoItems = c => c.Items(new ItemInstance[0]);

        static readonly Dictionary<string, Action<Call>> Functions = new Dictionary<string, Action<Call>>
        {
            // start-up and refresh
            ["onUserConnected"] = c =>
            {
                c.Return("ServerTime", PlayFabServer.NowMillis()); c.Return("DailyCounters", c.Obj("DailyCounters")); c.Return("SGDData", c.MyGuild());
                c.Return("userConsecutiveLogins", c.Progress("userConsecutiveLogins", n => n));
            },
            ["onRefreshUserData"] = c =>
            {
                c.ReturnGuild();
                c.Return("GuildInvites", c.Obj("GuildInvites"));
                c.Return("UpdateSeason", Title("CurrentSeason"));
                c.Return("AssetBundles", Title("AssetBundlesData"));
            },
            ["onRefreshUserSeasonData"] = c => c.ReturnSeason(),
            ["createPlayerSeason"] = c => c.ReturnSeason(),
            ["onFixGuildNameData"] = c => { c.ChangeMyGuild(g => { var m = c.Member(g, c.Me.PlayFabId); if (m != null) m["name"] = c.Me.DisplayName; }); c.ReturnSeason(); },
            ["updatePlayerLastMessageRead"] = c => c.Set("LastMessageReadTime", PlayFabServer.NowMillis()),
            ["onSetPromotion"] = c =>
            {
                var list = c.Obj("UserPromotions");
                var promos = (JArray)list["promotionsData"] ?? new JArray();
                if (!promos.Any(p => (string)p["promotionId"] == c.Str("PromotionId"))) promos.Add(JObject.FromObject(new { redeemed = false, promotionId = c.Str("PromotionId") }));
                list["promotionsData"] = promos;
                c.Return("UserPromotions", c.Set("UserPromotions", list));
            },

            // decks, cosmetics, cards
            ["grantStarterDeck"] = c =>
            {
                var granted = PlayFabServer.FindItem("StarterDeck") == null ? new List<ItemInstance>() : PlayFabServer.Grant(c.Me, "StarterDeck").Skip(1).ToList();
                c.Return("Cards", new JArray(granted.Where(i => i.ItemClass == "Card" || i.ItemClass == "Hero").Select(i => i.ItemId)));
                c.Return("Cosmetics", new JArray(granted.Where(i => i.ItemClass == "Cosmetic").Select(i => i.ItemId)));
            },
            ["grantAllCardItems"] = c => { foreach (var i in PlayFabServer.Catalog.Where(i => i.ItemClass == "Card")) PlayFabServer.Grant(c.Me, i.ItemId); },
            ["grantAllHeroItems"] = c => { foreach (var i in PlayFabServer.Catalog.Where(i => i.ItemClass == "Hero")) PlayFabServer.Grant(c.Me, i.ItemId); },
            ["updatePlayerDecks"] = c =>
            {
                if (string.IsNullOrEmpty(c.Str("deck"))) return;
                var deck = JObject.Parse(c.Str("deck"));
                var decks = new JArray(c.List("PlayerDecks").Where(d => (string)d["Id"] != (string)deck["Id"])) { deck };
                c.Set("PlayerDecks", decks);
            },
            ["deletePlayerDeck"] = c =>
            {
                var decks = c.List("PlayerDecks");
                var keep = new JArray(decks.Where(d => (string)d["Id"] != c.Str("id")));
                c.Set("PlayerDecks", keep);
                c.Return("Result", keep.Count < decks.Count);
            },
            ["validatePlayerDeck"] = c => c.Return("Success", true),
            ["updateCurrentDeck"] = c =>
            {
                c.Me.UserData["CurrentDeck"] = c.Str("deckId");
                c.Set("CosmeticData", JObject.FromObject(new { currentBadge = c.Str("badgeId"), currentCardback = c.Str("cardbackId"), currentWarcry = c.Str("warcryId") }));
            },
            ["changeCosmetics"] = c => c.Return("CosmeticData", c.Set("CosmeticData", JObject.FromObject(new { currentBadge = c.Str("Badge"), currentCardback = c.Str("Cardback"), currentWarcry = c.Str("Warcry") }))),
            ["sellCard"] = c =>
            {
                // each card sold pays the gems (C2) of its rarity in the title data's cardSellValue
                var values = Title("cardSellValue") as JArray ?? new JArray();
                int amount = 0;
                foreach (var sold in (JObject)c.Arg("CardsToSell") ?? new JObject())
                {
                    var item = c.Me.Inventory.Find(i => i.ItemId == sold.Key);
                    if (item == null) continue;
                    int count = Math.Min((int)sold.Value, item.RemainingUses ?? 1);
                    item.RemainingUses -= count;
                    if (item.RemainingUses <= 0) c.Me.Inventory.Remove(item);
                    int rarity = PlayFabServer.FindItem(sold.Key)?.Rarity ?? 0;
                    amount += count * (rarity < values.Count ? (int)values[rarity] : 0);
                }
                int gems;
                c.Me.Currencies.TryGetValue("C2", out gems);
                c.Me.Currencies["C2"] = gems + amount;
                c.Return("Amount", amount);
            },
            ["onDeckPurchased"] = NoItems,
            ["UnlockCrateContainer"] = c => c.Items(PlayFabServer.Unlock(c.Me, c.Str("instanceId"))),

            // rewards: each grants the contents of a catalog item (the prize table): LoginBonusCrate, DailyQuestCrate, ...
            ["OnGetLoginBonus"] = c =>
            {
                var counters = c.Obj("DailyCounters");
                counters["LoginBonusLastCollect"] = PlayFabServer.NowMillis() + 86400000L;   // the client reads it as when the next bonus is ready
                c.Return("DailyCounters", c.Set("DailyCounters", counters));
                c.Prize("LoginBonusCrate");
            },
            ["OnGetDailyQuest"] = c =>
            {
                var counters = c.Obj("DailyCounters");
                counters["DailyQuestVictories"] = 0;
                counters["DailyQuestActivationTime"] = PlayFabServer.NowMillis() + 86400000L;   // the next quest starts in a day
                c.Return("DailyCounters", c.Set("DailyCounters", counters));
                c.Prize("DailyQuestCrate");
            },
            ["claimSeasonPrize"] = c =>
            {
                var season = c.Obj("PlayerSeason");
                season["LastSeasonPrize"] = season["LastSeasonLogin"] ?? 0;
                c.Return("PlayerSeason", c.Set("PlayerSeason", season));
                c.Prize("SeasonCrate");
            },
            ["claimPromoPrize"] = c =>
            {
                var list = c.Obj("UserPromotions");
                foreach (var p in ((JArray)list["promotionsData"] ?? new JArray()).Where(p => (string)p["promotionId"] == c.Str("id"))) p["redeemed"] = true;
                c.Return("UserPromotions", c.Set("UserPromotions", list));
                var promo = (Title("Promotions") as JArray ?? new JArray()).FirstOrDefault(p => (string)p["promotionId"] == c.Str("id"));
                c.Prize(promo == null ? null : (string)promo["prizeId"]);
            },
            ["claimAchievement"] = c =>
            {
                var list = c.List("AchievementsData");
                var claimed = list.OfType<JObject>().FirstOrDefault(a => (string)a["id"] == c.Str("achievement"));
                if (claimed == null) list.Add(claimed = new JObject { ["id"] = c.Str("achievement") });
                claimed["rank"] = c.Int("rank") + 1;
                c.Set("AchievementsData", list);
                c.Prize("AchievementCrate");
            },
            // a coupon code is a catalog item of class Coupon, granted once per player (RedeemedCoupons); any other code, or a second
            // redemption, answers CustomError.ErrorItemsNotGranted (60)
            ["redeemCoupon"] = c =>
            {
                var coupon = PlayFabServer.FindItem(c.Str("CouponCode") ?? "");
                var redeemed = c.List("RedeemedCoupons");
                if (coupon == null || coupon.ItemClass != "Coupon" || redeemed.Any(r => (string)r == coupon.ItemId)) { c.Return("Error", 60); return; }
                redeemed.Add(coupon.ItemId);
                c.Set("RedeemedCoupons", redeemed);
                c.Prize(coupon.ItemId);
            },
            ["claimNewLevel"] = c => { c.Set("LevelData", new JObject { ["currentLevel"] = c.Int("id") }); c.Prize("LevelUpCrate"); },
            ["claimArenaPrize"] = c =>
            {
                var run = c.Obj("ActiveEvent");
                c.Set("ActiveEvent", new JObject());
                c.Return("WinCount", run["CurrentStage"] ?? 0);
                c.Return("ArenaMaxWins", c.Stat("ArenaMaxWins")); c.Return("ArenaRuns", c.Stat("ArenaRuns"));
                c.Items(c.OpenCrates(run["PrizeArray"] as JArray));
            },
            ["claimGuildArenaPrize"] = c =>
            {
                var claimed = c.List("ClaimedGuildPrizes");
                var rewards = c.Guild(c.GuildId)?["clanData"]?["eventRewards"] as JObject;
                var granted = new List<ItemInstance>();
                if (rewards != null) foreach (var r in rewards.Properties()) if (!claimed.Any(id => (string)id == r.Name))
                {
                    claimed.Add(r.Name);
                    granted.AddRange(c.OpenCrates(r.Value["RewardArray"] as JArray));
                }
                c.Set("ClaimedGuildPrizes", claimed);
                c.Items(granted);
            },
            ["claimRefundTickets"] = c =>
            {
                int tickets;
                c.Me.Currencies.TryGetValue("C3", out tickets);
                c.Me.Currencies["C3"] = tickets + ((int?)c.Obj("ActiveEvent")["AmountPaid"] ?? 0);
                c.Set("ActiveEvent", new JObject());
            },

            // matches
            ["onMatchStarted"] = c =>
            {
                var info = c.Arg("matchInfo") as JObject ?? new JObject();
                c.Set("LastOpponentInfo", JObject.FromObject(new
                {
                    OpponentId = (string)info["opponentId"], MatchType = (string)info["matchType"], OpponentName = (string)info["opponentName"],
                    PlayerHeroId = (string)info["playerHeroId"], OpponentHeroId = (string)info["opponentHeroId"], Result = 0,
                    Season = (int?)Title("CurrentSeason")?["SeasonNumber"] ?? 0
                }));
            },
            ["saveMatchWinner"] = c =>
            {
                var last = c.Obj("LastOpponentInfo");
                if (last.HasValues && c.Arg("matchWon") != null) { last["Result"] = c.Arg("matchWon"); c.Set("LastOpponentInfo", last); }
                c.Return("Result", true);
            },
            // each match type's figures are the title data's MatchResults entry; an event's, the event's own
            // a ranked result counts for the achievements PlayRank and, a win, WinRank
            ["onRankedMatchFinished"] = c =>
            {
                c.Progress("rankedMatchesPlayed", n => n + 1);
                if (c.Result == 1f) c.Progress("rankedMatchesWon", n => n + 1);
                c.LogMatch(10, c.Score(Title("MatchResults")?["Ranked"])); c.ReturnMatchResult();
            },
            ["onUnrankedMatchFinished"] = c => { c.LogMatch(170, c.Score(Title("MatchResults")?["Unranked"])); c.ReturnMatchResult(); },
            ["onCampaignMatchFinished"] = c => { c.Score(Title("MatchResults")?["Campaign"]); c.ReturnMatchResult(); },
            ["onPracticeMatchFinished"] = c => { c.LogMatch(90, c.Score(Title("MatchResults")?["Practice"])); c.ReturnMatchResult(); },
            ["onEventMatchFinished"] = c =>
            {
                // a win moves the run a stage on, a loss takes a chance; with none left the run ends with the prize of the
                // last of the event's prizesData that its stage reached, else the first (as PlayEventUI highlights it)
                var e = c.Obj("ActiveEvent");
                if (c.Result == 1f) e["CurrentStage"] = ((int?)e["CurrentStage"] ?? 0) + 1;
                else e["AttemptsLeft"] = ((int?)e["AttemptsLeft"] ?? 0) - 1;
                if ((int?)e["AttemptsLeft"] <= 0)
                {
                    var prizes = Title((string)e["TimedEventID"] ?? "")?["prizesData"] as JArray ?? new JArray();
                    var prize = prizes.LastOrDefault(p => (int)p["StagePrize"] <= (int?)e["CurrentStage"]) ?? prizes.FirstOrDefault();
                    e["EventCompletedFlag"] = true;
                    e["PrizeArray"] = prize == null ? new JArray() : JArray.FromObject(new[] { new { CrateId = (string)prize["PrizeData"]["CatalogItem"], PrizeQty = 1 } });
                }
                c.Set("ActiveEvent", e);
                if (c.Result == 1f) c.Progress("maxEventVictories", n => Math.Max(n, (int)e["CurrentStage"]));   // the best run's wins (Events)
                // a win gains the event's EventRatingPerVictory: the player's EventRating and the guild's statistic of the event
                var figures = Title((string)e["TimedEventID"] ?? "");
                int gained = c.Result == 1f ? (int?)figures?["EventRatingPerVictory"] ?? 0 : 0;
                c.Me.Statistics["EventRating"] = c.Stat("EventRating") + gained;
                c.Score(figures); c.ReturnMatchResult((string)figures?["EventStatName"], gained);
                c.Return("attempts", e["AttemptsLeft"] ?? 0); c.Return("CurrentStage", e["CurrentStage"] ?? 0);
                c.Return("EventCompleted", e["EventCompletedFlag"] ?? false); c.Return("Prize", e["PrizeArray"]);
                c.Return("PrizeQty", e["PrizeQty"] ?? 0); c.Return("GainedEventRating", gained);
            },
            ["onMatchCancelled"] = c => c.Me.ReadOnlyData.Remove("LastOpponentInfo"),
            ["onMatchCancelledByEnemy"] = Nothing,
            // the tutorial won: the rating and experience that PlayerDataManager.SaveMatchResult also sets locally
            ["onTutorialFinished"] = c =>
            {
                c.Me.Statistics["Rating"] = Math.Max(c.Stat("Rating"), 30);
                c.Me.Statistics["Xp"] = Math.Max(c.Stat("Xp"), 90);
            },
            // a won event match: a point for the player's faction in the event's faction values (Firebase)
            ["onRecordFactionPoints"] = c =>
            {
                var e = c.Obj("ActiveEvent");
                string path = "factions/" + e["TimedEventID"] + "/" + ((int?)e["Faction"] ?? 0);
                FirebaseServer.Set(path, ((int?)FirebaseServer.Get(path) ?? 0) + 1);
            },
            ["saveMatchRecording"] = c =>
            {
                if (c.Str("recordName") != null && c.Arg("battleRecord") != null)
                    PlayFabServer.Recordings[c.Me.PlayFabId + "/" + c.Str("recordName")] = c.Arg("battleRecord").ToString(Newtonsoft.Json.Formatting.None);
            },
            ["recoverMatchRecording"] = c =>
            {
                string record;
                PlayFabServer.Recordings.TryGetValue((c.Str("playerId") ?? c.Me.PlayFabId) + "/" + c.Str("recordName"), out record);
                c.Return("Recording", record == null ? null : JToken.Parse(record));
            },

            // timed events: the player's ActiveEvent record
            ["payEventEntrance"] = c =>
            {
                int paid = ((int?)Title(c.Str("TimedEventId") ?? "")?["CostInGems"] ?? 0) * Math.Max(1, c.Int("Multiplier"));
                int tickets;
                c.Me.Currencies.TryGetValue("C3", out tickets);
                if (tickets < paid) throw new PlayFabRefusal(PlayFabErrorCode.InsufficientFunds, "Insufficient funds");
                c.Me.Currencies["C3"] = tickets - paid;
                c.Set("ActiveEvent", JObject.FromObject(new { TimedEventID = c.Str("TimedEventId"), AmountPaid = paid, SelectableHeroes = c.Arg("DeckIds"),
                    AttemptsLeft = (int?)Title(c.Str("TimedEventId") ?? "")?["InitialChances"] ?? 0, CurrentStage = 0, PlayerHeroId = "", PlayerDeckId = "" }));
                c.ReturnEvent();
            },
            ["selectEventHero"] = c =>
            {
                var e = c.Obj("ActiveEvent");
                e["PlayerHeroId"] = c.Str("HeroId"); e["SelectableDecks"] = c.Arg("DeckIds"); e["Faction"] = c.Int("Faction");
                c.Set("ActiveEvent", e); c.ReturnEvent();
            },
            ["selectEventDeck"] = c => { var e = c.Obj("ActiveEvent"); e["PlayerDeckId"] = c.Str("DeckId"); c.Set("ActiveEvent", e); c.ReturnEvent(); },
            ["resetPlayerEventData"] = c => { c.Set("ActiveEvent", new JObject()); c.ReturnEvent(); },
            ["resolveEventStagePrize"] = c => c.ReturnEvent(),
            ["checkGuildArenaPrize"] = c => c.ReturnGuild(),

            // guilds
            ["createGuild"] = c =>
            {
                var id = PlayFabServer.NewId();
                c.SaveGuild(id, JObject.FromObject(new
                {
                    membersData = new { members = new object[0] },
                    clanData = new { name = c.Str("SgdName"), description = c.Str("SgdDescription"), accesibility = c.Int("Type"), badgeId = c.Int("SgdBadge"), region = c.Int("SgdRegion"), associatedId = c.Me.PlayFabId, rating = 0, announcement = "" }
                }));
                c.Join(id, 0);
                int coins;
                c.Me.Currencies.TryGetValue("C1", out coins);
                c.Me.Currencies["C1"] = coins - 100;   // the price the client takes off its own count
            },
            ["joinGuild"] = c => { c.Join(c.Str("SGDID"), 10); c.Return("GuildInvites", c.Obj("GuildInvites")); },
            ["leaveGuild"] = c => c.Leave(c.Me),
            ["kickMember"] = c =>
            {
                var target = PlayFabServer.Find(a => a.PlayFabId == c.Str("AccountId"));
                if (target != null) c.Leave(target);
                c.ReturnGuild();
            },
            ["askForGuildLeader"] = c => c.ChangeMyGuild(c.MakeMeLeader),
            ["changeGuildLeader"] = c => c.ChangeMyGuild(c.MakeMeLeader),
            ["changePlayerRole"] = c => c.ChangeMyGuild(g => { var m = c.Member(g, c.Str("TargetPlayFabId")); if (m != null) m["position"] = c.Int("NewRole"); }),
            ["changeGuildData"] = c => c.ChangeMyGuild(g =>
            {
                // the client sends "" or -1 for what it leaves as it is
                var d = (JObject)g["clanData"];
                if (!string.IsNullOrEmpty(c.Str("SGDAnnouncement"))) d["announcement"] = c.Str("SGDAnnouncement");
                if (!string.IsNullOrEmpty(c.Str("SGDDescription"))) d["description"] = c.Str("SGDDescription");
                if (c.Int("SGDBadge") >= 0) d["badgeId"] = c.Int("SGDBadge");
                if (c.Int("SGDRegion") >= 0) d["region"] = c.Int("SGDRegion");
                if (c.Int("TypeGuild") >= 0) d["accesibility"] = c.Int("TypeGuild");
            }),
            ["onCheckOtherGuild"] = c => c.Return("SGDData", c.Guild(c.Str("SGDID"))),
            ["invitePlayerToGuild"] = c =>
            {
                var g = c.Guild(c.GuildId);
                var target = PlayFabServer.Find(a => a.PlayFabId == c.Str("AccountId"));
                if (g == null || target == null) return;
                var d = g["clanData"];
                var invite = JObject.FromObject(new
                {
                    guildID = c.GuildId, associatedId = (string)d["associatedId"], name = (string)d["name"], badgeId = (int?)d["badgeId"] ?? 0,
                    description = (string)d["description"], region = (int?)d["region"] ?? 0, spots = 0, creationTime = PlayFabServer.NowMillis()
                });
                var other = new Call { Me = target };
                var invites = other.Obj("GuildInvites");
                invites["invites"] = new JArray(((JArray)invites["invites"] ?? new JArray()).Where(i => (string)i["guildID"] != c.GuildId)) { invite };
                other.Set("GuildInvites", invites);
            },
            ["cancelInvite"] = c =>
            {
                var invites = c.Obj("GuildInvites");
                invites["invites"] = new JArray(((JArray)invites["invites"] ?? new JArray()).Where(i => (string)i["guildID"] != c.Str("ClanId")));
                c.Return("GuildInvites", c.Set("GuildInvites", invites));
            },
            ["changeAcceptInvites"] = c =>
            {
                c.Me.Tags.Remove("NotInv");
                if (c.Arg("AcceptInvites") != null && !(bool)c.Arg("AcceptInvites")) c.Me.Tags.Add("NotInv");
            },
            // a rally is kept as a lodge message in the guild's inbox for a week
            ["onSendRally"] = c => c.ChangeMyGuild(g =>
            {
                var messages = g["clanData"]["lodgeMessages"] as JArray ?? new JArray();
                long now = PlayFabServer.NowMillis();
                messages.Add(JObject.FromObject(new { origin = 1, id = PlayFabServer.NewId(), titleEN = c.Str("Title"), messageEN = c.Str("MessageContainer"), createdDate = now, expireDate = now + 7L * 24 * 3600 * 1000 }));
                g["clanData"]["lodgeMessages"] = messages;
            }),
            // the client records each line it said in a channel: kept in the Firebase database as the channel's history
            ["onChatMessageSend"] = c => FirebaseServer.Set("chat/" + c.Str("Id") + "/" + PlayFabServer.NewId(), JToken.Parse(c.Str("Message"))),

            // other players
            ["onBlockPlayer"] = c =>
            {
                var blocked = c.List("BlockedPlayers");
                if (!blocked.Any(b => (string)b == c.Str("AccountId"))) blocked.Add(c.Str("AccountId"));
                c.Return("BlockedPlayers", c.Set("BlockedPlayers", blocked));
            },
            // each report is kept on the server (server.json: PlayFab.Reports), a second one of the same player too
            ["onReportPlayer"] = c => PlayFabServer.State.Reports.Add(new PlayFabReport { ReporterId = c.Me.PlayFabId, PlayerId = c.Str("AccountId"), Date = PlayFabServer.Now() }),
            ["OnGetOtherPlayerData"] = c =>
            {
                var other = PlayFabServer.Find(a => a.PlayFabId == c.Str("otherPlayFabId"));
                if (other == null) return;
                var o = new Call { Me = other };
                // rankedWon: the won ranked matches of the player's battle log; achievementsData: each claimed achievement's rank by id
                c.Return("Data", JObject.FromObject(new
                {
                    playerId = other.PlayFabId, playerName = other.DisplayName, ladderRating = o.Stat("Rating"), xp = o.Stat("Xp"),
                    rankedWon = o.List("BattleLogData").Count(m => (int?)m["matchType"] == 10 && (bool?)m["matchWin"] == true),
                    level = (int?)o.Obj("LevelData")["currentLevel"] ?? 1, lastLoginTime = other.LastLogin.HasValue ? new DateTimeOffset(other.LastLogin.Value).ToUnixTimeMilliseconds() : 0,
                    legendaryPoints = o.Stat("LegendPoints"), guildName = (string)o.Obj("GuildData")["guildName"], guildBadge = (int?)o.Guild(o.GuildId)?["clanData"]["badgeId"] ?? 0,
                    cosmeticData = o.Get("CosmeticData"), achievementsData = new JObject(o.List("AchievementsData").Select(a => new JProperty((string)a["id"], a["rank"]))),
                    acceptInvites = !other.Tags.Contains("NotInv")
                }));
            },
        };

        public static ExecuteCloudScriptResult Run(PlayFabAccount me, ExecuteCloudScriptRequest request)
        {
            var result = new ExecuteCloudScriptResult { Logs = new List<LogStatement>() };
            Action<Call> function;
            if (request.FunctionName == null || !Functions.TryGetValue(request.FunctionName, out function))
            {
                result.Error = new ScriptExecutionError { Error = "CloudScriptNotFound", Message = "No function named " + request.FunctionName + " was found to execute", StackTrace = "" };
                return result;
            }
            var parameter = request.FunctionParameter == null ? null : JToken.FromObject(request.FunctionParameter, Newtonsoft.Json.JsonSerializer.Create(JsonWrapper.Settings));
            var call = new Call { Me = me, Args = parameter is JObject p && p["param"] != null ? p["param"] : parameter };
            function(call);
            result.FunctionResult = JsonWrapper.FromToken(call.Out);
            return result;
        }

        // The title's rule on each login, before the account's LastLogin moves on to now: userConsecutiveLogins counts the
        // days in a row (UTC) with a login.
        public static void LoggedIn(PlayFabAccount me)
        {
            int days = me.LastLogin.HasValue ? (PlayFabServer.Now().Date - me.LastLogin.Value.Date).Days : 1;
            new Call { Me = me }.Progress("userConsecutiveLogins", n => days == 0 ? Math.Max(n, 1) : days == 1 ? n + 1 : 1);
        }
    }
}
