/*
 * Holds a game's image links. SaveAllIcons uses the first wide link and falls back to narrow when
 * it fails.
 */
using System.Collections.Generic;

public class GameImage
{
    public List<string> wide { get; set; }

    public string narrow { get; set; }

    public string background { get; set; }

    public string backgroundVideo { get; set; }

    public List<string> introduction { get; set; }

    public string gamepad2 { get; set; }

    public string gamepad3 { get; set; }
}
