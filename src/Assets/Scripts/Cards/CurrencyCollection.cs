/*
 * Unity asset that holds the list of currency items and has no lookup logic.
 */
using System.Collections.Generic;
using UnityEngine;

public class CurrencyCollection : ScriptableObject
{
    public List<CurrencyItem> currencyCollection;
}
