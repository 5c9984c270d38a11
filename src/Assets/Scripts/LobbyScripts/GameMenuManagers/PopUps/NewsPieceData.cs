using System;

// The body of a PlayFab title news item: the message and title in each language, when it shows, and the level needed to see it.
[Serializable]
public class NewsPieceData
{
    public string MessageId;
    public string En;
    public string Es;
    public string Fr;
    public string De;
    public string Pt;
    public string Ru;
    public string It;
    public string TitleEn;
    public string TitleEs;
    public string TitleFr;
    public string TitleDe;
    public string TitlePt;
    public string TitleRu;
    public string TitleIt;
    public CrappyDate StartDate;
    public CrappyDate EndDate;
    public int lvl;
}
