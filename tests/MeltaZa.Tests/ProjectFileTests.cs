/*
 * Checks the conversions between Project XML, .mpp files and the hashtable form the Gantt uses.
 * MSProject.Read and Write move a project between a file and nested Hashtables and ArrayLists, and
 * Import.ImportXML parses XML text. MppHandle reads an .mpp into Wbs rows and tracks whether its
 * application is open. PlusProject.Read and Write convert to and from the Gantt's tree of tasks,
 * with durations in days and units in percent. Most tests write the shared sample XML into a test
 * folder, read it, write it in another form and read the result back.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using MeltaZa.Utils;
using Xunit;

namespace MeltaZa.Tests
{
    public class ProjectFileTests
    {
        [Fact]
        public void ImportReadsProjectXml()
        {
            string path = TestData.WriteFile(TestData.Folder(), "plan.xml", TestData.ProjectXml);
            Hashtable project = MSProject.Read(path);

            Assert.Equal("Plan", project["Name"]);
            Assert.Equal(new DateTime(2026, 1, 5, 8, 0, 0), project["StartDate"]);
            // 480 minutes per day is an 8-hour working day, the factor behind the hour and day
            // figures later in this file.
            Assert.Equal(480, project["MinutesPerDay"]);
            ArrayList calendars = (ArrayList)project["Calendars"];
            Hashtable standard = (Hashtable)calendars[0];
            Assert.Equal("Standard", standard["Name"]);
            Assert.Equal(7, ((ArrayList)standard["WeekDays"]).Count);
            Hashtable holiday = (Hashtable)((ArrayList)standard["Exceptions"])[0];
            // DayType 0 marks an exception, here the holiday on the 12th that later pushes Draw's
            // finish out.
            Assert.Equal(0, holiday["DayType"]);
            Assert.Equal(TestData.Day(12), ((Hashtable)holiday["TimePeriod"])["FromDate"]);

            // UID 0 and the task without OutlineNumber are left out; durations are whole hours.
            ArrayList tasks = (ArrayList)project["Tasks"];
            Assert.Equal(new[] { "1", "2", "3", "4" }, Array.ConvertAll(tasks.ToArray(), t => ((Hashtable)t)["UID"]));
            Hashtable specify = (Hashtable)tasks[1];
            // Hours, not days: 24 hours at 8 hours per day is the 3 days PlusProject.Read gives
            // for the same task.
            Assert.Equal(24, specify["Duration"]);
            Assert.Single((ArrayList)specify["BaseLine"]);
            ArrayList links = (ArrayList)((Hashtable)tasks[3])["PredecessorLink"];
            // Build's links come back in the order the file lists them.
            Assert.Equal(new[] { "3", "2" }, Array.ConvertAll(links.ToArray(), l => ((Hashtable)l)["PredecessorUID"]));

            // Resource UID 0 and assignments to resource -65535 are dropped.
            Assert.Equal("Ann", ((Hashtable)Assert.Single((ArrayList)project["Resources"]))["Name"]);
            Assert.Equal("2", ((Hashtable)Assert.Single((ArrayList)project["Assignments"]))["TaskUID"]);
            Assert.Equal("Text1", ((Hashtable)((ArrayList)project["ExtendedAttributes"])[0])["FieldName"]);
            Assert.Equal("3", ((Hashtable)((ArrayList)((Hashtable)((ArrayList)project["OutlineCodes"])[0])["Masks"])[0])["Type"]);
        }

        [Fact]
        public void ImportDropsWeekDaysWithoutDayTypeAndDefaultsTheCalendar()
        {
            // The first weekday has DayType 0 and is dropped; with one calendar and no CalendarUID
            // in the XML, the project's CalendarUID is taken from that calendar, 7.
            Hashtable project = Import.ImportXML(
                "<Project xmlns=\"http://schemas.microsoft.com/project\"><Calendars><Calendar><UID>7</UID><WeekDays>" +
                "<WeekDay><DayType>0</DayType><DayWorking>0</DayWorking></WeekDay>" +
                "<WeekDay><DayType>2</DayType><DayWorking>1</DayWorking></WeekDay></WeekDays></Calendar></Calendars></Project>");

            Hashtable calendar = (Hashtable)((ArrayList)project["Calendars"])[0];
            Assert.Single((ArrayList)calendar["WeekDays"]);
            Assert.Empty((ArrayList)calendar["Exceptions"]);
            Assert.Equal("7", project["CalendarUID"]);
        }

        [Fact]
        public void ExportWritesXmlThatImportReadsBack()
        {
            // Task UIDs 10 and 20 test renumbering; the ampersands and angle brackets test
            // escaping; the second link points at UID 99, which no task has.
            Hashtable project = TestData.Project(
                "[{UID:'10',Name:'A & B',OutlineNumber:'1',OutlineLevel:1,Duration:16,Start:'2026-01-05T00:00:00',Finish:'2026-01-06T00:00:00'," +
                "Hyperlink:'Spec',HyperlinkAddress:'http://localhost/spec?a=1&b=2'," +
                "Assignments:[{ResourceUID:1,Units:1}],ExtendedAttribute:[{FieldID:188743731,Value:'<b> & c'}]}," +
                "{UID:'20',Name:'C',OutlineNumber:'2',OutlineLevel:1,Duration:8,PredecessorLink:[{PredecessorUID:'10',Type:1,LinkLag:0,LagFormat:7},{PredecessorUID:'99',Type:1}]}]");
            // Bo comes first in the list, so resources are numbered by position, not by their old
            // UID.
            project["Resources"] = JSON.Decode("[{UID:7,Name:'Bo',Type:1},{UID:1,Name:'Ann',Type:1}]");
            project["ExtendedAttributes"] = JSON.Decode("[{FieldID:188743731,FieldName:'R&D'}]");
            string path = Path.Combine(TestData.Folder(), "out.xml");

            MSProject.Write(path, project);
            string xml = System.IO.File.ReadAllText(path);
            Hashtable back = MSProject.Read(path);

            Hashtable calendar = (Hashtable)Assert.Single((ArrayList)back["Calendars"]);
            // The written file carries one calendar, UID 1, with five working days.
            Assert.Equal("1", back["CalendarUID"]);
            Assert.Equal(5, ((ArrayList)calendar["WeekDays"]).Cast<Hashtable>().Count(d => Convert.ToInt32(d["DayWorking"]) == 1));
            ArrayList tasks = (ArrayList)back["Tasks"];
            Assert.Equal("A & B", ((Hashtable)tasks[0])["Name"]);
            // Tasks are renumbered 1 and 2 by row, whatever their old UIDs.
            Assert.Equal(new[] { "1", "2" }, Array.ConvertAll(tasks.ToArray(), t => ((Hashtable)t)["UID"]));
            Assert.Equal(16, ((Hashtable)tasks[0])["Duration"]);
            Assert.Equal("Spec", ((Hashtable)tasks[0])["Hyperlink"]);
            Assert.Equal("http://localhost/spec?a=1&b=2", ((Hashtable)tasks[0])["HyperlinkAddress"]);
            Hashtable link = (Hashtable)Assert.Single((ArrayList)((Hashtable)tasks[1])["PredecessorLink"]);
            // The link to UID 10 follows the renumbering to 1, and the link to 99 is gone, so only
            // one link is left.
            Assert.Equal("1", link["PredecessorUID"]);
            Hashtable assignment = (Hashtable)Assert.Single((ArrayList)back["Assignments"]);
            Assert.Equal("1", assignment["TaskUID"]);
            // Ann, second in the list, is renumbered 2.
            Assert.Equal("2", assignment["ResourceUID"]);
            Assert.Equal("<b> & c", ((Hashtable)((ArrayList)((Hashtable)tasks[0])["ExtendedAttribute"])[0])["Value"]);
            Assert.Equal("R&D", ((Hashtable)((ArrayList)back["ExtendedAttributes"])[0])["FieldName"]);
            // The task without assignments gets one to resource -65535, which Import drops.
            Assert.Matches("<TaskUID>2</TaskUID><ResourceUID>-65535</ResourceUID>", xml);
        }

        [Fact]
        public void MppWriteAndReadGiveTheProjectBack()
        {
            string folder = TestData.Folder();
            Hashtable project = MSProject.Read(TestData.WriteFile(folder, "plan.xml", TestData.ProjectXml));
            string mpp = Path.Combine(folder, "plan.mpp");

            MSProject.Write(mpp, project);
            Hashtable back = MSProject.Read(mpp);

            // Writing the .mpp leaves no other file behind in the folder.
            Assert.Equal(new[] { "plan.mpp", "plan.xml" }, Array.ConvertAll(Directory.GetFiles(folder), Path.GetFileName).OrderBy(n => n));
            ArrayList tasks = (ArrayList)back["Tasks"];
            Assert.Equal(new[] { "Design", "Specify", "Draw", "Build" }, Array.ConvertAll(tasks.ToArray(), t => ((Hashtable)t)["Name"]));
            Assert.Equal("1.2", ((Hashtable)tasks[2])["OutlineNumber"]);
            // Draw's duration in hours: 32 hours is 4 days at 8 hours per day.
            Assert.Equal(32, ((Hashtable)tasks[2])["Duration"]);
            // Project XML gives LinkLag in tenths of a minute: 4800 is 480 minutes, one 8-hour
            // day, which PlusProject.Read shows as a lag of 1.
            Assert.Equal(4800, ((Hashtable)((ArrayList)((Hashtable)tasks[2])["PredecessorLink"])[0])["LinkLag"]);
            Assert.Equal("Ann", ((Hashtable)Assert.Single((ArrayList)back["Resources"]))["Name"]);
            Assert.Equal("2", ((Hashtable)Assert.Single((ArrayList)back["Assignments"]))["TaskUID"]);
        }

        [Fact]
        public void ReadMppGivesOneRowPerTask()
        {
            string folder = TestData.Folder();
            string mpp = Path.Combine(folder, "plan.mpp");
            MSProject.Write(mpp, MSProject.Read(TestData.WriteFile(folder, "plan.xml", TestData.ProjectXml)));

            MppHandle handle = new MppHandle();
            // One Wbs row is returned for each of the four tasks.
            Assert.Equal(4, handle.ReadMPP(mpp).Count);
            // A second read on the same handle starts the application again.
            var rows = handle.ReadMPP(mpp);

            Assert.Equal(4, rows.Count);
            Wbs build = rows[3];
            Assert.Equal("4", build.TaskId);
            Assert.Equal("Build", build.TaskName);
            // StartTime is a short date string in the current culture, so the expected value is
            // formatted the same way.
            Assert.Equal(new DateTime(2026, 1, 14).ToShortDateString(), build.StartTime);
            Assert.Equal("2", build.WBS);
            Assert.Equal("1", build.OutlineLevel);
            // PercentComplete carries a percent sign.
            Assert.Equal("0%", build.PercentComplete);
            // Of several predecessors only the last is kept.
            Assert.Equal("1.1:Specify", build.PredecessorTasks);
            Assert.Equal("Ann", rows[1].ResourceNames);
            Assert.Null(rows[1].PredecessorTasks);
            // A file that does not exist gives an empty list rather than an exception.
            Assert.Empty(new MppHandle().ReadMPP(Path.Combine(folder, "missing.mpp")));
            // A file that can't be read still closes the application.
            Assert.ThrowsAny<Exception>(() => handle.ReadMPP(TestData.WriteFile(folder, "bad.mpp", "not a project")));
            Assert.Equal(MppApplicationState.Closed, handle.MppAppState);
            // The same holds for a conversion whose XML file does not exist.
            Assert.ThrowsAny<Exception>(() => handle.ConvertXMLtoMPP(mpp, Path.Combine(folder, "missing.xml")));
            Assert.Equal(MppApplicationState.Closed, handle.MppAppState);
        }

        [Fact]
        public void CreateTestMppSavesItsFourTasks()
        {
            // The sample goes to c:\, which under Mono is a folder "c:" in the current folder.
            string folder = TestData.Folder();
            Directory.CreateDirectory(Path.Combine(folder, "c:"));
            string current = Environment.CurrentDirectory;
            string path;
            try
            {
                // The current folder is changed so that the relative c: folder resolves inside the
                // test folder, and the finally block restores it for the other tests.
                Environment.CurrentDirectory = folder;
                path = new MppHandle().CreateTestMPP();
            }
            finally
            {
                Environment.CurrentDirectory = current;
            }
            string file = Assert.Single(Directory.GetFiles(Path.Combine(folder, "c:")));
            // The returned path may use backslashes, which are turned into slashes so GetFileName
            // works on Unix too.
            Assert.Equal(Path.GetFileName(path.Replace('\\', '/')), Path.GetFileName(file));

            // The saved file is Project XML text, so ImportXML can parse it directly.
            Hashtable sample = Import.ImportXML(System.IO.File.ReadAllText(file));

            ArrayList tasks = (ArrayList)sample["Tasks"];
            Assert.Equal(new[] { "Task1", "Task1-1", "Task2", "Task2-1" }, Array.ConvertAll(tasks.ToArray(), t => ((Hashtable)t)["Name"]));
            Assert.Equal(new[] { "1", "1.1", "2", "2.1" }, Array.ConvertAll(tasks.ToArray(), t => ((Hashtable)t)["OutlineNumber"]));
            // Task1-1 starts at midnight on the sample's start date.
            Assert.Equal(new DateTime(2008, 8, 8), ((Hashtable)tasks[1])["Start"]);
            Assert.Equal(3, ((ArrayList)sample["Resources"]).Count);
            Assert.Equal(4, ((ArrayList)sample["Assignments"]).Count);
        }

        [Fact]
        public void PlusProjectReadOpensTheProjectForTheGantt()
        {
            Hashtable project = PlusProject.Read(TestData.WriteFile(TestData.Folder(), "plan.xml", TestData.ProjectXml));

            Assert.Single((ArrayList)project["Calendars"]);
            // PlusProject.Read moves the assignments onto their tasks, so the project-level list
            // is absent.
            Assert.Null(project["Assignments"]);
            // Units become percent: MaxUnits 1.00 in the file is 100 here, as 0.50 becomes 50
            // further down.
            Assert.Equal(100, ((Hashtable)((ArrayList)project["Resources"])[0])["MaxUnits"]);
            ArrayList tasks = (ArrayList)project["Tasks"];
            Assert.Equal(2, tasks.Count);
            Hashtable design = (Hashtable)tasks[0];
            Hashtable specify = (Hashtable)((ArrayList)design["children"])[0];
            Hashtable draw = (Hashtable)((ArrayList)design["children"])[1];
            Hashtable build = (Hashtable)tasks[1];
            // 24 hours at 8 hours per day give 3 days.
            Assert.Equal(3, specify["Duration"]);
            Assert.Equal(100, ((Hashtable)Assert.Single((ArrayList)specify["Assignments"]))["Units"]);
            // A lag of 4800 tenths of a minute is one 8-hour day.
            Assert.Equal(1, ((Hashtable)((ArrayList)draw["PredecessorLink"])[0])["LinkLag"]);
            // Scheduled from the start: Specify 5-7 January, Draw one day later across the
            // holiday on the 12th, Build after Draw.
            Assert.Equal(TestData.Day(5), specify["Start"]);
            Assert.Equal(TestData.Day(9), draw["Start"]);
            Assert.Equal(TestData.Day(15).AddHours(23).AddMinutes(23).AddSeconds(59), draw["Finish"]);
            Assert.Equal(TestData.Day(16), build["Start"]);
            // The summary task's duration covers its children, Specify through Draw.
            Assert.Equal(8, design["Duration"]);
            // Build has no slack after Draw, so it is marked critical.
            Assert.Equal(1, build["Critical"]);
        }

        [Fact]
        public void PlusProjectReadWithoutAutoOrderKeepsTheFileDates()
        {
            // With the second argument false, tasks are not rescheduled, so Build keeps the 14th
            // from the file instead of the 16th.
            Hashtable project = PlusProject.Read(TestData.WriteFile(TestData.Folder(), "plan.xml", TestData.ProjectXml), false);

            Hashtable build = (Hashtable)((ArrayList)project["Tasks"])[1];
            Assert.Equal(TestData.Day(14), build["Start"]);
            Assert.Equal(TestData.Day(15).AddHours(23).AddMinutes(59).AddSeconds(59), build["Finish"]);
        }

        [Fact]
        public void PlusProjectWriteThenReadOfMppGivesTheSameTasks()
        {
            string folder = TestData.Folder();
            Hashtable project = PlusProject.Read(TestData.WriteFile(folder, "plan.xml", TestData.ProjectXml));
            string mpp = Path.Combine(folder, "plan.mpp");

            PlusProject.Write(mpp, project);
            // MSProject.Read shows the raw hours and lag that PlusProject.Write saved, while
            // PlusProject.Read converts them back to days.
            Hashtable saved = MSProject.Read(mpp);
            Hashtable back = PlusProject.Read(mpp);

            ArrayList savedTasks = (ArrayList)saved["Tasks"];
            Assert.Equal(4, savedTasks.Count);
            Assert.Equal(24, ((Hashtable)savedTasks[1])["Duration"]);
            // One day of lag is written back as 4800 tenths of a minute.
            Assert.Equal(4800, ((Hashtable)((ArrayList)((Hashtable)savedTasks[2])["PredecessorLink"])[0])["LinkLag"]);
            Hashtable design = (Hashtable)((ArrayList)back["Tasks"])[0];
            Hashtable draw = (Hashtable)((ArrayList)design["children"])[1];
            Assert.Equal("Draw", draw["Name"]);
            Assert.Equal(4, draw["Duration"]);
            Assert.Equal(TestData.Day(9), draw["Start"]);
            Assert.Equal(1, ((Hashtable)((ArrayList)draw["PredecessorLink"])[0])["LinkLag"]);

            // With a 10-hour day and half-time units, Specify's 24 hours are 2 days, saved as 20
            // hours.
            string halfTime = TestData.ProjectXml.Replace("<MinutesPerDay>480", "<MinutesPerDay>600")
                .Replace("<Units>1</Units>", "<Units>0.5</Units>").Replace("<MaxUnits>1.00", "<MaxUnits>0.50");
            // Units of 0.5 and MaxUnits of 0.50 in the file both come back as 50 percent.
            Hashtable half = PlusProject.Read(TestData.WriteFile(folder, "half.xml", halfTime));
            Hashtable specify = (Hashtable)((ArrayList)((Hashtable)((ArrayList)half["Tasks"])[0])["children"])[0];
            Assert.Equal(50, ((Hashtable)Assert.Single((ArrayList)specify["Assignments"]))["Units"]);
            Assert.Equal(50, ((Hashtable)((ArrayList)half["Resources"])[0])["MaxUnits"]);
            PlusProject.Write(Path.Combine(folder, "half-saved.xml"), half);
            // Index 1 is Specify in the flat list MSProject.Read returns.
            Assert.Equal(20, ((Hashtable)((ArrayList)MSProject.Read(Path.Combine(folder, "half-saved.xml"))["Tasks"])[1])["Duration"]);
        }
    }
}
