/*
 * Defines the enumerations the application uses for export scope and format, help pages, the
 * result of a database connection check, and where a database reference came from.
 */
using Common;
using Framework;
using License;
using System;
using System.Windows;
using System.Windows.Interop;
using XPlan.Entities;
using XPlan.Net;

namespace XPlan
{
  public enum ExportScope
  {
    All = 0,
    CurrentFilter
  }

  public enum ExportType
  {
    Csv = 0,
    Xml,
    Html
  }

  public enum HelpPage
  {
    AndroidViewer = 0,
    Index,
    Overview,
    About,
    SearchSyntax,
    Codes,
    Effort,
    Dates,
    Backup,
    Database,
    Export,
    Hierarchy,
    Types,
    States,
    Views,
    Priority,
    Importance,
    Need,
    Urgency,
    Tags,
    Log, 
    Recurrence,
    Requirements,
    LicenseAgreement,
  }

  /// <summary>
  /// Unknown is zero, so a field of this type that was never assigned reads as Unknown.
  /// </summary>
  public enum DbConnectionStatus
  {
    Unknown = 0,
    Working,
    NotWorking,
  }

  public enum DatabaseReferenceSource
  {
    CommandLine = 0,
    Settings,
  }
}
