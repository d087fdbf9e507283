using System.Collections.Generic;
using LitJson;

/// <summary>
/// One rune of the catalogue, read from the server's rune object. A rune levels from 0 to
/// m_cn32MaxLevel - 1 and unlocks LockSkill1..LockSkill5 at levels 0..4.
/// </summary>
public class RuneInfo
{
	public const int m_cn32MaxLevel = 5;

	/// <summary>Coin factor of a rune strengthening, by star (Star - 1).</summary>
	public static int[] m_zn32RuneBaseChg = new int[] { 1, 2, 3, 4, 5 };

	public string RuneId;
	public string RuneName;
	/// <summary>"1".."4".</summary>
	public string Property;
	public int Star;
	public string Condition;
	public int BaseExp;
	public int Price;
	/// <summary>The experience each level needs, by level.</summary>
	public int[] ExpArray;
	public string LockSkill1;
	public string LockSkill2;
	public string LockSkill3;
	public string LockSkill4;
	public string LockSkill5;

	public RuneInfo(JsonData data)
	{
		RuneId = data["RuneId"].ToString();
		RuneName = data["RuneName"].ToString();
		Property = data["Property"].ToString();
		Star = int.Parse(data["Star"].ToString());
		Condition = data["Condition"].ToString();
		BaseExp = int.Parse(data["BaseExp"].ToString());
		Price = int.Parse(data["Price"].ToString());
		JsonData exp = data["ExpArray"];
		ExpArray = new int[exp.Count];
		for (int i = 0; i < exp.Count; i++)
		{
			ExpArray[i] = int.Parse(exp[i].ToString());
		}
		LockSkill1 = data["LockSkill1"].ToString();
		LockSkill2 = data["LockSkill2"].ToString();
		LockSkill3 = data["LockSkill3"].ToString();
		LockSkill4 = data["LockSkill4"].ToString();
		LockSkill5 = data["LockSkill5"].ToString();
	}

	public class ComparerByStar : IComparer<RuneInfo>
	{
		public int Compare(RuneInfo x, RuneInfo y)
		{
			return x.Star.CompareTo(y.Star);
		}
	}
}
