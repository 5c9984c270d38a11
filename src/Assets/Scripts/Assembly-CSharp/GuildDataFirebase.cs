using System;

// A guild as listed in the Firebase database, for searching guilds by name.
[Serializable]
public class GuildDataFirebase
{
    public string id;
    public string associateId;
    public string name;
    public string description;
    public int badge;
    public int region;
    public int access;
    public string titleId;
}
