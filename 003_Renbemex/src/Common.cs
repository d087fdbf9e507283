/*
 * Holds shared constants, the chat protocol's message, login and error codes, UI filter and sort
 * enums, and static helpers. The helpers convert between second counts and DateTime and build
 * resource paths for card and rune images. They also derive a three-character key from a GS id,
 * check or replace characters that a UIFont has no glyph for, fill $n placeholders in localized
 * templates and format second counts as clock text. No helper keeps state beyond the fixed
 * character tables.
 */
using System;


using UnityEngine;


#region Common Value
public class Common
{
    public const string Status = "status";
    public const string Message = "message";
    public const string PatchFileExtension = ".patch";

    /// <summary>
    /// Values 100 to 108 arrive in channel messages and are switched on in
    /// ChatCenter.OnServerToChannel. Values 200 to 202 arrive in targeted messages and are handled
    /// in OnServerToTarget, which also handles 100 and 101.
    /// </summary>
    public enum ChatMessageType
    {
        ChatMessageType_System = 100,
        ChatMessageType_Channel = 101,
        ChatMessageType_BossStartNotice = 102,     //boss公告
        ChatMessageType_BossComingNotice = 103,    //boss到来公告
        ChatMessageType_BossHpNotice = 104,        //boss血量通知
        ChatMessageType_BossAwardNotice = 105,     //boss奖励公告
        ChatMessageType_LegionChannelMsg = 106,    //军团消息
        ChatMessageType_LegionBattleEnd = 107,     //军团战战斗结束
        ChatMessageType_CheckInLegionBattleEnding = 108, //军团战签到已经结束
        ChatMessageType_LegionChannelSystemMsg = 200,
        ChatMessageType_AllChannelSystemMsg=201,
        ChatMessageType_LegionBattleMsg = 202,    //军团战人员变化信息
    };

    /// <summary>
    /// Only ChatLoginCode_Sucess completes a login in ChatCenter.OnLoginAck; any other value is
    /// treated as a failure.
    /// </summary>
    public enum ChatLoginCode
    {
        ChatLoginCode_Sucess = 1,
        ChatLoginCode_FailureKey=2,
        ChatLoginCode_ID_NULL = 3,
        ChatLoginCode_NickName_NULL = 4
    };

    /// <summary>
    /// Codes carried by a return message and read in ChatCenter.OnReturnCode.
    /// </summary>
    public enum ChatErrorType
    {
        ChatErrorType_Login_Again = 1,
        ChatErrorType_NO_Login = 2,
        ChatErrorType_Target_OffLine = 3,
    };


    public const float m_UpdateUserInfoTime = 300.0f;
    public const float m_UpdatePlayGroundState = 150.0f;

    /// <summary>
    /// Seconds of real time between heartbeat checks in ChatCenter.Update; a heartbeat still
    /// unanswered after one interval triggers a reconnect.
    /// </summary>
    public const float m_ChatHeartInterval = 5;

    public const string m_ChatKey = "serverkey";

    public const int Card_Level_Max = 15;       // 卡牌等级上限

    /// <summary>
    /// Upper bound on ChatCenter's stored lines; AddChat drops the oldest lines beyond it.
    /// </summary>
    public const int CHAT_MAX_KEEP = 100;   //最大缓存量

    public const int Elite_Star = 4;

    public const int CardLevel_Warn = 5;

    public const int RuneLevel_Warn = 4;

    //播放器年龄键值
    public const string m_strGameAgeKey = "gameAge";
    public const string m_strLoginedGame = "loginedGame";
    public const string m_strInstallGame = "InstallGame";

    public enum UICardRace
    {
        AllRace,
        KingdomRace,
        ForestRace,
        SavageRace,
        HellRace
    }
    public enum UICardSortType
    {
        OrderByGetTime,
        OrderByAttackUp,
        OrderByAttackDown,
        OrderByHpUp,
        OrderByHpDown,
        OrderByCostUp,
        OrderByCostDown,
        OrderByLevelUp,
        OrderByLevelDown
    }
    
    /// <summary>
    /// The e-prefixed names are aliases with the same values, so eStar3, TherrStar and 3 are equal.
    /// </summary>
    public enum UIStar
    {
        AllStar = 0,
        OneStar,
        TwoStar,
        TherrStar,
        FourStar,
        FiveStar,
        eAll = AllStar,         // SelectInterface's names
        eStar1 = OneStar,
        eStar2 = TwoStar,
        eStar3 = TherrStar,
        eStar4 = FourStar,
        eStar5 = FiveStar
    }

