/*
 * Holds the rune table as raw JSON and as RuneInfo objects indexed by RuneId. The constructor
 * restores the table from PlayerPrefs when a non-empty array was saved there. Refresh fetches it
 * from the server, rebuilds the index, saves it back and runs the queued callbacks. Lookups by ID,
 * name and mask read the index, while GetRuneDataForID scans the raw JSON.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LitJson;


public class RuneDataBase : Singleton<RuneDataBase>
{
    const string m_cstrRuneDatasKey = "AllRunes";

    /// <summary>
    /// True only while m_szRuneDatas holds a loaded table. A refresh clears it until a reply
    /// succeeds.
    /// </summary>
    bool m_bLoaded = false;
    JsonData m_szRuneDatas;
    RuneInfo[] m_RuneInfos;
    /// <summary>
    /// Rebuilt from scratch by InitRuneDatas. RuneIds must be unique, because Dictionary.Add throws
    /// on a repeat.
    /// </summary>
    private Dictionary<string, RuneInfo> m_dictRuneInfos = new Dictionary<string, RuneInfo>();

    private HttpClient.OnResponse m_pfunOnUpdated;

    public RuneDataBase()
    { 
        if (PlayerPrefs.HasKey(m_cstrRuneDatasKey))
        {
            string strAllRunes = PlayerPrefs.GetString(m_cstrRuneDatasKey);
            this.m_szRuneDatas = JsonMapper.ToObject(strAllRunes);
            // An empty or non-array saved value leaves the database unloaded until a Refresh
            // succeeds.
            if (m_szRuneDatas.IsArray && m_szRuneDatas.Count > 0)
            {
                m_bLoaded = true;
                this.InitRuneDatas();
            }
        }
    }

    public bool IsLoaded { get { return m_bLoaded; } }

    public JsonData GetAllRunes()
    {
        return m_szRuneDatas;
    }

    public RuneInfo GetRuneForID(string runeID)
    {
        if (this.m_dictRuneInfos.ContainsKey(runeID))
        {
            return this.m_dictRuneInfos[runeID];
        }

        return null;
    }

    public RuneInfo GetRuneForName(string runeName)
    {
        // Linear scan that returns the first exact, case-sensitive name match.
        foreach(RuneInfo runeInfo in this.m_dictRuneInfos.Values)
        {
            if (runeInfo.RuneName.Equals(runeName))
            {
                return runeInfo;
            }
        }

        return null;
    }

    /// <summary>
    /// Compares each JSON RuneId string with the decimal text of runeID; for example, 12 matches
    /// "12" but not "012".
    /// </summary>
    public JsonData GetRuneDataForID(int runeID)
    {
        if (!m_bLoaded)
            return null;

        for (int i = 0; i < m_szRuneDatas.Count; i++)
        {
            string rid = (string)m_szRuneDatas[i]["RuneId"];
            if (string.Equals(rid, runeID.ToString()))
            {
                return m_szRuneDatas[i];
            }
        }
        DebugLog.Log("not find rune, id: " + runeID.ToString());
        return null;
    }

    public void Refresh(HttpClient.OnResponse callback)
    {
        // Callbacks accumulate and each call sends its own request. Two quick Refresh calls
        // therefore send two requests, and every queued callback runs on the first reply.
        this.m_pfunOnUpdated += callback;
        NetSGetAllRunes();
    }

    void NetSGetAllRunes()
    {
        // IsLoaded becomes false and GetRuneDataForID returns null until a reply succeeds. The
        // index is not cleared, so ID and name lookups still see the old entries.
        m_bLoaded = false;
        m_szRuneDatas = null;
        HttpClient.Instance.Request("rune.php?do=GetAllRune", null, NetRGetAllRunes);
    }

    void NetRGetAllRunes(Response ret)
    {
        if (ret.Success)
        {
            m_bLoaded = true;
            m_szRuneDatas = ret.Data["Runes"];
            InitRuneDatas();
            DebugLog.Log("Runes: " + m_szRuneDatas.Count);
            // Only a non-empty array is saved. An empty reply is used in memory while the
            // previously saved copy stays in PlayerPrefs.
            if (m_szRuneDatas.IsArray && m_szRuneDatas.Count > 0)
            {
                PlayerPrefs.SetString(m_cstrRuneDatasKey, m_szRuneDatas.ToJson());
                PlayerPrefs.Save();
            }
        }

        // Callbacks run on failure too; they are cleared first so each one fires once per
        // response, and one that refreshes again is kept for the next.
        if (this.m_pfunOnUpdated != null)
        {
            HttpClient.OnResponse pfunOnUpdated = this.m_pfunOnUpdated;
            this.m_pfunOnUpdated = null;
            pfunOnUpdated(ret);
        }
    }

    void InitRuneDatas()
    {
        this.m_RuneInfos = new RuneInfo[this.m_szRuneDatas.Count];
        this.m_dictRuneInfos.Clear();
        for (int i = 0; i < this.m_RuneInfos.Length; i++)
        {
            this.m_RuneInfos[i] = new RuneInfo(this.m_szRuneDatas[i]);
            this.m_dictRuneInfos.Add(this.m_RuneInfos[i].RuneId, this.m_RuneInfos[i]);
        }
    }

    /// <summary>
    /// A rune passes when every bit derived from its Property and Star is set in mask. For example,
    /// Property "2" with Star 3 needs both Property_2 and Star_3. A rune whose property and star
    /// are both unlisted gets metaMask 0 and always passes. The result is sorted with
    /// ComparerByStar.
    /// </summary>
    public RuneInfo[] GetRunes(RuneMask mask)
    {
        SortList<RuneInfo> list = new SortList<RuneInfo>(new RuneInfo.ComparerByStar());
        foreach (string runeId in this.m_dictRuneInfos.Keys)
        {
            RuneInfo runeInfo = this.m_dictRuneInfos[runeId];
            RuneMask metaMask = 0;
            switch (runeInfo.Property)
            {
                case "1":
                    metaMask |= RuneMask.Property_1;
                    break;
                case "2":
                    metaMask |= RuneMask.Property_2;
                    break;
                case "3":
                    metaMask |= RuneMask.Property_3;
                    break;
                case "4":
                    metaMask |= RuneMask.Property_4;
                    break;
            }
            switch (runeInfo.Star)
            {
                case 1:
                    metaMask |= RuneMask.Star_1;
                    break;
                case 2:
                    metaMask |= RuneMask.Star_2;
                    break;
                case 3:
                    metaMask |= RuneMask.Star_3;
                    break;
                case 4:
                    metaMask |= RuneMask.Star_4;
                    break;
                case 5:
                    metaMask |= RuneMask.Star_5;
                    break;
            }

            if ((mask & metaMask) == metaMask)
            {
                list.Add(runeInfo);
            }
        }

        RuneInfo[] runes =  new RuneInfo[list.Count];
        list.CopyTo(runes, 0);
        return runes;
    }
}
