/*
 * Schedules task Hashtables on the project calendar: each task's Start and Finish come from its
 * predecessor links, its own constraint type and date, and the window its ancestors allow.
 * CreateSuccessorTasks first reverses every PredecessorLink list into a SuccessorTasks list.
 * OrderTaskByStart then places a task and, when its dates change, recurses into its successors and
 * its children. OrderSummarys rolls child dates up into summaries, and LimitTaskByStart clamps a
 * task to its constraints and to its parent window. The __orderTime stamp marks which tasks
 * already have dates in the current run and stops repeat work on a task whose dates did not move.
 */
using System;
using System.Collections;
using MeltaZa.Utils;

namespace MeltaZa.Data
{
	/// <summary>
	/// Schedules the project's tasks at every level, held as Hashtables; SuccessorTasks and __orderTime
	/// are temporary keys that exist only between CreateSuccessorTasks and ClearSuccessorTasks.
	/// </summary>
	public class ProjectOrder2
	{
		private Project Project;
		private Hashtable DataProject;
        private DateTime ProjectStartDate;
        /// <summary>
        /// The constructor replaces this default with project.NodesField. SyncChildrenTasksByStart
        /// reads each task's child list under this key.
        /// </summary>
        string NodesField = "children";
        /// <summary>
        /// Set from clearLimit by OrderProjectByStart. While true, OrderTaskByStart keeps
        /// scheduling leaf tasks that have no Start yet instead of returning early.
        /// </summary>
        bool OrderNull = false;
        /// <summary>
        /// True only between CreateSuccessorTasks and ClearSuccessorTasks. Nested OrderTaskByStart
        /// calls read it to reuse the lists rather than rebuild and clear them.
        /// </summary>
        bool IsSuccessorTasksCreated = false;
        public ProjectOrder2(Project project, Hashtable dataProject)
		{
			this.Project = project;
            DataProject = dataProject;
            NodesField = project.NodesField;
        }

        public void OrderProjectByStart(DateTime proposedDate, bool clearLimit)
        {
            // With clearLimit, every task loses its dates and constraint date and becomes ASAP, so
            // all dates are rebuilt from links and the project start alone.
            OrderNull = clearLimit;
            ArrayList tasks = Project.GetTaskList();
            if (clearLimit)
            {
                int i = 0;
                int n = tasks.Count;
                for (; i < n; i++)
                {
                    Hashtable task = (Hashtable)tasks[i];
                    task.Remove("Start");
                    task.Remove("Finish");
                    task["ConstraintType"] = Project.CONSTRAINT_TYPES.ASAP;
                    task.Remove("ConstraintDate");
                    task.Remove("__orderTime");
                }
            }

            ProjectStartDate = this.Project.Calendar.GetWorkingDate(CloneDate(DataProject["StartDate"]), true);
            // Built before the loop, so every nested OrderTaskByStart call finds
            // IsSuccessorTasksCreated set and leaves the lists for the finally block to clear.
            CreateSuccessorTasks();
            try
            {
                {
                    int i = 0;
                    int n = tasks.Count;
                    for (; i < n; i++)
                    {
                        Hashtable task = (Hashtable)tasks[i];
                        // Compared as text, so an int 1 and a string "1" both match. Deeper tasks
                        // are reached through children and successor lists, not through this loop.
                        if (task["OutlineLevel"].ToString() == "1")
                        {
                            OrderTaskByStart(task);
                        }
                    }
                }
                // Summaries are rolled up once more after all moves, and only then are the temporary
                // keys removed, even when ordering fails.
                SyncSummarys();
            }
            finally
            {
                ClearSuccessorTasks();
            }
        }

        /// <summary>
        /// Uses the project's StartDate as the earliest start. SyncChildrenTasksByStart calls it
        /// when no ancestor window gives a start, and SyncSuccessorTasks calls it for every
        /// successor.
        /// </summary>
        public void OrderTaskByStart(Hashtable task)
        {
            ProjectStartDate = (DateTime)DataProject["StartDate"];
            OrderTaskByStart(task, ProjectStartDate);
        }

