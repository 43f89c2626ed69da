/*
 * Exercises the scheduler end to end. Each test loads a task tree through TestData.Project and
 * lets Project, or ProjectOrder/ProjectOrder2 directly, place the tasks on the default
 * Monday-to-Friday calendar. It then checks the dates, durations and Critical and Conflict flags
 * written back into the task Hashtables. TestData.Day(n) gives day n of the fixture month, where
 * day 5 is a Monday, so the weekends fall on days 10–11 and 17–18. Finishes are compared through
 * EndOf, the end-of-day instant the scheduler records. The later tests cover Load's validation and
 * link cleanup, ProjectCalendar on its own, and PercentComplete roll-up and spread.
 */
using System;
using System.Collections;
using MeltaZa.Data;
using MeltaZa.Utils;
using Xunit;

namespace MeltaZa.Tests
{
    public class ScheduleTests
    {
        /// <summary>
        /// Gives every task the same zero-length Start and Finish on Monday day 5, so any later
        /// date in an assertion comes from links, constraints or the calendar, not from the input.
        /// </summary>
        const string Start = "Start:'2026-01-05T00:00:00',Finish:'2026-01-05T00:00:00'";

        /// <summary>
        /// Sets Logic before Load and orders by start only after Load has run; tests that need Load
        /// without this scheduling build their Project by hand.
        /// </summary>
        static Project Schedule(string tasks)
        {
            Project project = new Project();
            project.Logic = true;
            project.Load(TestData.Project(tasks));
            project.OrderProjectByStart();
            return project;
        }

        /// <summary>
        /// End of a working day as the scheduler writes it, 23:23:59, so EndOf(9) matches a task
        /// finishing on Friday day 9; the fixed-date summary test puts the same time into its
        /// input.
        /// </summary>
        static DateTime EndOf(int day)
        {
            return TestData.Day(day).AddHours(23).AddMinutes(23).AddSeconds(59);
        }

        [Fact]
        public void OrderProjectByStartSchedulesLinksAndMarksTheCriticalPath()
        {
            // A takes three days, 5 to 7, and B follows it; C follows B, D has no link, and S is
            // the summary over A and B.
            Project project = Schedule(
                "[{UID:'s',Name:'S',children:[" +
                "{UID:'a',Name:'A',Duration:3," + Start + "}," +
                "{UID:'b',Name:'B',Duration:2," + Start + ",PredecessorLink:[{PredecessorUID:'a',Type:1}]}]}," +
                "{UID:'c',Name:'C',Duration:2," + Start + ",PredecessorLink:[{PredecessorUID:'b',Type:1}]}," +
                "{UID:'d',Name:'D',Duration:1," + Start + "}]");

            Hashtable s = project.GetTaskByUID("s"), b = project.GetTaskByUID("b"), c = project.GetTaskByUID("c");
            // B starts the working day after A ends on day 7, and its two days end on Friday day
            // 9.
            Assert.Equal(TestData.Day(8), b["Start"]);
            Assert.Equal(EndOf(9), b["Finish"]);
            // C starts on Monday, after the weekend.
            Assert.Equal(TestData.Day(12), c["Start"]);
            // The summary takes its start from A and its finish from B, and its Duration is the 5
            // working days from day 5 to day 9.
            Assert.Equal(TestData.Day(5), s["Start"]);
            Assert.Equal(EndOf(9), s["Finish"]);
            Assert.Equal(5, s["Duration"]);
            // A, B and C run back to back, so each is critical; D, a free-standing single day, is
            // not, and the summary S is not flagged either.
            Assert.Equal(new object[] { 1, 1, 1, 0, 0 }, Array.ConvertAll(new[] { "a", "b", "c", "d", "s" }, uid => project.GetTaskByUID(uid)["Critical"]));
        }

