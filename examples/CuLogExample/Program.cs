/*
 * Downloads and decodes a controller's CU logs since a date, then prints their events.
 * Usage: CuLogExample <controller address> <yyyy-MM-dd> [x]   (x: IncludeExtendedEventCodes)
 */
using System;
using Galtetia.Atc.Logs;

var manager = new CuLogManager(args[0]) { IncludeExtendedEventCodes = args.Length > 2 && args[2] == "x" };
DateTime since = DateTime.Parse(args[1]);

manager.Start(since, archive: true, delete: true);
manager.Continue(since);

foreach (CuLogFile log in manager.LogCUList)
{
    Console.WriteLine(log.NameOfLog);
    foreach (CuLogRecord record in log.Records)
    {
        Console.WriteLine($"  {record.TimestampString}  {record.EventId} {record.EventValue}  {record.EventGroup}");
    }
}