        /// <summary>
        /// A leaf task starts at StartDate, or at the latest date its predecessors demand, snapped
        /// to a working day. Its Finish follows from Duration, and then constraints and the parent
        /// window clamp both dates. Summary tasks keep their rolled-up dates. Successors and
        /// children are rescheduled only when the Start-Finish pair differs from the task's
        /// __orderTime stamp, which ends the recursion once dates settle.
        /// </summary>
        public void OrderTaskByStart(Hashtable task, DateTime StartDate)
        {
            // Remembers whether a caller already built the successor lists; only the outermost
            // call builds them, and clears them however it ends, even by an early return or an
            // exception.
            bool isDefinedSuccessorTasks = IsSuccessorTasksCreated;
            try
            {
                if (!IsSuccessorTasksCreated)
                {
                    CreateSuccessorTasks();
                    SyncSummarys();
                }
                // 不是摘要并且没有自动任务并且不需要清理自动任务, 就跳出
                if (task["Summary"].ToString() != "1" && task["Start"] == null && !OrderNull) return;

                // Copied so the caller's value is never reused as this task's start by reference.
                // It is replaced below by the predecessor-derived date when there is one.
                DateTime startDate = CloneDate(StartDate);

                // 非摘要任务 且有前置任务关联关系
                if (task["Summary"].ToString() != "1")
                {
                    ArrayList predecessorLinks = (ArrayList)task["PredecessorLink"];
                    if (predecessorLinks != null && predecessorLinks.Count > 0)
                    {
                        DateTime predecessorDate = GetLastStartDateByPredecessorLink(task);
                        // MinValue means a predecessor has no stamp yet in this run. The task then
                        // keeps the given start, and it is placed again when that predecessor's
                        // SyncSuccessorTasks reaches it.
                        if (predecessorDate != DateTime.MinValue)
                        {
                            startDate = predecessorDate;
                        }
                    }

                    task["Start"] = this.Project.Calendar.GetWorkingDate(startDate, true);
                    // Finish is counted from the already snapped Start over Duration by the
                    // calendar, so both dates agree before constraints are applied.
                    task["Finish"] = this.Project.Calendar.GetFinish((DateTime)task["Start"], System.Convert.ToInt32(task["Duration"]));
                    // This can move Start and Finish again and can shrink Duration to fit the
                    // parent window.
                    LimitTaskByStart(task);
                }

                // The stamp has the form "<startTicks>-<finishTicks>". Convert.ToDateTime turns a
                // missing date into MinValue, so a summary with no dates gets "0-0".
                String taskTime = Convert.ToDateTime(task["Start"]).Ticks + "-" + Convert.ToDateTime(task["Finish"]).Ticks;
                // A matching stamp means the task was already handled with these exact dates in
                // this run. Its successors and children are then not revisited, which keeps the
                // recursion from repeating work.
                if (Convert.ToString(task["__orderTime"]) != taskTime)
                {
                    // The stamp is written before the recursive calls, so any call that comes back
                    // to this task sees it as already placed. It also lets
                    // GetLastStartDateByPredecessorLink accept this task as a dated predecessor.
                    task["__orderTime"] = taskTime;
                    SyncSuccessorTasks(task);
                    SyncChildrenTasksByStart(task);
                }

                if (!isDefinedSuccessorTasks)
                {
                    // Only the outermost call rolls summaries up, after the whole cascade has run.
                    // Nested calls leave this to it.
                    SyncSummarys();
                }
            }
            finally
            {
                if (!isDefinedSuccessorTasks)
                {
                    ClearSuccessorTasks();
                }
            }
        }

        /// <summary>
        /// Builds, for each task, the list of tasks that name it as their predecessor. The first
        /// pass gives every task a fresh empty list and drops old stamps. The second pass appends
        /// each linking task to its predecessor's list. A task linked twice to the same predecessor
        /// is appended twice, and links whose UID matches no task are ignored.
        /// </summary>
        void CreateSuccessorTasks()
        {
            ArrayList tasks = Project.GetTaskList();
            if (tasks == null) return;

            int i = 0;
            int n = tasks.Count;
            Hashtable task;
            for (; i < n; i++)
            {
                task = (Hashtable)tasks[i];
                task["SuccessorTasks"] = new ArrayList();
                task.Remove("__orderTime");
            }

            i = 0;
            n = tasks.Count;
            for (; i < n; i++)
            {
                task = (Hashtable)tasks[i];
                ArrayList predecessorLinks = (ArrayList)task["PredecessorLink"];
                if (predecessorLinks != null && predecessorLinks.Count > 0)
                {
                    int j = 0;
                    for (int m = predecessorLinks.Count; j < m; j++)
                    {
                        Hashtable link = (Hashtable)predecessorLinks[j];
                        String PredecessorUID = link["PredecessorUID"].ToString();
                        Hashtable predecessorTask = Project.GetTaskByUID(PredecessorUID);
                        if (predecessorTask != null)
                        {
                            ArrayList successorTasks = (ArrayList)predecessorTask["SuccessorTasks"];
                            if (successorTasks == null)
                            {
                                successorTasks = new ArrayList();
                                predecessorTask["SuccessorTasks"] = successorTasks;
                            }
                            successorTasks.Add(task);
                        }
                    }
                }
            }
            IsSuccessorTasksCreated = true;
        }

