/*
 * Shared fixtures for the test classes. They provide days of the fixture month as DateTime, a
 * project Hashtable wrapped around a JSON task tree, a unique temp folder with a file writer, and
 * a Project XML text together with the week-day block it embeds. Project decodes through
 * JSON.Decode, so dates written as 'yyyy-MM-ddTHH:mm:ss' text come back as DateTime values and
 * integers as longs. The XML holds cases beyond a plain plan: a task whose duration is half an
 * hour longer than its baseline, a lag with LagFormat 7, a task without outline fields, an
 * assignment to resource UID -65535, and a calendar based on calendar 1 with no week days of its
 * own.
 */
using System;
using System.Collections;
using System.IO;
using MeltaZa.Utils;

namespace MeltaZa.Tests
{
    /// <summary>
    /// Projects and files that the tests build, in the project's own Hashtable form.
    /// </summary>
    static class TestData
    {
        /// <summary>
        /// Midnight of the given day in the one month every fixture uses; a day outside that month
        /// makes the DateTime constructor throw.
        /// </summary>
        public static DateTime Day(int day)
        {
            return new DateTime(2026, 1, day);
        }

        /// <summary>
        /// A project starting on Monday 2026-01-05 with the given task tree (JSON, single quotes
        /// allowed); without calendars, Project gives it the default Monday to Friday one.
        /// </summary>
        public static Hashtable Project(string tasks)
        {
            // The task text is spliced in as is, so it must be a JSON array; FinishDate is the key
            // a Load test removes to see Load refuse the project.
            return (Hashtable)JSON.Decode("{UID:'p',Name:'Test',StartDate:'2026-01-05T00:00:00',FinishDate:'2026-03-02T00:00:00',Tasks:" + tasks + "}");
        }

