/*
 * Per-level settings record; the background and the music fall back to fixed defaults when not
 * set.
 */
using System.Collections.Generic;

public class LevelData
{
    public int id;
    public string name;
    public string backgroundName = "Background1";
    public List<int> scoreTarget;
    public string bgm = "GAMEPLAY";
    public int objConfig;

    public List<int> targetNumber;
    public string boardName;
}
