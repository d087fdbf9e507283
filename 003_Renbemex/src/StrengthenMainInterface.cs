/*
 * Works as the hub layer of the strengthening area: each button opens a sub-layer. Card and rune
 * strengthening share the CardRuneMsg layer, and the static create callbacks set its mode. Loading
 * the hub raises the guide event for entering the room.
 */
using UnityEngine;

public class StrengthenMainInterface : MonoBehaviour 
{
    /// <summary>
    /// Runs on the new layer once it is created, switching CardRuneMsg to card mode; runeChange
    /// does the same for runes.
    /// </summary>
    static UISystem.OnLayerCreate cardChange = delegate(GameObject layer)
    {
        CardRuneMsg cardRuneMsg = layer.GetComponent<CardRuneMsg>();
        cardRuneMsg.Init(StrengthenOpData.Type.eCardStrengthen);
    };

    static UISystem.OnLayerCreate runeChange = delegate(GameObject layer)
    {
        CardRuneMsg cardRuneMsg = layer.GetComponent<CardRuneMsg>();
        cardRuneMsg.Init(StrengthenOpData.Type.eRuneStrengthen);
    };


    void OnLoad(UISystem.LoadOperation op)
    {
        Singleton<GuideSystem>.Instance.OnEvent(GuideCondition.EnterStrengthRoom);
    }

    void OnClickCardStrengthen()
    {
        UISystem.Instance.CreateLayer("StrengthenRoom/CardRuneMsg", cardChange);
    }

    void OnClickCardEvolution()
    {
        UISystem.Instance.CreateLayer("StrengthenRoom/CardEvolutionWash", null);
    }

    void OnClickRuneStrengthen()
    {
        UISystem.Instance.CreateLayer("StrengthenRoom/CardRuneMsg", runeChange);
    }

    void OnClickSell()
    {
        UISystem.Instance.CreateLayer("StrengthenRoom/SellInterface");
    }

    void OnBackButton()
    {
        UISystem.Instance.Backward(gameObject);
    }


}
