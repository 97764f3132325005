/*
 * Declares GameVerses as a Game subclass that has no members of its own.
 */
using UnityEngine;
using InControl;

public class GameVerses : Game
{
}