        [Fact]
        public void LinkTypesAndLagsPlaceTheSuccessor()
        {
            // A carries ConstraintType 4, the type of SNET in the next test, on Wednesday day 7;
            // the four successors are placed from A's dates, with one link type each, as their
            // UIDs say.
            Project project = Schedule(
                "[{UID:'a',Name:'A',Duration:3," + Start + ",ConstraintType:4,ConstraintDate:'2026-01-07T00:00:00'}," +
                "{UID:'ff',Name:'FF',Duration:2," + Start + ",PredecessorLink:[{PredecessorUID:'a',Type:0}]}," +
                "{UID:'sf',Name:'SF',Duration:2," + Start + ",PredecessorLink:[{PredecessorUID:'a',Type:2}]}," +
                "{UID:'ss',Name:'SS',Duration:1," + Start + ",PredecessorLink:[{PredecessorUID:'a',Type:3,LinkLag:-1}]}," +
                "{UID:'lag',Name:'Lag',Duration:1," + Start + ",PredecessorLink:[{PredecessorUID:'a',Type:1,LinkLag:2}]}]");

            // A runs Wednesday 7 to Friday 9 January.
            Assert.Equal(TestData.Day(8), project.GetTaskByUID("ff")["Start"]);
            // SF must end when A starts, so its two days are Monday 5 and Tuesday 6, ending the
            // working day before A's day 7.
            Assert.Equal(EndOf(6), project.GetTaskByUID("sf")["Finish"]);
            // SS starts with A, moved back by its lag of -1 working day, to day 6.
            Assert.Equal(TestData.Day(6), project.GetTaskByUID("ss")["Start"]);
            // The lag counts working days: A ends Friday 9, the next working day is Monday 12, and
            // two more days of lag give Wednesday 14.
            Assert.Equal(TestData.Day(14), project.GetTaskByUID("lag")["Start"]);
        }

        [Fact]
        public void ConstraintsMoveTasksAndFlagConflicts()
        {
            // A (days 5–7) is the only predecessor; MSO and SNET have no links, so only their
            // constraint dates move them, while FNLT follows A but has a constraint date of day 7.
            Project project = Schedule(
                "[{UID:'a',Name:'A',Duration:3," + Start + "}," +
                "{UID:'mso',Name:'MSO',Duration:1," + Start + ",ConstraintType:2,ConstraintDate:'2026-01-10T00:00:00'}," +
                "{UID:'snet',Name:'SNET',Duration:1," + Start + ",ConstraintType:4,ConstraintDate:'2026-01-14T00:00:00'}," +
                "{UID:'fnlt',Name:'FNLT',Duration:2," + Start + ",ConstraintType:7,ConstraintDate:'2026-01-07T00:00:00',PredecessorLink:[{PredecessorUID:'a',Type:1}]}]");

            // Must start on a Saturday moves to the next working day.
            Assert.Equal(TestData.Day(12), project.GetTaskByUID("mso")["Start"]);
            // A start-no-earlier date on a working Wednesday is kept as given.
            Assert.Equal(TestData.Day(14), project.GetTaskByUID("snet")["Start"]);
            Hashtable fnlt = project.GetTaskByUID("fnlt");
            // The constraint wins over the link: FNLT ends on day 7, the day A ends, so its two
            // days are 6 and 7 and it starts before A finishes.
            Assert.Equal(EndOf(7), fnlt["Finish"]);
            // The clash between link and constraint is recorded as Conflict 1, instead of the task
            // being moved after A.
            Assert.Equal(1, fnlt["Conflict"]);
            // A constraint that is met leaves Conflict at 0.
            Assert.Equal(0, project.GetTaskByUID("snet")["Conflict"]);
        }

