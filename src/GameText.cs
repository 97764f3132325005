/*
 * Text interface whose colour, scale and text setters do nothing.
 */
using UnityEngine;

public class GameText
{
    public void SetColour(Color col)
    {
    }

    public void SetFontScale(float size)
    {
    }

    public void SetText(string text)
    {
    }
}