        /// <summary>
        /// Removes both temporary keys from every listed task, so the data holds no stamps or
        /// successor lists and the next run starts fresh.
        /// </summary>
        void ClearSuccessorTasks()
        {
            ArrayList tasks = Project.GetTaskList();
            for (int i = 0, n = tasks.Count; i < n; i++)
            {
                Hashtable t = (Hashtable)tasks[i];
                t.Remove("SuccessorTasks");
                t.Remove("__orderTime");
            }
            IsSuccessorTasksCreated = false;
        }
        /// <summary>
        /// Reschedules each direct child, starting it at the start of its allowed window from
        /// GetSummaryLimitDate. When that window start is still MinValue, the child falls back to
        /// the project start. Each child recurses into its own children in turn.
        /// </summary>
        void SyncChildrenTasksByStart(Hashtable task)
        {
            ArrayList nodes = (ArrayList)task[NodesField];
            if (nodes == null) return;

            for (int i = 0, n = nodes.Count; i < n; i++)
            {
                Hashtable node = (Hashtable)nodes[i];

                Hashtable limit = GetSummaryLimitDate(node);
                DateTime Start = (DateTime)limit["Start"];

                if (Start.Ticks != DateTime.MinValue.Ticks)
                {
                    OrderTaskByStart(node, Start);
                }
                else
                {
                    OrderTaskByStart(node);
                }
            }
        }
        void SyncSuccessorTasks(Hashtable task)
        {
            // Needs CreateSuccessorTasks to have run first, because that is what creates this key.
            // The list is walked from its end to its start.
            ArrayList tasks = (ArrayList)task["SuccessorTasks"];
            for (int i = tasks.Count - 1; i >= 0; i--)
            {
                Hashtable t = (Hashtable)tasks[i];
                OrderTaskByStart(t);
            }
        }

        // 至少要满足所有前置任务
        DateTime GetLastStartDateByPredecessorLink(Hashtable task)
        {
            // Returns the latest start any predecessor link allows. It returns MinValue when there
            // are no links, or as soon as any known predecessor lacks an __orderTime stamp. Links
            // to unknown UIDs are skipped.
            DateTime startDate = DateTime.MinValue;

            ArrayList predecessorLinks = (ArrayList)task["PredecessorLink"];
            if (predecessorLinks == null || predecessorLinks.Count == 0) return startDate;
            // This task's own duration is needed because link types 0 and 2 derive a start
            // backwards from an end date.
            int duration = System.Convert.ToInt32(task["Duration"].ToString());

            int i = 0;
            int n = predecessorLinks.Count;
            while (i < n)
            {
                Hashtable pLink = (Hashtable)predecessorLinks[i];
                Hashtable preTask = Project.GetTaskByUID(pLink["PredecessorUID"].ToString());
                if (preTask == null)
                {
                    i++;
                    continue;
                }

                if (preTask["__orderTime"] == null) return DateTime.MinValue; // 关联任务还没有日期

                DateTime pStart = CloneDate(preTask["Start"]);
                DateTime pFinish = CloneDate(preTask["Finish"]);
                int type = System.Convert.ToInt32(pLink["Type"].ToString());
                // Type 0 derives a start that makes this task end at the predecessor's finish.
                // Type 1 starts on the day after the predecessor's finish, moved to a working day.
                // Type 2 ends on the working day before the predecessor's start. Any other value
                // leaves pStart at the predecessor's start.
                switch (type)
                {
                    case 0:
                        pStart = this.Project.Calendar.GetStart(pFinish, duration);
                        break;
                    case 1:
                        pStart = this.Project.Calendar.GetWorkingDate(pFinish.AddDays(1), true);
                        break;
                    case 2:
                        pFinish = this.Project.Calendar.GetWorkingDate(pStart.AddDays(-1), false);
                        pStart = this.Project.Calendar.GetStart(pFinish, duration);
                        break;
                    // Type 3 starts with the predecessor, so pStart stands.
                    case 3:
                        break;
                }
                // Convert.ToInt32 turns a missing LinkLag into 0, which leaves the start
                // unshifted. Any other value moves the start by that many working units through
                // the calendar.
                int lag = System.Convert.ToInt32(pLink["LinkLag"]);
                if (lag != 0)
                {
                    pStart = Project.Calendar.GetWorkingStartDate(pStart, lag);
                }
                // Keeps the maximum so the task satisfies every link at once. For example, links
                // that allow the 3rd and the 6th yield the 6th.
                if (startDate == DateTime.MinValue || startDate.Ticks < pStart.Ticks)
                {
                    startDate = pStart;
                }

                i++;
            }
            return startDate;
        }

