using System;

/// <summary>
/// What a row set's events hand their handlers: the row concerned (null before an add), its set and its object.
/// </summary>
public class ParadigmEventArgs : EventArgs
{
    public ParadigmRow row;
    public ParadigmRowSet rowSet;
    public ParadigmObject paradigmObject;

    public ParadigmEventArgs(ParadigmRow row, ParadigmRowSet rowSet, ParadigmObject paradigmObject)
    {
        this.row = row;
        this.rowSet = rowSet;
        this.paradigmObject = paradigmObject;
    }
}
