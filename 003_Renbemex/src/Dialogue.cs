/*
 * One dialogue line: its text and a left or right speaker.
 */
using UnityEngine;

public class Dialogue {
    public string strId;
    public string content;

    public string leftPerson;
    public string leftName;

    public string rightPerson;
    public string rightName;
}
