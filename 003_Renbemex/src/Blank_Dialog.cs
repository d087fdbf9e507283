/*
 * Adds nothing to StepDialog; it stores dialogue fields and a callback like its base.
 */
using UnityEngine;

public class Blank_Dialog : StepDialog {

}