        [Fact]
        public void SummaryConstraintBoundsItsChildren()
        {
            // The summary has no dates of its own, only ConstraintType 4 on day 14, and this
            // bounds its child A.
            Project project = Schedule(
                "[{UID:'s',Name:'S',ConstraintType:4,ConstraintDate:'2026-01-14T00:00:00',children:[" +
                "{UID:'a',Name:'A',Duration:2," + Start + "}]}]");

            // A starts on day 14 instead of day 5, and S then takes its start back from A.
            Assert.Equal(TestData.Day(14), project.GetTaskByUID("a")["Start"]);
            Assert.Equal(TestData.Day(14), project.GetTaskByUID("s")["Start"]);

            // The inner summary's later start bounds A, not the outer one's.
            Project nested = Schedule(
                "[{UID:'g',Name:'G',ConstraintType:2,ConstraintDate:'2026-01-06T00:00:00',children:[" +
                "{UID:'s',Name:'S',ConstraintType:2,ConstraintDate:'2026-01-12T00:00:00',children:[{UID:'a',Name:'A',Duration:2," + Start + "}]}]}]");
            // Both summaries carry ConstraintType 2, the type of MSO above: G on day 6 and S on
            // day 12. A starts on day 12.
            Assert.Equal(TestData.Day(12), nested.GetTaskByUID("a")["Start"]);

            // B, moved up to its fixed summary's start, is squeezed to end with the summary.
            Project fixedDate = Schedule(
                "[{UID:'f',Name:'F',FixedDate:1,Start:'2026-01-07T00:00:00',Finish:'2026-01-13T23:23:59',children:[" +
                "{UID:'b',Name:'B',Duration:6," + Start + ",ConstraintType:2,ConstraintDate:'2026-01-05T00:00:00'}]}]");
            // F is fixed from Wednesday 7 to the end of Tuesday 13. B's constraint date, day 5,
            // lies before F, so B starts on day 7, and six days would run to day 14, past F.
            Assert.Equal(EndOf(13), fixedDate.GetTaskByUID("b")["Finish"]);
            // Cut at F's finish, B keeps 5 working days: 7, 8, 9, 12 and 13.
            Assert.Equal(5, fixedDate.GetTaskByUID("b")["Duration"]);
        }

        [Fact]
        public void OrderingOneTaskLeavesNoSuccessorLists()
        {
            // Logic stays unset and no Start is given, so this checks only that ordering a single
            // task leaves no SuccessorTasks entry on it, even though B lists A as a predecessor.
            Project project = new Project();
            project.Load(TestData.Project(
                "[{UID:'a',Name:'A',Duration:2},{UID:'b',Name:'B',Duration:1,PredecessorLink:[{PredecessorUID:'a',Type:1}]}]"));
            Hashtable a = project.GetTaskByUID("a");

            // A has no Start, so neither scheduler places it.
            new ProjectOrder(project, project.GetData()).OrderTaskByStart(a);
            Assert.Null(a["SuccessorTasks"]);
            // The second scheduler runs on the same task after the first has already run.
            new ProjectOrder2(project, project.GetData()).OrderTaskByStart(a);
            Assert.Null(a["SuccessorTasks"]);
        }

        [Fact]
        public void LoadRefusesInvalidProjects()
        {
            // Starts from a valid empty project and removes FinishDate, so the failure comes from
            // that key alone.
            Hashtable noDates = TestData.Project("[]");
            noDates.Remove("FinishDate");
            Assert.ThrowsAny<Exception>(() => new Project().Load(noDates));

            // One Project takes both failing loads below, and the second still reports its own
            // message.
            Project project = new Project();
            Hashtable cyclic = TestData.Project(
                "[{UID:'a',Name:'A',Duration:1,PredecessorLink:[{PredecessorUID:'b',Type:1}]}," +
                "{UID:'b',Name:'B',Duration:1,PredecessorLink:[{PredecessorUID:'a',Type:1}]}]");
            // A and B wait for each other, a two-task cycle; the test checks the cycle wording of
            // the message, not the exception type.
            Exception cycle = Assert.ThrowsAny<Exception>(() => project.Load(cyclic));
            Assert.Contains("回环", cycle.Message);
            // A ConstraintType with no ConstraintDate is refused with the message text asserted
            // next.
            Exception noDate = Assert.ThrowsAny<Exception>(() => project.Load(TestData.Project("[{UID:'a',Name:'A',ConstraintType:2}]")));
            Assert.Contains("限制日期", noDate.Message);

            // S waits for P, and P for T inside S.
            Project throughSummary = new Project();
            // Loads a clean tree first, then writes the links straight into the task Hashtables,
            // so Load never sees them and ValidProject is called directly.
            throughSummary.Load(TestData.Project("[{UID:'s',Name:'S',children:[{UID:'t',Name:'T'}]},{UID:'p',Name:'P'}]"));
            throughSummary.GetTaskByUID("s")["PredecessorLink"] = JSON.Decode("[{PredecessorUID:'p',Type:1}]");
            throughSummary.GetTaskByUID("p")["PredecessorLink"] = JSON.Decode("[{PredecessorUID:'t',Type:1}]");
            // No two tasks link to each other here; the loop exists only because S contains T, and
            // ValidProject still reports it with the cycle message.
            Exception loop = Assert.ThrowsAny<Exception>(() => new ProjectValidator(throughSummary).ValidProject(throughSummary.GetData()));
            Assert.Contains("回环", loop.Message);
        }

