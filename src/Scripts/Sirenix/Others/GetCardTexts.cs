/*
 * Exports card text to a dated folder on the desktop when the component starts. SaveCardFiles
 * opens one UTF-8 text file and passes a single shared StreamWriter to five section coroutines. It
 * runs them one after another, each writing "uniqueId;text" lines for the cards in every
 * collection, with a blank line between sections. Description, ability and targeting texts have
 * localized trait words swapped for [[TraitName]] markers. The tip and event exporters follow the
 * same open-then-append pattern for their own files.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;

public class GetCardTexts : MonoBehaviour
{ 
    /// <summary>
    /// Output order follows this list's order, then each collection's cardLibrary order.
    /// </summary>
    public List<CardsCollection> cardCollections;
    public List<TutorialTip> tipCollection;
    private string screenshotsPath;

    // Start is called before the first frame update
    void Start()
    {
        // This two-digit year, month and day string names both the folder and the file, so runs on
        // the same day share one folder and one file.
        string dayDateString = DateTime.Now.ToString("yy-MM-dd");
        string myDocsPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        screenshotsPath = myDocsPath + "/" + dayDateString + " Drakendor Card Texts";
        // CreateDirectory does nothing if the folder already exists, so a second run the same day
        // does not fail here.
        Directory.CreateDirectory(screenshotsPath);

        StartCoroutine(SaveCardFiles(screenshotsPath, dayDateString));
    }

    IEnumerator SaveCardFiles(string fileLocation, string timeNow)
    {
        Debug.Log("Start SaveCardFiles");
        string fileName = fileLocation + "/CardsTexts-" + timeNow + ".txt";
        // FileMode.Append creates the file if it is missing; the stream is closed at once so the
        // StreamWriter below can open the same path.
        FileStream fs = new FileStream(fileName, FileMode.Append, FileAccess.Write, FileShare.Write);
        fs.Close();


        // Opened with append set to true, so a same-day rerun adds a second full set of sections
        // after the first instead of overwriting it.
        StreamWriter sw = new StreamWriter(fileName, true, Encoding.UTF8);

        // Yielding on StartCoroutine waits for each section to finish before the separator is
        // written, so sections never interleave on the shared writer.
        yield return StartCoroutine(SaveCardName(sw, fileLocation, timeNow));
        sw.Write("\n");
        yield return StartCoroutine(SaveCardFullName(sw, fileLocation, timeNow));
        sw.Write("\n");
        yield return StartCoroutine(SaveCardDesc(sw, fileLocation, timeNow));
        sw.Write("\n");
        yield return StartCoroutine(SaveCardActiveAbilities(sw, fileLocation, timeNow));
        sw.Write("\n");
        yield return StartCoroutine(SaveCardTargettedText(sw, fileLocation, timeNow));
        sw.Write("\n");

        yield return null;
        // Closing flushes the writer's buffer, so the file on disk may lag behind what has been
        // written until this point.
        sw.Close();
    }

    IEnumerator SaveCardName(StreamWriter sw, string fileLocation, string timeNow)
    {
        Debug.Log("Start SaveCardName");
        for(int j = 0; j < cardCollections.Count; j++)
        {
            for (int i = 0; i < cardCollections[j].cardLibrary.Count; i++)
            {
                // Each card costs at least 0.02 seconds, so a 500-card library takes roughly 10
                // seconds or more per section.
                yield return new WaitForSeconds(0.02f);
                // For example, a card with uniqueId 12 and name "Knight" produces the line
                // "12;Knight".
                string newLine = cardCollections[j].cardLibrary[i].uniqueId + ";" + cardCollections[j].cardLibrary[i].cardName;
                sw.Write(newLine + "\n");
            }
        }

        Debug.Log("Finished SaveCardName");
    }

    IEnumerator SaveCardFullName(StreamWriter sw, string fileLocation, string timeNow)
    {
        Debug.Log("Start SaveCardFullName");
        for (int j = 0; j < cardCollections.Count; j++)
        {
            for (int i = 0; i < cardCollections[j].cardLibrary.Count; i++)
            {
                yield return new WaitForSeconds(0.02f);
                string newLine = cardCollections[j].cardLibrary[i].uniqueId + ";" + cardCollections[j].cardLibrary[i].cardFullName;
                sw.Write(newLine + "\n");
            }
        }
        Debug.Log("Finished SaveCardFullName");
    }

    IEnumerator SaveCardDesc(StreamWriter sw, string fileLocation, string timeNow)
    {
        Debug.Log("Start SaveCardDesc");
        for (int j = 0; j < cardCollections.Count; j++)
        {
            for (int i = 0; i < cardCollections[j].cardLibrary.Count; i++)
            {
                yield return new WaitForSeconds(0.02f);
                string cardDesc = cardCollections[j].cardLibrary[i].cardDesc;

                // Enum.GetNames returns names in declaration order, and the loop starting at k = 1
                // skips the first declared trait.
                string[] TraitTypeNames = Enum.GetNames(typeof(DefinedTrait));
                for (int k = 1; k < TraitTypeNames.Length; k++)
                {
                    // The pattern is the trait's translation in the current language wrapped in
                    // word boundaries. If the term translates to "Swift", "swift strike" becomes
                    // "[[Name]] strike", where Name is that trait's enum name.
                    var pattern = @"\b" + I2.Loc.LocalizationManager.GetTermTranslation("Card_Trait/" + TraitTypeNames[k]) + @"\b";
                    // Replacements run one trait after another on the same string with IgnoreCase,
                    // so later patterns see text that already contains earlier markers.
                    cardDesc = Regex.Replace(cardDesc, pattern, "[[" + TraitTypeNames[k] + "]]", RegexOptions.IgnoreCase);
                    // Logs once per trait per card, so the console receives traits × cards
                    // messages during this section.
                    Debug.Log("Replacing pattern: " + pattern + " // for [[" + TraitTypeNames[k] + "]] in '" + cardDesc);
                }

                string newLine = cardCollections[j].cardLibrary[i].uniqueId + ";" + cardDesc;
                sw.Write(newLine + "\n");
            }
        }
        Debug.Log("Finished SaveCardDesc");
    }

    IEnumerator SaveCardActiveAbilities(StreamWriter sw, string fileLocation, string timeNow)
    {
        Debug.Log("Start SaveCardActiveAbilities");
        for (int j = 0; j < cardCollections.Count; j++)
        {
            for (int i = 0; i < cardCollections[j].cardLibrary.Count; i++)
            {
                // Cards without an active ability add no lines to this section and skip both
                // waits.
                if(cardCollections[j].cardLibrary[i].hasActiveAbility)
                {
                    // The name line is written only when the name is non-empty, and its
                    // "/Ability_Name_" prefix keeps its key distinct from the description line's
                    // bare uniqueId.
                    if(!string.IsNullOrEmpty(cardCollections[j].cardLibrary[i].activeAbility.abilityName))
                    {
                        yield return new WaitForSeconds(0.02f);
                        string newLine = "/Ability_Name_" + cardCollections[j].cardLibrary[i].uniqueId + ";" + cardCollections[j].cardLibrary[i].activeAbility.abilityName;
                        sw.Write(newLine + "\n"); 
                    }

                    yield return new WaitForSeconds(0.02f);
                    // abilityDesc must be non-null, because Regex.Replace throws on null input and
                    // would end the coroutine.
                    string cardDesc = cardCollections[j].cardLibrary[i].activeAbility.abilityDesc;

                    string[] TraitTypeNames = Enum.GetNames(typeof(DefinedTrait));
                    for (int k = 1; k < TraitTypeNames.Length; k++)
                    {
                        var pattern = @"\b" + I2.Loc.LocalizationManager.GetTermTranslation("Card_Trait/" +TraitTypeNames[k]) + @"\b";
                        cardDesc = Regex.Replace(cardDesc, pattern, "[[" + TraitTypeNames[k] + "]]", RegexOptions.IgnoreCase);
                    }

                    string newLine2 = cardCollections[j].cardLibrary[i].uniqueId + ";" + cardDesc;
                    sw.Write(newLine2 + "\n"); 
                }
            }
        }
        Debug.Log("Finished SaveCardActiveAbilities");
    }

    IEnumerator SaveCardTargettedText(StreamWriter sw, string fileLocation, string timeNow)
    {
        Debug.Log("Start SaveCardTargettedText");
        for (int j = 0; j < cardCollections.Count; j++)
        {
            for (int i = 0; i < cardCollections[j].cardLibrary.Count; i++)
            {
                // The wait comes before the filter, so cards that are skipped still cost 0.02
                // seconds each.
                yield return new WaitForSeconds(0.02f);
                // Only minion cards with targeted set produce a line here.
                if(cardCollections[j].cardLibrary[i].cardType != CardTypeOptions.Minion || !cardCollections[j].cardLibrary[i].targeted)
                {
                    continue;
                }
                string cardDesc = cardCollections[j].cardLibrary[i].targetingText;

                string[] TraitTypeNames = Enum.GetNames(typeof(DefinedTrait));
                for (int k = 1; k < TraitTypeNames.Length; k++)
                {
                    var pattern = @"\b" + I2.Loc.LocalizationManager.GetTermTranslation("Card_Trait/" + TraitTypeNames[k]) + @"\b";
                    cardDesc = Regex.Replace(cardDesc, pattern, "[[" + TraitTypeNames[k] + "]]", RegexOptions.IgnoreCase);
                }

                string newLine = cardCollections[j].cardLibrary[i].uniqueId + ";" + cardDesc;
                sw.Write(newLine + "\n");
            }
        }
        Debug.Log("Finished SaveCardTargettedText");
    }

    IEnumerator SaveEventFiles(string fileLocation, string timeNow)
    {
        string fileName = fileLocation + "/Events-" + timeNow + ".txt";
        FileStream fs = new FileStream(fileName, FileMode.Append, FileAccess.Write, FileShare.Write);
        fs.Close();


        StreamWriter sw = new StreamWriter(fileName, true, Encoding.UTF8);
        // Semicolon-separated header whose five columns match the line layout written for tips.
        string firstLine = "Key;Type;Desc;English;Spanish";
        sw.Write(firstLine + "\n");

        yield return null;
        sw.Close();
    }

    IEnumerator SaveTipFiles(string fileLocation, string timeNow)
    {
        string fileName = fileLocation + "/Tips-" + timeNow + ".txt";
        // The file is created if missing and then closed, so the StreamWriter can append to it.
        FileStream fs = new FileStream(fileName, FileMode.Append, FileAccess.Write, FileShare.Write);
        fs.Close();


        StreamWriter sw = new StreamWriter(fileName, true, Encoding.UTF8);
        string firstLine = "Key;Type;Desc;English;Spanish";
        sw.Write(firstLine + "\n");

        // The header is written before the tip lines, and the writer closes only after SaveTipDesc
        // has finished.
        yield return StartCoroutine(SaveTipDesc(sw, fileLocation, timeNow));

        yield return null;
        sw.Close();
    }

    IEnumerator SaveTipDesc(StreamWriter sw, string fileLocation, string timeNow)
    {
        for (int j = 0; j < tipCollection.Count; j++)
        {
            // Each tip waits 0.05 seconds, so 40 tips take at least two seconds.
            yield return new WaitForSeconds(0.05f);
            // Writes tipText twice to fill both language columns. For example, tip id 3 named
            // "Intro" with text "Hi" gives "Tips/3;Text;Intro;Hi;Hi".
            string newLine = "Tips/" + tipCollection[j].uniqueId + ";Text;" + tipCollection[j].name + ";" + tipCollection[j].tipText + ";" + tipCollection[j].tipText;
            sw.Write(newLine + "\n");
        }
        
        Debug.Log("Finished SaveTipDesc");
    }
}
