/*
 * Queues reward entries as underscore-separated strings and later turns each one into its own
 * slider message box. Callers add any number of entries with AddBonus and then call Show once; the
 * shorter Show overloads use the low message-box layer. The first field of an entry picks the box
 * template and the fields it fills. The remaining fields are amounts or IDs. When nothing is
 * queued, the caller's callback is invoked at once with 1; otherwise it is handed to the box
 * created once the queue has run empty.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BonusShow
{
    /// <summary>
    /// Static, so entries from every caller share one queue until the next Show drains it.
    /// </summary>
    static Queue<string> m_queueBonus = new Queue<string>();
    /// <summary>
    /// The format is Kind_Field1_Field2..., for example "Coins_500" or "CoinsExp_100_20". A kind
    /// with no matching case in Show gets a box with no Init or Set calls.
    /// </summary>
    static public void AddBonus(string bonus)
    {
        m_queueBonus.Enqueue(bonus);
    }

    static public void Show()
    {
        Show(null);
    }

    static public void Show(MessageBox.MessageBoxCallback callback)
    {
        Show(UISystem.Layer.Layer_MessageBox_Low, callback);
    }

    /// <summary>
    /// All boxes of one batch open on the given layer.
    /// </summary>
    static public void Show(UISystem.Layer layerIndex, MessageBox.MessageBoxCallback callback)
    {
        // With nothing queued no box appears, so the callback is called directly with 1 and the
        // caller still continues.
        if (m_queueBonus.Count == 0)
        {
            if (callback != null)
                callback(1);
        }
        else
        {
            // Each iteration declares a new local for the dequeued entry, so each creation
            // callback reads its own string.
            for (; m_queueBonus.Count > 0; )
            {
                string bonus = m_queueBonus.Dequeue();
                UISystem.Instance.CreateMessageBox("CommonWindows/Slider_MsgBox", layerIndex, (GameObject layer) =>
                {
                    Slider_MsgBox box = layer.GetComponent<Slider_MsgBox>();
                    // Index 0 is the kind and later indexes are its values; for example
                    // "CoinsExp_100_20" gives coins "100" and exp "20". Each case reads fixed
                    // indexes, so an entry must carry at least that many fields.
                    string[] bonuses = bonus.Split('_');
                    switch (bonuses[0])
                    {
                        // CoinsExp and MazeCoinsExp use the same coin and exp template and differ
                        // only in the title ID.
                        case "CoinsExp":
                            box.Init("Coin_Exp_Brief");
                            box.Set("SetTitle", "congratulations5");
                            box.Set("SetCoins", bonuses[1]);
                            box.Set("SetExp", bonuses[2]);
                            break;
                        case "MazeCoinsExp":
                            box.Init("Coin_Exp_Brief");
                            box.Set("SetTitle", "congratulations6");
                            box.Set("SetCoins", bonuses[1]);
                            box.Set("SetExp", bonuses[2]);
                            break;
                        case "Coins":
                            box.Init("Coin_Brief");
                            box.Set("SetTitle", "恭喜你获得游戏币");
                            box.Set("SetSprite", "coin.jpg");
                            box.Set("SetDiscp", bonuses[1]);
                            break;
                        // The level-up title has a $0 placeholder that is filled with the user's
                        // current level. bonuses[1] follows the "COST+" prefix, bonuses[2] fills
                        // the first localized phrase, and an optional fourth field fills a second
                        // phrase.
                        case "Lvup":
                            box.Init("Title_Brief");
                            box.Set("SetTitle", "恭喜您升到了$0级");
                            // strParam is reused: it first carries the level for the title, then
                            // each value for a description phrase.
                            string[] strParam = { UserData.Instance.Info.Level.ToString() };

                            box.Set("FillTitle", strParam);
                            box.Set("SetTexture", Common.GetCardHeadPath(UserData.Instance.Info.Avatar, UserData.Instance.Info.Sex.ToString()));
                            string discp = "COST+" + bonuses[1] + ", ";
                            discp += Singleton<LanguageSystem>.Instance.IDTable.GetUIString("英雄血量+$0");
                            strParam[0] = bonuses[2];
                            // FillString runs on the whole accumulated string. For example,
                            // "COST+3, <phrase with $0>" with bonuses[2] = "50" puts 50 where $0
                            // was.
                            discp = Common.FillString(discp, strParam);
                            // The fourth field is optional. Only when it is present is the second
                            // phrase appended. Its $0 is the only placeholder left when the second
                            // FillString runs.
                            if( bonuses.Length >= 4 )
                            {
                            	discp += ", " + Singleton<LanguageSystem>.Instance.IDTable.GetUIString("好友数量上限+$0");
                            	strParam[0] = bonuses[3];
                            	discp = Common.FillString(discp, strParam);
                            }
                            box.Set("SetDiscp", discp);
                            break;
                        // Cards carries an ID and a count, as in "Cards_1001_3". Card and MazeCard
                        // carry only the ID and differ only in their title.
                        case "Cards":
                            {
                                box.Init("Icon_Brief");
                                box.Set("SetTitle", "congratulations1");
                                // A card ID missing from the database still produces a box, with
                                // an empty texture and text and a single star.
                                CardInfo info = Singleton<CardDataBase>.Instance.GetCardForID(bonuses[1]);
                                if (info != null)
                                {
                                    box.Set("SetTexture", Common.GetCardHeadPath(info.CardId));
                                    box.Set("SetDiscp", info.CardName);
                                    box.Set("SetStar", info.Star);
                                }
                                else
                                {
                                    box.Set("SetTexture", string.Empty);
                                    box.Set("SetDiscp", string.Empty);
                                    box.Set("SetStar", 1);
                                }
                                box.Set("SetIconCount", bonuses[2]);
                                break;
                            }
                        case "Card":
                            {
                                box.Init("Icon_Brief");
                                box.Set("SetTitle", "congratulations1");
                                CardInfo info = Singleton<CardDataBase>.Instance.GetCardForID(bonuses[1]);
                                if (info != null)
                                {
                                    box.Set("SetTexture", Common.GetCardHeadPath(info.CardId));
                                    box.Set("SetDiscp", info.CardName);
                                    box.Set("SetStar", info.Star);
                                }
                                else
                                {
                                    box.Set("SetTexture", string.Empty);
                                    box.Set("SetDiscp", string.Empty);
                                    box.Set("SetStar", 1);
                                }
                                break;
                            }
                        case "MazeCard":
                            {
                                box.Init("Icon_Brief");
                                box.Set("SetTitle", "congratulations2");
                                CardInfo info = Singleton<CardDataBase>.Instance.GetCardForID(bonuses[1]);
                                if (info != null)
                                {
                                    box.Set("SetTexture", Common.GetCardHeadPath(info.CardId));
                                    box.Set("SetDiscp", info.CardName);
                                    box.Set("SetStar", info.Star);
                                }
                                else
                                {
                                    box.Set("SetTexture", string.Empty);
                                    box.Set("SetDiscp", string.Empty);
                                    box.Set("SetStar", 1);
                                }
                                break;
                            }
                        // Rune and MazeRune follow the card cases but use the rune database and
                        // the rune image path.
                        case "Rune":
                            {
                                box.Init("Icon_Brief");
                                box.Set("SetTitle", "congratulations3");
                                RuneInfo info = Singleton<RuneDataBase>.Instance.GetRuneForID(bonuses[1]);
                                if (info != null)
                                {
                                    box.Set("SetTexture", Common.GetRuneImgPath(info.RuneId));
                                    box.Set("SetDiscp", info.RuneName);
                                    box.Set("SetStar", info.Star);
                                }
                                else
                                {
                                    box.Set("SetTexture", string.Empty);
                                    box.Set("SetDiscp", string.Empty);
                                    box.Set("SetStar", 1);
                                }
                                break;
                            }
                        case "MazeRune":
                            {
                                box.Init("Icon_Brief");
                                box.Set("SetTitle", "congratulations4");
                                RuneInfo info = Singleton<RuneDataBase>.Instance.GetRuneForID(bonuses[1]);
                                if (info != null)
                                {
                                    box.Set("SetTexture", Common.GetRuneImgPath(info.RuneId));
                                    box.Set("SetDiscp", info.RuneName);
                                    box.Set("SetStar", info.Star);
                                }
                                else
                                {
                                    box.Set("SetTexture", string.Empty);
                                    box.Set("SetDiscp", string.Empty);
                                    box.Set("SetStar", 1);
                                }
                                break;
                            }
                        // Cash, Ticket and Chip each show a localized prefix followed by the
                        // amount in bonuses[1], with a fixed sprite.
                        case "Cash":
                            box.Init("Icon_Brief");
                            box.Set("SetTitle", "congratulations5");
                            box.Set("SetDiscp", Singleton<LanguageSystem>.Instance.IDTable.GetUIString("Award_2") + bonuses[1]);
                            box.Set("SetSprite", "gem.jpg");
                            break;
                        case "Ticket":
                            box.Init("Icon_Brief");
                            box.Set("SetTitle", "congratulations5");
                            box.Set("SetDiscp", Singleton<LanguageSystem>.Instance.IDTable.GetUIString("Award_3") + bonuses[1]);
                            box.Set("SetSprite", "cash.jpg");
                            break;
                        case "Chip":
                            box.Init("Icon_Brief");
                            box.Set("SetTitle", "congratulations5");
                            box.Set("SetDiscp", Singleton<LanguageSystem>.Instance.IDTable.GetUIString("magicChip") + bonuses[1]);
                            box.Set("SetSprite", "icon_piece_large.jpg");
                            break;
                    }
                    //最后一个奖励，设置回调函数
                    if (m_queueBonus.Count == 0)
                        box.SetCallback(callback);
                    });
            }
        }
        // Leaves the shared queue empty for the next batch of AddBonus calls.
        m_queueBonus.Clear();
    }
}
