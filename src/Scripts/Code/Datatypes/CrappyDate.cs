/*
 * Holds year, month, day and hour as serializable ints, and GetNormalDate builds a DateTime from
 * them with minutes and seconds set to zero.
 */
using System;
using UnityEngine;

[Serializable]
public class CrappyDate
{
    public int crappyYear;
    public int crappyMonth;
    public int crappyDay;
    public int crappyHour;

    public DateTime GetNormalDate()
    {
        DateTime returningDate = new DateTime(crappyYear, crappyMonth, crappyDay, crappyHour, 0, 0);
        return returningDate;
    }
}
