/*
 * Builds the avatar picker grid. Init requests the player's avatar card ids; the reply adds a
 * default cell, then one locked cell per card of the masked set, then activates the cells whose
 * cards the player owns. A failed request destroys the picker.
 */
using UnityEngine;

public class HeadersInterface : MonoBehaviour {

    public GameObject m_objHeaderPrefab;
    public UIGrid m_objGrids;
    private GameObject m_objMenuSetInterface = null;

    public void Init(GameObject obj)
    {
        m_objMenuSetInterface = obj;
		HttpClient.Instance.Request("card.php?do=GetAvatarCardids", null, GetAllAvatars);
        UISystem.Instance.ShowLoading(obj);
    }

    void GetAllAvatars(Response res)
    {
        UISystem.Instance.OnLoadOK(m_objMenuSetInterface);
        if (res.NetError || !res.Success)
        {
            Destroy(gameObject);
            return;
        }
        GameObject objPrefab = Instantiate(m_objHeaderPrefab) as GameObject;
        objPrefab.transform.parent = m_objGrids.gameObject.transform;
        objPrefab.transform.localPosition = new Vector3(0, 0, 0);
        objPrefab.transform.localScale = Vector3.one;
        // All zeros compares below any card cell name, since those start with a race digit from 1
        // to 4.
        objPrefab.name = "000000";
        objPrefab.GetComponent<HeaderPrefab>().Init(m_objMenuSetInterface, null);

        CardInfo[] cards = Singleton<CardDataBase>.Instance.GetCards(CardMask.Head | CardMask.Noble | CardMask.Magic | CardMask.Common | CardMask.Purple | CardMask.Red | CardMask.Orange);
        for (int i = 0; i < cards.Length; i++)
        {
            // Cards whose race is outside 1 to 4 get no cell.
            if (int.Parse(cards[i].Race) < 1 || int.Parse(cards[i].Race) > 4)
                continue;
            GameObject obj = Instantiate(m_objHeaderPrefab) as GameObject;
            obj.transform.parent = m_objGrids.gameObject.transform;
            obj.transform.localPosition = new Vector3(0, 0, 0);
            obj.transform.localScale = Vector3.one;
            // The id is padded to ten digits so the same name can be rebuilt below: Race "2", Star
            // "5", CardId "123" gives "2_5_0000000123".
            string cardid = int.Parse(cards[i].CardId).ToString("0000000000");
            obj.name = cards[i].Race + "_" + cards[i].Star + "_" + cardid;
            obj.GetComponent<HeaderPrefab>().Init(m_objMenuSetInterface, cards[i]);
        }

        for (int i = 0; i < res.Data["CardIds"].Count; i++)
        {
            CardInfo card = Singleton<CardDataBase>.Instance.GetCardForID(res.Data["CardIds"][i].ToString());
            string cardid = int.Parse(card.CardId).ToString("0000000000");
            string fullname = card.Race + "_" + card.Star + "_" + cardid;
            // Found only if the owned card passed the mask and race filter above; otherwise
            // nothing is activated for it.
            Transform trans = m_objGrids.gameObject.transform.FindChild(fullname);
            if (trans)
            {
                trans.gameObject.GetComponent<HeaderPrefab>().Active(card);
            }
        }

        m_objGrids.Reposition();
    }
}