    public enum UIRuneProperty
    {
        AllProperty = 0,
        SoilProperty,
        WaterProperty,
        WindProperty,
        FireProperty
    }
    /// <summary>The rune element picker's entries, valued as UIRuneProperty (w_qua is 2, wi_qua 3, as the labels read them).</summary>
    public enum UICardProperty
    {
        PropertyALL,
        PropertyEath,
        PropertyWind,
        PropertyWater,
        PropertyFire
    }
    public enum UIRuneSortType
    {
        OrderByGetTime,
        OrderByLevelUp,
        OrderByLevelDown,
        OrderByStarUp,
        OrderByStarDown
    }

    public const string m_mysticMazeMapID = "100";


    public const string DefaultGS_ID = "1004712903";

    /// <summary>
    /// Current UTC time in whole seconds: subtracts a fixed tick count from now, divides by
    /// 10,000,000 ticks per second and truncates to int.
    /// </summary>
    public static int Epoch
    {
        get
        {
            return (int)((DateTime.Now.ToUniversalTime().Ticks - 621355968000000000) / 10000000);
        }
    }

    static char[] szCharIndex = { 'a', 'b', 'c', 'd', 'e', 'f', 'g', 'h', 'i', 'j', 'k', 'l', 'm', 'n', 'o', 'p', 'q', 
        'r', 's', 't', 'u', 'v', 'w', 'x', 'y', 'z', '1', '2', '3', '4', '5', '6', '7', '8', '9' };

    static char[] szRuChars = { 'А', 'а', 'Е', 'е', 'Ё', 'ё', 'И', 'и', 'Й','й','О','о','У','у','Ы','ы','Э', 'э', 'Ю', 'ю', 'Я', 'я',
                         'Б', 'б', 'В', 'в', 'Г', 'г', 'Д', 'д', 'Ж', 'ж', 'З', 'з', 'К', 'к', 'Л', 'л', 'М', 'м', 'Н', 'н', 'П', 'п', 
                         'Р', 'р', 'С', 'с', 'Т', 'т', 'Ф', 'ф', 'Х', 'х', 'Ц', 'ц', 'Ч', 'ч', 'Ш', 'ш', 'Щ', 'щ', 'Ъ', 'ъ', 'Ь', 'ь'};

    /// <summary>
    /// Turns a string of seconds into ticks by appending seven zeros, which multiplies by
    /// 10,000,000: "60" becomes 600,000,000 ticks, one minute after 1970-01-01. The start date has
    /// an unspecified kind, which ToLocalTime treats as UTC before converting to local time. A
    /// non-numeric string makes long.Parse throw.
    /// </summary>
    public static DateTime GetTime(string timeStamp)
    {
        DateTime dtStart = new DateTime(1970, 1, 1);
        long lTime = long.Parse(timeStamp + "0000000");
        TimeSpan toNow = new TimeSpan(lTime);        
        return dtStart.Add(toNow).ToLocalTime();
    }


    #region TimeConvert
    //将时间换算成绝对时间（2012-12-23 07:10:10 进行换算）
    public static int ConvertDateTimeInt(System.DateTime time)
    {
        // Subtracts 1970-01-01 directly, with no time zone conversion, so the result depends on
        // the kind of time passed in; the int cast drops fractional seconds.
        int intResult = 0;
        System.DateTime startTime;
        startTime = new DateTime(1970, 1, 1);
        intResult = (int)(time - startTime).TotalSeconds;
        return intResult;
    } 
    #endregion

    public static string GetCardHeadPath(string cardID)
    {
        return GetCardHeadPath(cardID, "0");
    }

    /// <summary>
    /// Only card id 0 gets a sex suffix: ("0", "1") gives Imgs/Cards/Heads/img_photoCard_0_1, while
    /// any other id returns the path without it.
    /// </summary>
    public static string GetCardHeadPath(string cardID, string sex)
    {
        string imgPath = "Imgs/Cards/Heads/img_photoCard_" + cardID;
        if (cardID.Equals("0"))
        {
            return imgPath + "_" + sex;
        }
        else
        {
            return imgPath;
        }
    }

    public static string GetCardImgPath(string cardID)
    {
        
        return "Imgs/Cards/Img/img_maxCard_" + cardID;
    }

    /// <summary>
    /// Shaded rune image; GetRuneIconPath below gives the noshade path for the same id.
    /// </summary>
    public static string GetRuneImgPath(string runeID)
    {
        return "Imgs/Runes/shade/rune_" + runeID;
    }

