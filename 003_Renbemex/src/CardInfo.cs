using System.Collections.Generic;
using LitJson;

/// <summary>
/// One card of the catalogue, read from the server's card object. Attack, HP and experience are
/// given by level: up to m_cn32MaxLevel, or m_cn32MaxLevel2 once the card has evolved.
/// </summary>
public class CardInfo
{
	public const int m_cn32MaxLevel = 10;
	public const int m_cn32MaxLevel2 = Common.Card_Level_Max;

	/// <summary>The levels at which LockSkill1, LockSkill2 and the evolution skill unlock.</summary>
	public const int m_cn32SkillLevel1 = 5;
	public const int m_cn32SkillLevel2 = 10;
	public const int m_cn32SkillLevel3 = 15;

	/// <summary>Coin factor of a card strengthening, by star (Star - 1).</summary>
	public static int[] m_zn32CardBaseChg = new int[] { 1, 2, 3, 4, 5 };

	/// <summary>Coin factor of a material card's experience, by star (Star - 1).</summary>
	public static int[] m_zn32CardBaseExp = new int[] { 1, 2, 3, 4, 5 };

	public string CardId;
	public string CardName;
	/// <summary>"1" Kingdom, "2" Forest, "3" Savage, "4" Hell, "99" item.</summary>
	public string Race;
	public int Star;
	public int Cost;
	public int EvoCost;
	public string Wait;
	public int[] AttackArray;
	public int[] HpArray;
	public int[] ExpArray;
	public int BaseExp;
	public int Price;
	/// <summary>Skill ids joined by '_'.</summary>
	public string Skill;
	public string LockSkill1;
	public string LockSkill2;

	public CardInfo(JsonData data)
	{
		CardId = data["CardId"].ToString();
		CardName = data["CardName"].ToString();
		Race = data["Race"].ToString();
		Star = int.Parse(data["Star"].ToString());
		Cost = int.Parse(data["Cost"].ToString());
		EvoCost = int.Parse(data["EvoCost"].ToString());
		Wait = data["Wait"].ToString();
		AttackArray = ToArray(data["AttackArray"]);
		HpArray = ToArray(data["HpArray"]);
		ExpArray = ToArray(data["ExpArray"]);
		BaseExp = int.Parse(data["BaseExp"].ToString());
		Price = int.Parse(data["Price"].ToString());
		Skill = data["Skill"].ToString();
		LockSkill1 = data["LockSkill1"].ToString();
		LockSkill2 = data["LockSkill2"].ToString();
	}

	/// <summary>The attack at level 0.</summary>
	public int Attack
	{
		get { return AttackArray[0]; }
	}

	private static int[] ToArray(JsonData data)
	{
		int[] array = new int[data.Count];
		for (int i = 0; i < data.Count; i++)
		{
			array[i] = int.Parse(data[i].ToString());
		}
		return array;
	}

	public class ComparerByStar : IComparer<CardInfo>
	{
		public int Compare(CardInfo x, CardInfo y)
		{
			return x.Star.CompareTo(y.Star);
		}
	}
}
