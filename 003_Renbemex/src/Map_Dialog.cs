/*
 * Adds nothing to StepDialog; all behaviour comes from the base class.
 */
using UnityEngine;

public class Map_Dialog : StepDialog
{
}