        /// <summary>
        /// A fresh folder under the system temp folder, for files a test writes.
        /// </summary>
        public static string Folder()
        {
            // A GUID in N form (32 hex digits, no hyphens) keeps folders apart between tests and
            // between runs; nothing here deletes them.
            string folder = Path.Combine(Path.GetTempPath(), "meltaza-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string WriteFile(string folder, string name, string text)
        {
            string path = Path.Combine(folder, name);
            // Replaces any existing file of that name and writes the text as UTF-8, the default of
            // WriteAllText.
            System.IO.File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Seven WeekDay entries for day types 1 to 7: types 1 and 7 are non-working, and only type
        /// 2 lists WorkingTimes, a single 08:00–12:00 period, so the other working types carry no
        /// hours of their own.
        /// </summary>
        public const string WeekDays =
            "<WeekDays>" +
            "<WeekDay><DayType>1</DayType><DayWorking>0</DayWorking></WeekDay>" +
            "<WeekDay><DayType>2</DayType><DayWorking>1</DayWorking>" +
            "<WorkingTimes><WorkingTime><FromTime>08:00:00</FromTime><ToTime>12:00:00</ToTime></WorkingTime></WorkingTimes></WeekDay>" +
            "<WeekDay><DayType>3</DayType><DayWorking>1</DayWorking></WeekDay>" +
            "<WeekDay><DayType>4</DayType><DayWorking>1</DayWorking></WeekDay>" +
            "<WeekDay><DayType>5</DayType><DayWorking>1</DayWorking></WeekDay>" +
            "<WeekDay><DayType>6</DayType><DayWorking>1</DayWorking></WeekDay>" +
            "<WeekDay><DayType>7</DayType><DayWorking>0</DayWorking></WeekDay>" +
            "</WeekDays>";

        /// <summary>
        /// A Project XML file as Microsoft Project writes it: a project summary task (UID 0), a
        /// summary with two linked children, a resource, its assignments, a holiday on Monday
        /// 2026-01-12, and a derived calendar.
        /// </summary>
        public const string ProjectXml =
            "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" +
            "<Project xmlns=\"http://schemas.microsoft.com/project\">" +
            "<UID>9</UID><Name>Plan</Name><StartDate>2026-01-05T08:00:00</StartDate><FinishDate>2026-01-30T17:00:00</FinishDate>" +
            "<CalendarUID>1</CalendarUID><MinutesPerDay>480</MinutesPerDay>" +
            "<Calendars>" +
            "<Calendar><UID>1</UID><Name> Standard </Name><IsBaseCalendar>1</IsBaseCalendar><BaseCalendarUID>-1</BaseCalendarUID>" + WeekDays +
            "<Exceptions><Exception><Name>Holiday</Name><DayWorking>0</DayWorking>" +
            "<TimePeriod><FromDate>2026-01-12T00:00:00</FromDate><ToDate>2026-01-12T23:59:00</ToDate></TimePeriod></Exception></Exceptions></Calendar>" +
            "<Calendar><UID>2</UID><Name>Ann</Name><IsBaseCalendar>0</IsBaseCalendar><BaseCalendarUID>1</BaseCalendarUID></Calendar>" +
            "</Calendars>" +
            "<Tasks>" +
            "<Task><UID>0</UID><ID>0</ID><Name>Plan</Name><OutlineNumber>0</OutlineNumber><OutlineLevel>0</OutlineLevel></Task>" +
            "<Task><UID>1</UID><ID>1</ID><Name>Design</Name><OutlineNumber>1</OutlineNumber><OutlineLevel>1</OutlineLevel>" +
            "<Start>2026-01-05T08:00:00</Start><Finish>2026-01-13T17:00:00</Finish><Duration>PT56H0M0S</Duration><Summary>1</Summary></Task>" +
            "<Task><UID>2</UID><ID>2</ID><Name>Specify</Name><OutlineNumber>1.1</OutlineNumber><OutlineLevel>2</OutlineLevel>" +
            "<Start>2026-01-05T08:00:00</Start><Finish>2026-01-07T17:00:00</Finish><Duration>PT24H30M0S</Duration>" +
            "<Baseline><Start>2026-01-05T08:00:00</Start><Finish>2026-01-07T17:00:00</Finish><Duration>PT24H0M0S</Duration></Baseline></Task>" +
            "<Task><UID>3</UID><ID>3</ID><Name>Draw</Name><OutlineNumber>1.2</OutlineNumber><OutlineLevel>2</OutlineLevel>" +
            "<Start>2026-01-08T08:00:00</Start><Finish>2026-01-13T17:00:00</Finish><Duration>PT32H0M0S</Duration>" +
            "<PredecessorLink><PredecessorUID>2</PredecessorUID><Type>1</Type><LinkLag>4800</LinkLag><LagFormat>7</LagFormat></PredecessorLink></Task>" +
            "<Task><UID>4</UID><ID>4</ID><Name>Build</Name><OutlineNumber>2</OutlineNumber><OutlineLevel>1</OutlineLevel>" +
            "<Start>2026-01-14T08:00:00</Start><Finish>2026-01-15T17:00:00</Finish><Duration>PT16H0M0S</Duration>" +
            "<PredecessorLink><PredecessorUID>3</PredecessorUID><Type>1</Type><LinkLag>0</LinkLag><LagFormat>7</LagFormat></PredecessorLink>" +
            "<PredecessorLink><PredecessorUID>2</PredecessorUID><Type>1</Type><LinkLag>0</LinkLag><LagFormat>7</LagFormat></PredecessorLink></Task>" +
            "<Task><UID>5</UID><ID>5</ID><Name>No outline</Name></Task>" +
            "</Tasks>" +
            "<Resources><Resource><UID>0</UID><Name>Unassigned</Name></Resource>" +
            "<Resource><UID>1</UID><Name>Ann</Name><Type>1</Type><MaxUnits>1.00</MaxUnits></Resource></Resources>" +
            "<Assignments><Assignment><UID>1</UID><TaskUID>2</TaskUID><ResourceUID>1</ResourceUID><Units>1</Units></Assignment>" +
            "<Assignment><UID>2</UID><TaskUID>4</TaskUID><ResourceUID>-65535</ResourceUID><Units>1</Units></Assignment></Assignments>" +
            "<ExtendedAttributes><ExtendedAttribute><FieldID>188743731</FieldID><FieldName>Text1</FieldName></ExtendedAttribute></ExtendedAttributes>" +
            "<OutlineCodes><OutlineCode><Guid>g1</Guid><Masks><Mask><Level>1</Level><Type>3</Type></Mask></Masks></OutlineCode></OutlineCodes>" +
            "</Project>";
    }
}