        void SyncSummarys()
        {
            // Rolls dates up the whole tree, starting from the root's direct children.
            ArrayList nodes = this.Project.GetTaskNodes(this.Project.RootUID);
            OrderSummarys(nodes);
        }

        /// <summary>
        /// Works post-order: children are rolled up before their parent. Returns the earliest Start
        /// and the latest Finish among the given nodes, or the MinValue/MaxValue pair when no node
        /// has a Start. A summary without FixedDate takes its children's span and a working-day
        /// Duration, and is then clamped by LimitTaskByStart.
        /// </summary>
        Hashtable OrderSummarys(ArrayList nodes)
        {
            DateTime Start = DateTime.MinValue;
            DateTime Finish = DateTime.MaxValue;

            foreach (Hashtable task in nodes)
            {
                // 先计算子任务
                ArrayList children = Project.GetTaskNodes(task["UID"].ToString());

                if (children != null && children.Count > 0)
                {
                    Hashtable dates = OrderSummarys(children);
                    DateTime ChildStart = (DateTime)dates["Start"];
                    DateTime ChildFinish = (DateTime)dates["Finish"];

                    // 父摘要任务日期允许变化
                    if (task["FixedDate"].ToString() != "1")
                    {
                        // Skips the update while the children have no dates yet, so the
                        // MinValue/MaxValue sentinel pair is never written into a summary.
                        if (ChildStart != DateTime.MinValue && ChildFinish != DateTime.MaxValue)
                        {
                            task["Start"] = ChildStart;
                            task["Finish"] = ChildFinish;
                            task["Duration"] = Project.Calendar.GetWorkingDays(ChildStart, ChildFinish);
                        }
                    }

                    LimitTaskByStart(task);
                }

                // 同步父级摘要任务的时间
                if (task["Start"] != null)
                {
                    DateTime subStart = (DateTime)task["Start"];
                    DateTime subFinish = (DateTime)task["Finish"];
                    if (Start == DateTime.MinValue || Start.Ticks > subStart.Ticks)
                    {
                        Start = CloneDate(subStart);
                    }
                    if (Finish == DateTime.MaxValue || Finish.Ticks < subFinish.Ticks)
                    {
                        Finish = CloneDate(subFinish);
                    }
                }
            }

            Hashtable maxDates = new Hashtable();
            maxDates["Start"] = Start;
            maxDates["Finish"] = Finish;
            return maxDates;
        }

