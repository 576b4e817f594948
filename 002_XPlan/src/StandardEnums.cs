/*
 * Declares small option sets for priority display, occurrence tracking, optional fields, LocalDB
 * setup, tips, images, view grouping and XML stylesheets.
 */
using System;


namespace XPlan
{
    public enum PriorityFieldMode
    {
        None = 0,
        Number = 1,
        Level = 2
    }

    public enum OccurrenceCountTrackingMode
    {
        OnTotalOccurrences = 0,
        Always = 1
    }

    public enum OptionalFieldMode
    {
        None = 0,
        Hidden = 1,
        Available = 2
    }

    /// <summary>
    /// Values climb from Unknown to Installed, with UserSkip added last as 4.
    /// </summary>
    public enum LocalDbInstallations
    { 
        Unknown = 0, 
        NotDetected = 1, 
        Detected = 2, 
        Installed = 3,
        UserSkip = 4
    };

    public enum Tip
    {
        Overview,
        Firewall,
        RightClick
    }

    /// <summary>
    /// Explicit values 0 to 9 keep each image number fixed.
    /// </summary>
    public enum ResourceImage
    {
        Icon = 0,
        Add = 1,
        AddMenu = 2,
        Edit = 3,
        Delete = 4,
        Remove = 5,
        Check = 6,
        Done = 7,
        Skip = 8,
        Clone = 9
    }

    /// <summary>
    /// None is 0, and each grouping is numbered from 1.
    /// </summary>
    public enum ViewGrouping
    {
        None = 0,
        Type = 1,
        Tag = 2,
        State = 3,
        Priority = 4,
        Urgency = 5,
        Importance = 6,
        Need = 7
    }

    public enum XmlStyleSheetType
    {
        None = 0,
        Css = 1,
        Xslt = 2
    }
}