        [Fact]
        public void LoadDropsLinksToSummariesAndMissingTasks()
        {
            Project project = new Project();
            // A links to its own summary S, and B links to an unknown UID x; both of these links
            // are dropped, while B's link to A, whose type is the string '1', is kept.
            project.Load(TestData.Project(
                "[{UID:'s',Name:'S',children:[{UID:'a',Name:'A',PredecessorLink:[{PredecessorUID:'s',Type:1}]}]}," +
                "{UID:'b',Name:'B',PredecessorLink:[{PredecessorUID:'x',Type:1},{PredecessorUID:'a',Type:'1'}]}]"));

            Assert.Empty((ArrayList)project.GetTaskByUID("a")["PredecessorLink"]);
            Hashtable link = (Hashtable)Assert.Single((ArrayList)project.GetTaskByUID("b")["PredecessorLink"]);
            // The string type is converted, so Type equals the int 1.
            Assert.Equal(1, link["Type"]);
        }

        [Fact]
        public void ProjectOrder2SchedulesNestedTasks()
        {
            // No Start fields here: ProjectOrder2 is given the start date itself, day 5, and
            // places the tasks from it.
            Project project = new Project();
            project.Load(TestData.Project(
                "[{UID:'s',Name:'S',children:[" +
                "{UID:'a',Name:'A',Duration:3}," +
                "{UID:'b',Name:'B',Duration:2,PredecessorLink:[{PredecessorUID:'a',Type:1}]}]}," +
                "{UID:'c',Name:'C',Duration:2,PredecessorLink:[{PredecessorUID:'b',Type:1}]}]"));

            new ProjectOrder2(project, project.GetData()).OrderProjectByStart(TestData.Day(5), true);

            Assert.Equal(TestData.Day(5), project.GetTaskByUID("a")["Start"]);
            Assert.Equal(TestData.Day(8), project.GetTaskByUID("b")["Start"]);
            // C follows B, which ends Friday 9, so C starts Monday 12.
            Assert.Equal(TestData.Day(12), project.GetTaskByUID("c")["Start"]);
            Assert.Equal(EndOf(9), project.GetTaskByUID("s")["Finish"]);
            // No SuccessorTasks entry remains on B once the whole project has been ordered.
            Assert.Null(project.GetTaskByUID("b")["SuccessorTasks"]);

            Project constrained = new Project();
            // The constraint types come from Project.CONSTRAINT_TYPES instead of being written as
            // numbers.
            constrained.Load(TestData.Project(
                "[{UID:'a',Name:'A',Duration:5," + Start + "}," +
                "{UID:'mfo',Name:'MFO',Duration:2," + Start + ",ConstraintType:" + Project.CONSTRAINT_TYPES.MustFinishOn + ",ConstraintDate:'2026-01-09T00:00:00'}," +
                "{UID:'snlt',Name:'SNLT',Duration:2," + Start + ",ConstraintType:" + Project.CONSTRAINT_TYPES.StartNoLaterThanDate + ",ConstraintDate:'2026-01-07T00:00:00'," +
                "PredecessorLink:[{PredecessorUID:'a',Type:1}]}]"));
            new ProjectOrder2(constrained, constrained.GetData()).OrderProjectByStart(TestData.Day(5), false);
            // MFO has no link; its must-finish date, Friday 9, sets its finish, so its two days
            // are 8 and 9.
            Assert.Equal(EndOf(9), constrained.GetTaskByUID("mfo")["Finish"]);
            // SNLT follows A, which ends on day 9, yet it starts on day 7, its constraint date,
            // and finishes on day 8; here the constraint outweighs the link.
            Assert.Equal(TestData.Day(7), constrained.GetTaskByUID("snlt")["Start"]);
            Assert.Equal(EndOf(8), constrained.GetTaskByUID("snlt")["Finish"]);
        }

