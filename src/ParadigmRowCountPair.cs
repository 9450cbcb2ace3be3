/*
 * Pairs an item row with how many of it one inventory slot represents.
 */
using UnityEngine;

public class ParadigmRowCountPair
{
    public ParadigmRow row;
    public int count;
    public ParadigmRowCountPair(ParadigmRow row, int count = 1)
    {
        this.row = row;
        this.count = count;
    }
}
