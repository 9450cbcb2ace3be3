/*
 * Turns a list of row-count pairs into one ChickletItem per pair, in the same order. Every item
 * shares the callback, the rarity threshold and the inventory flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ConvertItemsToChicklets
{
    public ConvertItemsToChicklets()
    {
    }
        
    public static List<ChickletItem> convertList(List<ParadigmRowCountPair> rows, Action<ChickletItem> selectedCallback, int rarityThreshold, bool fromInventory=false)
    {
        List<ChickletItem> chicklets = new List<ChickletItem>();

        for (int i = 0 ; i < rows.Count ; ++i)
        {
            // A null pair yields an empty tile.
            chicklets.Add(new ChickletItem(rows[i], rarityThreshold, selectedCallback, fromInventory));
        }

        return chicklets;
    }

}