        /// <summary>
        /// Builds a calendar with UID 1 from JSON week days and exceptions alone, without a
        /// project.
        /// </summary>
        static ProjectCalendar Calendar(string weekDays, string exceptions)
        {
            return new ProjectCalendar((Hashtable)JSON.Decode("{UID:1,WeekDays:" + weekDays + ",Exceptions:" + exceptions + "}"));
        }

        /// <summary>
        /// Day types 2 to 6 are working and types 1 and 7 are not; the assertions show Saturday day
        /// 10 off and Monday day 5 on.
        /// </summary>
        const string FiveDays = "[{DayType:1,DayWorking:0},{DayType:2,DayWorking:1},{DayType:3,DayWorking:1},{DayType:4,DayWorking:1},{DayType:5,DayWorking:1},{DayType:6,DayWorking:1},{DayType:7,DayWorking:0}]";

        [Fact]
        public void CalendarCountsWorkingDays()
        {
            // Wednesday 7 January is a holiday, given in working hours, and Saturday 17 January a
            // working day.
            ProjectCalendar calendar = Calendar(FiveDays,
                "[{DayType:0,DayWorking:0,TimePeriod:{FromDate:'2026-01-07T08:00:00',ToDate:'2026-01-07T17:00:00'}}," +
                "{DayType:0,DayWorking:1,TimePeriod:{FromDate:'2026-01-17T00:00:00',ToDate:'2026-01-17T00:00:00'}}]");

            Assert.True(calendar.IsWorkingDate(TestData.Day(5)));
            // The holiday is given only by working hours, yet all of day 7 counts as non-working.
            Assert.False(calendar.IsWorkingDate(TestData.Day(7)));
            Assert.False(calendar.IsWorkingDate(TestData.Day(10)));
            // The working exception makes Saturday 17 a working day, even though its from and to
            // times are both midnight.
            Assert.True(calendar.IsWorkingDate(TestData.Day(17)));
            // Five working days from Monday 5 skip the holiday: 5, 6, 8, 9 and 12, so the finish
            // is the end of Monday 12.
            Assert.Equal(EndOf(12), calendar.GetFinish(TestData.Day(5), 5));
            // GetStart runs the same count backwards from day 12 and lands on day 5.
            Assert.Equal(TestData.Day(5), calendar.GetStart(TestData.Day(12), 5));
            // Both ends are included: of days 5 to 11, only 5, 6, 8 and 9 are working.
            Assert.Equal(4, calendar.GetWorkingDays(TestData.Day(5), TestData.Day(11)));
            // Days 12 to 16 plus the working Saturday 17 give 6.
            Assert.Equal(6, calendar.GetWorkingDays(TestData.Day(12), TestData.Day(17)));
            // From non-working Saturday 10, true moves forward to the start of Monday 12, and
            // false moves back to the end of Friday 9.
            Assert.Equal(TestData.Day(12), calendar.GetWorkingDate(TestData.Day(10), true));
            Assert.Equal(EndOf(9), calendar.GetWorkingDate(TestData.Day(10), false));
            // Steps whole working days: from Tuesday 6, one step forward skips the holiday on day
            // 7 and reaches day 8, and one step back from day 8 reaches day 6.
            Assert.Equal(TestData.Day(8), calendar.GetWorkingStartDate(TestData.Day(6), 1));
            Assert.Equal(TestData.Day(6), calendar.GetWorkingStartDate(TestData.Day(8), -1));
        }

