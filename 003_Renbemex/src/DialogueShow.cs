/*
 * Queues dialogue lines and plays them one at a time in a guide dialog box. Add fills the shared
 * queue from JSON or from a ready Dialogue. Show destroys the box it opened before and pops the
 * next line into a new box. When that box reports back, Show calls itself again, until the queue
 * is empty and the caller's callback receives 1.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class DialogueShow
{
    static Queue<Dialogue>      m_queDialogues      = new Queue<Dialogue>();
    /// <summary>
    /// The currently open box, kept so that the next Show call can destroy it before it opens
    /// another.
    /// </summary>
    static GameObject           m_pobjDialogueLayer = null;

    static public void Add(JsonData dialogs)
    {
        for(int i = 0; i < dialogs.Count; i++)
        {
            Dialogue dialog = new Dialogue();
            dialog.content = dialogs[i]["Dialogue"].ToString();
            // Orientation 1 puts the speaker on the left, and any other value puts it on the
            // right. The name "player_name" becomes the user's nickname, and the icon gets "m_"
            // for sex 0 or "f_" otherwise; for example, icon "hero" becomes "f_hero".
            if( int.Parse(dialogs[i]["Orientations"].ToString()) == 1 )
            {
                dialog.leftPerson = dialogs[i]["Icon"].ToString();
                dialog.leftName = dialogs[i]["NPC"].ToString();
                if(dialog.leftName == "player_name")
                {
                    dialog.leftPerson = (UserData.Instance.Info.Sex == 0 ? "m_" : "f_") + dialog.leftPerson;
                    dialog.leftName = UserData.Instance.Info.NickName;
                }
            }
            else
            {
                dialog.rightPerson = dialogs[i]["Icon"].ToString();
                dialog.rightName = dialogs[i]["NPC"].ToString();
                if (dialog.rightName == "player_name")
                {
                    dialog.rightPerson = (UserData.Instance.Info.Sex == 0 ? "m_" : "f_") + dialog.rightPerson;
                    dialog.rightName = UserData.Instance.Info.NickName;
                }
            }
            m_queDialogues.Enqueue(dialog);
        }
    }

    static public void Add(Dialogue dialog)
    {
        m_queDialogues.Enqueue(dialog);
    }

    static public void Show(MessageBox.MessageBoxCallback cb)
    {
        if (m_pobjDialogueLayer != null)
        {
            UISystem.Instance.DestroyGuideDialog(m_pobjDialogueLayer);
        }

        m_pobjDialogueLayer = null;
        if (m_queDialogues.Count <= 0)
        {
            if (cb != null)
                cb(1);
            return;
        }


        Dialogue dialog = m_queDialogues.Dequeue();
        UISystem.Instance.CreateDialogGuideBox("Guide/White_Dialog", delegate(GameObject layer)
        {
            m_pobjDialogueLayer = layer;
            layer.GetComponent<StepDialog>().Init(dialog);
            layer.GetComponent<StepDialog>().SetCallback(delegate(int ret)
            {
                Show(cb);
            });
        });
    }
}