        /// <summary>
        /// Clamps a task that has both dates, first by the constraints read along the chain of the
        /// task and its ancestors. MustStartOn and MustFinishOn act only when the chain member is
        /// the task itself, while the other types apply from any level. Then the window from
        /// GetSummaryLimitDate pushes Start later or Finish earlier. The task is written back only
        /// if a date moved.
        /// </summary>
        void LimitTaskByStart(Hashtable task)
        {
            if (task["Start"] == null || task["Finish"] == null) return;

            DateTime Start = (DateTime)task["Start"];
            DateTime Finish = (DateTime)task["Finish"];
            int Duration = System.Convert.ToInt32(task["Duration"]);

            // 限制在 父摘要任务时间范围内
            // 前置任务时间需要符合限制
            ArrayList chains = Project.GetAncestors(task["UID"].ToString());
            chains.Reverse();
            chains.Insert(0, task);

            foreach (Hashtable t in chains)
            {
                // 先处理强制的时间限制
                DateTime date = DateTime.MinValue;
                if (t["ConstraintDate"] != null)
                {
                    date = (DateTime)t["ConstraintDate"];
                }
                // The date is truncated to midnight. A missing ConstraintDate stays MinValue,
                // which the check below rejects for every type except ASAP and ALAP.
                date = new DateTime(date.Year, date.Month, date.Day);

                int cType = System.Convert.ToInt32(t["ConstraintType"].ToString());

                if (cType == Project.CONSTRAINT_TYPES.ASAP || cType == Project.CONSTRAINT_TYPES.ALAP)
                {
                }
                else
                {
                    // The exception aborts the whole ordering run. The callers' finally blocks
                    // still remove the temporary keys.
                    if (date == DateTime.MinValue)
                    {
                        throw new Exception("任务 " + t["Name"] + " 有非宽松限制类型, 必须有限制日期");
                    }
                }

                switch (cType)
                {
                    case Project.CONSTRAINT_TYPES.ASAP: //"最早开始时间":
                        // 尽可能早: 不用处理, 因为在创建 Start Finish时 就是按尽可能早来计算的
                        break;
                    case Project.CONSTRAINT_TYPES.ALAP: // "最晚开始时间":
                        // 间可能晚: 不用处理, 因为只要在 计算 Start Finish没有超过父级任务就行
                        break;
                    case Project.CONSTRAINT_TYPES.MustStartOn: // "必须开始于：":
                        if (t == task)
                        {
                            Start = this.Project.Calendar.GetWorkingDate(date, true);
                        }
                        break;
                    case Project.CONSTRAINT_TYPES.MustFinishOn: // "必须完成于  完成:":
                        if (t == task)
                        {
                            Finish = this.Project.Calendar.GetWorkingDate(date, false);
                            Start = this.Project.Calendar.GetStart(Finish, Duration);
                        }
                        break;
                    case Project.CONSTRAINT_TYPES.StartNoEarlyThanDate: // "不早于":
                        // The dates are compared by ticks against midnight of the constraint day,
                        // so a start later on that same day passes unchanged.
                        if (Start.Ticks < date.Ticks)
                        {
                            Start = this.Project.Calendar.GetWorkingDate(date, true);
                        }
                        break;

                    case Project.CONSTRAINT_TYPES.StartNoLaterThanDate: // "最迟须于  开始:":
                        if (Start.Ticks > date.Ticks)
                        {
                            Start = this.Project.Calendar.GetWorkingDate(date, false);
                            Start = new DateTime(Start.Year, Start.Month, Start.Day);
                        }
                        break;
                    case Project.CONSTRAINT_TYPES.FinishNoEarlyThan: //"最早须于  完成:":
                        // Only whole days are compared here, because the time of day is dropped
                        // from Finish before the check.
                        DateTime tFinish = new DateTime(Finish.Year, Finish.Month, Finish.Day);
                        if (tFinish.Ticks < date.Ticks)
                        {
                            Finish = this.Project.Calendar.GetWorkingDate(date, true);
                            Finish = new DateTime(Finish.Year, Finish.Month, Finish.Day, 23, 23, 59);
                            Start = this.Project.Calendar.GetStart(Finish, Duration);
                        }
                        break;
                    case Project.CONSTRAINT_TYPES.FinishNoLaterThan: // "最迟须于  完成:":
                        DateTime tFinish2 = new DateTime(Finish.Year, Finish.Month, Finish.Day);
                        if (tFinish2.Ticks > date.Ticks)
                        {
                            Finish = this.Project.Calendar.GetWorkingDate(date, false);
                            Start = this.Project.Calendar.GetStart(Finish, Duration);
                        }
                        break;
                }
            }

            // A leaf's Finish is recounted from the possibly moved Start. A summary keeps the
            // Finish it got from the roll-up or from a constraint.
            if (task["Summary"].ToString() != "1")
            {
                Finish = this.Project.Calendar.GetFinish(Start, Duration);
            }

            // 限制 父级任务时间

            Hashtable limit = GetSummaryLimitDate(task);
            DateTime LimitStart = (DateTime)limit["Start"];
            DateTime LimitFinish = (DateTime)limit["Finish"];


            // For example, if the window opens on the 10th and Start is the 8th, Start becomes the
            // 10th and Finish is recounted from there over Duration.
            if (Start.Ticks < LimitStart.Ticks)
            {
                Start = LimitStart;
                Finish = this.Project.Calendar.GetFinish(Start, Duration);
            }
            // If the task still ends past the window, it is pinned to end at LimitFinish and its
            // start is derived backwards from there. If even that start falls before LimitStart,
            // Duration shrinks to the working days of the whole window so the task fills it
            // exactly.
            if (Finish.Ticks > LimitFinish.Ticks)
            {
                Finish = LimitFinish;

                // 尽量保证往后排期, 不要在前面空了一截..
                Start = this.Project.Calendar.GetStart(Finish, Duration);
                if (Start.Ticks < LimitStart.Ticks)
                {
                    Duration = this.Project.Calendar.GetWorkingDays(LimitStart, Finish);
                    // This change is written into the task's data and stays after the run ends.
                    task["Duration"] = Duration;
                    Start = LimitStart;
                }
            }

            if (Convert.ToDateTime(task["Start"]).Ticks != Start.Ticks
                || Convert.ToDateTime(task["Finish"]).Ticks != Finish.Ticks)
            {
                // Start is snapped to a working day again and Finish is recounted from it, so the
                // stored pair always follows the calendar.
                task["Start"] = this.Project.Calendar.GetWorkingDate(Start, true);
                task["Finish"] = this.Project.Calendar.GetFinish((DateTime)task["Start"], Duration);
            }
        }