        [Fact]
        public void CalendarRefusesABadWeek()
        {
            // Each of these is refused: a week with only one day type, a week with no working day
            // (every DayWorking:1 replaced), and an exception without a TimePeriod, whether it is
            // working or not.
            Assert.ThrowsAny<Exception>(() => Calendar("[{DayType:1,DayWorking:1}]", "[]"));
            Assert.ThrowsAny<Exception>(() => Calendar(FiveDays.Replace("DayWorking:1", "DayWorking:0"), "[]"));
            Assert.ThrowsAny<Exception>(() => Calendar(FiveDays, "[{DayType:0,DayWorking:1}]"));
            Assert.ThrowsAny<Exception>(() => Calendar(FiveDays, "[{DayType:0,DayWorking:0}]"));
        }

        [Fact]
        public void PercentCompleteRollsUpAndSpreads()
        {
            // T holds S (A 4, B 4 and C 2 days) and D (10 days, done): 20 days of leaves in all.
            Project project = new Project();
            project.Load(TestData.Project(
                "[{UID:'t',Name:'T',children:[" +
                "{UID:'s',Name:'S',children:[{UID:'a',Name:'A',Duration:4},{UID:'b',Name:'B',Duration:4},{UID:'c',Name:'C',Duration:2}]}," +
                "{UID:'d',Name:'D',Duration:10,PercentComplete:100}]}]"));
            PercentComplete percent = new PercentComplete(project, project.GetData());
            // Another project's instance leaves this one alone.
            new PercentComplete(new Project(), null);

            project.GetTaskByUID("s")["PercentComplete"] = 50;
            // S's 50% of 10 days is 5 days, spread over the children in order: A takes all 4
            // (100%), B the remaining 1 of 4 (25%), and C none.
            percent.SyncChildrenComplete(project.GetTaskByUID("s"));

            Assert.Equal(new object[] { 100, 25, 0 }, Array.ConvertAll(new[] { "a", "b", "c" }, uid => project.GetTaskByUID(uid)["PercentComplete"]));
            // S keeps the percent it was given, and the change reaches T as well.
            Assert.Equal(50, project.GetTaskByUID("s")["PercentComplete"]);
            // T weighs all its leaves: (4 + 1 + 10) of 20 days.
            Assert.Equal(75, project.GetTaskByUID("t")["PercentComplete"]);

            project.GetTaskByUID("c")["PercentComplete"] = 100;
            // C, now done, adds its 2 days to S: (4 + 1 + 2) of 10 days is 70%.
            percent.SyncParentComplete(project.GetTaskByUID("c"));
            Assert.Equal(70, project.GetTaskByUID("s")["PercentComplete"]);

            // Milestones weigh alike.
            Project milestones = new Project();
            milestones.Load(TestData.Project("[{UID:'m',Name:'M',children:[{UID:'x',Name:'X',Duration:0},{UID:'y',Name:'Y',Duration:0}]}]"));
            PercentComplete milestonePercent = new PercentComplete(milestones, milestones.GetData());
            // M carries no PercentComplete, so X is given 0.
            milestonePercent.SyncChildrenComplete(milestones.GetTaskByUID("m"));
            Assert.Equal(0, milestones.GetTaskByUID("x")["PercentComplete"]);
            milestones.GetTaskByUID("x")["PercentComplete"] = 100;
            milestonePercent.SyncParentComplete(milestones.GetTaskByUID("x"));
            // Zero-day children count as equal shares, so one done out of two gives M 50%.
            Assert.Equal(50, milestones.GetTaskByUID("m")["PercentComplete"]);
        }
    }
}
