/*
 * SkillData wraps one JSON skill record and parses the requested field each time a property is
 * read. SkillDataBase keeps these records indexed by SkillId, restores them at construction and
 * refreshes them from the server on request. The cache lives in PlayerPrefs, except when the game
 * language is "ru". In that case it is a UTF-8 JSON file named after the game in the persistent
 * data folder, and the same choice decides where a successful refresh is saved.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using LitJson;


public class SkillData
{
    /// <summary>
    /// Kept by reference; each getter reads it on every call.
    /// </summary>
    JsonData m_pobjData;

    public SkillData(JsonData data)
    {
        m_pobjData = data;
    }

    public string SkillId
    {
        get{ return m_pobjData["SkillId"].ToString();}
    }
    public string Name
    {
        get{ return m_pobjData["Name"].ToString();}
    }

    public int Type
    {
        // Parses the JSON value's text, so a non-numeric value fails when the property is read,
        // not at construction.
        get{ return int.Parse(m_pobjData["Type"].ToString()); }
    }

    public int LanchType
    {
        get{ return int.Parse(m_pobjData["LanchType"].ToString()); }
    }

    public int LanchCondition
    {
        get{ return int.Parse(m_pobjData["LanchCondition"].ToString()); }
    }

    public int LanchConditionValue
    {
        get{ return int.Parse(m_pobjData["LanchConditionValue"].ToString()); }
    }

    public int AffectType
    {
        get{ return int.Parse(m_pobjData["AffectType"].ToString()); }
    }

    public int AffectValue
    {
        get{ return int.Parse(m_pobjData["AffectValue"].ToString()); }
    }

    public int AffectValue2
    {
        get{ return int.Parse(m_pobjData["AffectValue2"].ToString()); }
    }
    
    public int SkillCategory
    {
        get { return int.Parse(m_pobjData["SkillCategory"].ToString()); }
    }

    public string Desc
    {
        get{ return m_pobjData["Desc"].ToString();}
    }

    public int RacePacketRoll
    {
        get
        {
            return int.Parse(m_pobjData["RacePacketRoll"].ToString());
        }
    }
}


public class SkillDataBase : Singleton<SkillDataBase>
{
    const string m_cstrSkillDatasKey = "AllSkills";

    Dictionary<string, SkillData> m_dictSkillDatas = new Dictionary<string, SkillData>();

    bool m_bLoaded = false;
    JsonData m_szSkillDatas;

    private HttpClient.OnResponse m_pfunOnUpdated;

    /// <summary>
    /// For languages other than "ru", construction stops when the PlayerPrefs key is absent. For
    /// "ru", it always goes on to the file.
    /// </summary>
    public SkillDataBase()
    {
        if (GameClient.Instance.m_strLanguage != "ru")
        {
            if (!PlayerPrefs.HasKey(m_cstrSkillDatasKey))
            {
                return;
            }
        }
        string strAllSkills = string.Empty;
        if (GameClient.Instance.m_strLanguage == "ru")
        {
            FileStream myfs = null;
            try
            {
                // OpenOrCreate makes an empty file when none exists, so a first run reads zero
                // bytes.
                myfs = File.Open(Application.persistentDataPath + "/Skill_" + GameClient.Instance.m_strGameName + ".txt", FileMode.OpenOrCreate);
            }
            catch (FileNotFoundException)
            {
                return;
            }
            if (myfs == null)
            {
                return;
            }
            // The whole file is read in one call into a buffer sized by its length.
            byte[] bytes = new byte[myfs.Length];
            myfs.Read(bytes, 0, (int)myfs.Length);
            myfs.Close();
            strAllSkills = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
        }
        else
        {
            strAllSkills = PlayerPrefs.GetString(m_cstrSkillDatasKey);
        }

        this.m_szSkillDatas = JsonMapper.ToObject(strAllSkills);
        // Only a non-empty array marks the table loaded and builds the index.
        if (m_szSkillDatas.IsArray && m_szSkillDatas.Count > 0)
        {
            m_bLoaded = true;
            this.InitSkillDatas();
        }
    }

    public bool IsLoaded { get { return m_bLoaded; } }

    public void Refresh(HttpClient.OnResponse callback)
    {
        // Callbacks accumulate and each call sends its own request. The first reply runs every
        // queued callback and clears them.
        this.m_pfunOnUpdated += callback;
        NetSGetAllSkill();
    }

    void NetSGetAllSkill()
    {
        // The raw JSON and the loaded flag are reset at once. The index is not cleared, so
        // GetSkillData still returns old entries until a reply replaces them.
        m_bLoaded = false;
        m_szSkillDatas = null;
        HttpClient.Instance.Request("card.php?do=GetAllSkill", null, NetRGetAllSkill);
    }

    void NetRGetAllSkill(Response ret)
    {
        if (ret.Success)
        {
            m_bLoaded = true;
            m_szSkillDatas = ret.Data["Skills"];
            InitSkillDatas();
            DebugLog.Log("Skills:"+ m_szSkillDatas.Count);
            if (m_szSkillDatas.IsArray && m_szSkillDatas.Count > 0)
            {
                if (GameClient.Instance.m_strLanguage == "ru")
                {
                    FileStream myfs = null;
                    byte[] bytes = Encoding.UTF8.GetBytes(m_szSkillDatas.ToJson());
                    // FileMode.Create truncates any earlier file, so afterwards it holds only this
                    // reply's JSON.
                    myfs = File.Open(Application.persistentDataPath + "/Skill_" + GameClient.Instance.m_strGameName + ".txt", FileMode.Create);
                    myfs.Write(bytes, 0, bytes.Length);
                    myfs.Flush();
                    myfs.Close();
                }
                else
                {
                    PlayerPrefs.SetString(m_cstrSkillDatasKey, m_szSkillDatas.ToJson());
                    PlayerPrefs.Save();
                }
            }
        }

        // Called on success and failure alike, cleared first so each callback fires once.
        if (this.m_pfunOnUpdated != null)
        {
            HttpClient.OnResponse pfunOnUpdated = this.m_pfunOnUpdated;
            this.m_pfunOnUpdated = null;
            pfunOnUpdated(ret);
        }
    }

    void InitSkillDatas()
    {
        this.m_dictSkillDatas.Clear();
        for (int i = 0; i < this.m_szSkillDatas.Count; i++)
        {
            SkillData skillData = new SkillData(this.m_szSkillDatas[i]);
            // SkillIds must be unique, because Dictionary.Add throws on a repeat.
            m_dictSkillDatas.Add(skillData.SkillId, skillData);

        }
    }

    /// <summary>
    /// Returns null for unknown IDs, including before any table has been loaded.
    /// </summary>
    public SkillData GetSkillData(string id)
    {
        if (this.m_dictSkillDatas.ContainsKey(id))
        {
            return m_dictSkillDatas[id];
        }

        return null;
    }


}