        /// <summary>
        /// Returns the Start/Finish window allowed by the task and its ancestors, the latest start
        /// and earliest finish among them. The nearest FixedDate task with dates ends the walk.
        /// </summary>
        Hashtable GetSummaryLimitDate(Hashtable task)
        {
            DateTime Start = DateTime.MinValue;
            DateTime Finish = DateTime.MaxValue;

            ArrayList chains = Project.GetAncestors(task["UID"].ToString());
            chains.Reverse();
            chains.Insert(0, task);

            foreach (Hashtable t in chains)
            {
                // 强制指定父级摘要任务时间
                int fixedDate = Convert.ToInt32(t["FixedDate"]);
                // A chain member with FixedDate set and both dates narrows the window to its
                // dates. Constraints on the chain members after it are then not read.
                if (fixedDate != 0 && t["Start"] != null && t["Finish"] != null)
                {
                    Start = new DateTime(Math.Max(Start.Ticks, ((DateTime)t["Start"]).Ticks));
                    Finish = new DateTime(Math.Min(Finish.Ticks, ((DateTime)t["Finish"]).Ticks));
                    break;
                }

                DateTime date = DateTime.MinValue;
                if (t["ConstraintDate"] != null)
                {
                    date = (DateTime)t["ConstraintDate"];
                }
                date = new DateTime(date.Year, date.Month, date.Day);

                int cType = System.Convert.ToInt32(t["ConstraintType"].ToString());

                if (cType == Project.CONSTRAINT_TYPES.ASAP || cType == Project.CONSTRAINT_TYPES.ALAP)
                {
                }
                else
                {
                    if (date == DateTime.MinValue)
                    {
                        throw new Exception("任务 " + t["Name"] + " 有非宽松限制类型, 必须有限制日期");
                    }
                }


                // MustStartOn and StartNoEarlyThanDate raise the window's start, while
                // MustFinishOn and FinishNoLaterThan lower its finish. The tightest value wins:
                // for example, "no earlier than" the 3rd and the 5th gives the 5th.
                switch (cType)
                {
                    case Project.CONSTRAINT_TYPES.ASAP: //"最早开始时间":
                        break;
                    case Project.CONSTRAINT_TYPES.ALAP: // "最晚开始时间":
                        break;
                    case Project.CONSTRAINT_TYPES.MustStartOn: // "必须开始于：":
                        Start = new DateTime(Math.Max(Start.Ticks, this.Project.Calendar.GetWorkingDate(date, true).Ticks));
                        break;
                    case Project.CONSTRAINT_TYPES.MustFinishOn: // "必须完成于  完成:":
                        Finish = new DateTime(Math.Min(Finish.Ticks, this.Project.Calendar.GetWorkingDate(date, false).Ticks));
                        break;
                    // 允许超过限定时间, 然后做截断.. 
                    case Project.CONSTRAINT_TYPES.StartNoEarlyThanDate: // "不早于":
                        Start = new DateTime(Math.Max(Start.Ticks, this.Project.Calendar.GetWorkingDate(date, true).Ticks));
                        break;
                    case Project.CONSTRAINT_TYPES.FinishNoLaterThan: // "最迟须于  完成:":
                        Finish = new DateTime(Math.Min(Finish.Ticks, this.Project.Calendar.GetWorkingDate(date, false).Ticks));
                        break;
                }
            }

            // When nothing limits the task, the MinValue/MaxValue pair is returned. Both callers
            // treat these values as open ends.
            Hashtable maxDates = new Hashtable();
            maxDates["Start"] = Start;
            maxDates["Finish"] = Finish;
            return maxDates;
        }

        DateTime CloneDate(object date)
        {
            // The argument must be a boxed DateTime. The copy keeps its ticks but gets
            // DateTimeKind.Unspecified.
            return new DateTime(((DateTime)date).Ticks);
        }
    }
}