    public static string GetRuneIconPath(string runeID)
    {
        return "Imgs/Runes/noshade/rune_" + runeID;
    }


    /// <summary>
    /// Returns an empty key for DefaultGS_ID. Otherwise it reads the last four characters as a
    /// number and writes it in base 35 with szCharIndex, as three digits with the most significant
    /// first. For 12345, t is 2345: 2345/35/35 is 1 (b), 2345/35%35 is 32 (7) and 2345%35 is 0 (a),
    /// giving b7a. Even 9999 gives a first index of only 8, so three digits always suffice.
    /// </summary>
    public static string GenerateGSKey(string gsID)
    {
        if (gsID == DefaultGS_ID)
        {
            return string.Empty;
        }

        string sz = gsID;


        if (gsID.Length > 4)
        {
            sz = gsID.Substring(gsID.Length - 4);
        }

        int t = int.Parse(sz);
        int m = szCharIndex.Length;
        

        string res = szCharIndex[t / m / m].ToString();
        res += szCharIndex[t / m % m].ToString();
        res += szCharIndex[t % m].ToString();
        return res;
    }

    /// <summary>
    /// Linear scan over szRuChars; only the exact characters listed there match.
    /// </summary>
    public static bool IsRuChar(char c)
    {
        foreach (char rc in szRuChars)
        {
            if (rc == c)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Replaces each $ followed by a single digit d with paramList[d]. Only one digit is read, so
    /// $10 becomes paramList[1] followed by 0. A $ before a non-digit or an index past the list
    /// stays as is, and a trailing $ ends the scan. next moves past the inserted text, so a $
    /// inside a parameter is not expanded again. "$0 got $1" with [A, B] gives "A got B".
    /// </summary>
    public static string FillString(string fill, string[] paramList)
    {
        int pos = 0;
        int next = 0;
        while (true)
        {
            pos = fill.IndexOf('$', next);
            if (pos < 0 ||
                pos + 1 >= fill.Length)
            {
                break;
            }

            int t;
            if (!int.TryParse(fill[pos + 1].ToString(), out t) || t >= paramList.Length)
            {
                next = pos + 2;
                continue;
            }
            fill = fill.Substring(0, pos) + paramList[t] + fill.Substring(pos + 2);
            next = pos + paramList[t].Length;
        }

        return fill;
    }

    //不考虑空格
    public static bool CheckStringIllegal(string name, UIFont font)
    {
        return CheckStringIllegal(name, font, false);
    }
    /// <summary>
    /// Returns true when every character has a glyph in the font's bmFont or is whitespace while
    /// allowWhiteSpace is set; null or empty names also return true. It returns false at the first
    /// whitespace when allowWhiteSpace is off, or at the first character without a glyph.
    /// </summary>
    public static bool CheckStringIllegal(string name, UIFont font, bool allowWhiteSpace)
    {
        if (string.IsNullOrEmpty(name))
        {
            return true;
        }

        for (int i = 0; i < name.Length; ++i)
        {
            char c = name[i];
            BMGlyph bg = font.bmFont.GetGlyph((int)c);

            //空白文字判断
            if (char.IsWhiteSpace(c))
            {
                if (allowWhiteSpace)
                {
                    continue;
                }
                else
                {
                    return false;
                }
            }

            //非法文字判断
            if (bg == null)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Keeps whitespace and characters that have a glyph, and swaps every other character for rep;
    /// null or empty input comes back unchanged.
    /// </summary>
    public static string ReplaceIllegalChar(string name, char rep, UIFont font)
    {
        if (string.IsNullOrEmpty(name))
        {
            return name;
        }

        string res = string.Empty;

        for (int i = 0; i < name.Length; ++i)
        {
            char c = name[i];
            BMGlyph bg = font.bmFont.GetGlyph((int)c);

            if (bg == null &&
                !char.IsWhiteSpace(c))
            {
                res += rep;
            }
            else
            {
                res += c;
            }
        }

        return res;
    }

    public static string SecondToStrTime(int seconds)
    {
        return SecondToStrTime(seconds, "HH:mm:ss");
    }

    /// <summary>
    /// Negative counts become 0. The seconds are added to DateTime zero and formatted, so with HH
    /// the hours wrap each day: 90000 seconds (25 hours) gives 01:00:00.
    /// </summary>
    public static string SecondToStrTime(int seconds, string format)
    {
        if (seconds < 0)
        {
            seconds = 0;
        }

        DateTime time = new DateTime(0);
        time = time.AddSeconds(seconds);
        return time.ToString(format);        
    }
}
#endregion
