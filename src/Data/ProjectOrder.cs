/*
 * Schedules a project's task hashtables by start date. Each leaf task's Start and Finish come from
 * its predecessor links, its own constraint, and the range its summary ancestors allow; summaries
 * are then rolled up to span their children. OrderProjectByStart is the full pass. It optionally
 * wipes dates and constraints, builds temporary SuccessorTasks lists on each predecessor, walks
 * the top-level tasks and rolls up summaries. OrderTaskByStart recurses through successors and
 * children, using an __orderTime mark of the start and finish ticks so that a task whose dates did
 * not change is not walked again. IsSuccessorTasksCreated is the shared state that tells nested
 * calls the lists already exist. A task moved away from its linked date gets Conflict set to 1.
 */
using System;
using System.Collections;

using MeltaZa.Utils;

namespace MeltaZa.Data
{
    /// <summary>
    /// 排序方法
    /// </summary>
    public class ProjectOrder
    {
        Project Project;
        Hashtable DataProject;
        DateTime ProjectStartDate;
        /// <summary>
        /// Set from the project's FinishDate at the start of a full pass.
        /// </summary>
        DateTime ProjectFinishDate;
        /// <summary>
        /// Key of a task's child list. The constructor replaces it with the project's own
        /// NodesField.
        /// </summary>
        string NodesField = "children";
        /// <summary>
        /// When true, leaf tasks without a Start are still scheduled instead of skipped.
        /// </summary>
        bool OrderNull = false;
        /// <summary>
        /// True only between CreateSuccessorTasks and ClearSuccessorTasks. Nested OrderTaskByStart
        /// calls use it to leave setup and cleanup to the outermost call.
        /// </summary>
        bool IsSuccessorTasksCreated = false;

        /// <summary>
        /// 创建排序实例
        /// </summary>
        /// <param name="project"></param>
        /// <param name="dataProject"></param>
        public ProjectOrder(Project project, Hashtable dataProject)
        {
            Project = project;
            DataProject = dataProject;
            NodesField = project.NodesField;
        }

        /// <summary>
        /// 根据起始日期排序
        /// </summary>
        /// <param name="proposedDate"></param>
        /// <param name="clearLimit"></param>
        public void OrderProjectByStart(DateTime proposedDate, bool clearLimit)
        {
            // A cleared pass removes every Start, so without this flag each leaf task would be
            // skipped as undated.
            OrderNull = clearLimit;

            //清除现有任务的排序数据, 不清除时代排除发生冲突的可能性更多
            ArrayList TaskList = Project.GetTaskList();
            if (clearLimit)
            {
                for (int i = 0, count = TaskList.Count; i < count; i++)
                {
                    Hashtable task = (Hashtable)TaskList[i];
                    // Removing __orderTime as well as the dates makes every task look unvisited to
                    // the change check.
                    task.Remove("Start");
                    task.Remove("Finish");
                    // ASAP is a loose type, so the later checks need no ConstraintDate.
                    task["ConstraintType"] = Project.CONSTRAINT_TYPES.ASAP;
                    task.Remove("ConstraintDate");
                    task.Remove("__orderTime");
                }
            }

            //根据项目起始日期修正: 生产当日不工作
            ProjectStartDate = Project.Calendar.GetWorkingDate(CloneDate(DataProject["StartDate"]), true);
            // Neither adjusted project date is read again inside this class; ordering starts from
            // the raw StartDate.
            ProjectFinishDate = Project.Calendar.GetWorkingDate(CloneDate(DataProject["FinishDate"]), false);

            //取得项目任务连接信息...
            CreateSuccessorTasks();
            try
            {
                //根据任务的前置任务计算其起始日期
                for (int i = 0, count = TaskList.Count; i < count; i++)
                {
                    Hashtable task = (Hashtable)TaskList[i];
                    // Only outline level 1 tasks start a walk. Deeper tasks are reached through
                    // their parents' child lists, and linked tasks through successor lists. A
                    // missing OutlineLevel throws.
                    if (task["OutlineLevel"].ToString() == "1")
                    {
                        OrderTaskByStart(task);
                    }
                }
                // Summaries are rolled up once, after every top-level branch has been ordered.
                SyncSummarys();
            }
            finally
            {
                // Removes the temporary successor lists and __orderTime marks so they are not left
                // in the task data, even when ordering fails.
                ClearSuccessorTasks();
            }
        }
        /// <summary>
        /// 根据起始日期排序一条任务
        /// </summary>
        /// <param name="task"></param>
        public void OrderTaskByStart(Hashtable task)
        {
            // This overwrites ProjectStartDate with the unadjusted project start, so a task's
            // proposed start is the raw date until it is snapped to a working day. The stored
            // value must be a DateTime or the cast throws.
            ProjectStartDate = (DateTime)DataProject["StartDate"];
            OrderTaskByStart(task, ProjectStartDate);
        }
        
        /// <summary>
        /// 根据起始日期排序一条任务, 起始日期是被汇总任务的限制日期
        /// </summary>
        /// <param name="task"></param>
        /// <param name="StartDate"></param>
        public void OrderTaskByStart(Hashtable task, DateTime StartDate)
        {
            // Remembers whether this call owns the successor-list setup. Only the outermost call
            // (isDefinedSuccessorTasks false) rolls up at the end, and clears the lists however it ends, even by an
            // early return or an exception. Nested calls leave the lists in place.
            bool isDefinedSuccessorTasks = IsSuccessorTasksCreated;
            try
            {
                // A standalone call builds the lists and rolls up summaries first, so the ancestor
                // ranges it reads reflect current child dates.
                if (!IsSuccessorTasksCreated)
                {
                    CreateSuccessorTasks();
                    SyncSummarys();
                }

                // Undated leaf tasks are skipped unless this is a cleared pass. Summary tasks
                // always go on, so their children are still ordered.
                if (task["Summary"].ToString() != "1" && task["Start"] == null && !OrderNull)
                {
                    return;
                }

                //起始排序日期
                DateTime proposedDate = CloneDate(StartDate);

                //排序初始化
                if (task["Summary"].ToString() != "1")
                {
                    // Summary tasks skip this block: their own dates come only from the roll-up.
                    ArrayList PredecessorLink = (ArrayList)task["PredecessorLink"];
                    if (PredecessorLink != null && PredecessorLink.Count > 0)
                    {
                        // MinValue comes back when some existing predecessor has not yet been
                        // ordered in this walk, or when no link points to an existing task. The
                        // task then keeps the inherited start. It is visited again once that
                        // predecessor is ordered and walks its successors.
                        DateTime PredecessorDate = GetLastStartDateByPredecessorLink(task);
                        if (PredecessorDate != DateTime.MinValue)
                        {
                            proposedDate = PredecessorDate;
                        }
                    }

                    task["Start"] = Project.Calendar.GetWorkingDate(proposedDate, true);
                    // Finish is derived from the snapped start and the Duration in working days.
                    task["Finish"] = Project.Calendar.GetFinish((DateTime)task["Start"], Convert.ToInt32(task["Duration"]));
              
                    //排序限制
                    LimitTaskByStart(task);
                }

                //相同的时间范围是不必排序的
                string time = Convert.ToDateTime(task["Start"]).Ticks + "-" + Convert.ToDateTime(task["Finish"]).Ticks;
                // An unchanged range stops the recursion here. Repeated visits through several
                // links, or a cycle of links, therefore end once dates settle.
                if (Convert.ToString(task["__orderTime"]) != time)
                {
                    task["__orderTime"] = time;

                    //排序后置任务
                    SyncSuccessorTasks(task);

                    //排序子任务
                    SyncChildrenTasksByStart(task);
                }

                // Only the call that built the lists rolls up summaries, once, after the whole
                // recursive walk.
                if (!isDefinedSuccessorTasks)
                {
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
        /// 计算方框列表向后关系
        /// </summary>
        private void CreateSuccessorTasks()
        {
            // The successor lists are rebuilt from scratch each time, from PredecessorLink on
            // every task.
            ArrayList TaskList = Project.GetTaskList();

            if (TaskList == null) return;

            int Count = TaskList.Count;
            //初始化任务单元
            for (int i = 0; i < Count; i++)
            {
                Hashtable Task = (Hashtable)TaskList[i];
                Task["SuccessorTasks"] = new ArrayList();
                Task.Remove("__orderTime");
                // Conflict is reset here and set again only by constraint or range corrections
                // during the pass.
                Task["Conflict"] = 0;
            }
            //匹配
            for (int i = 0; i < Count; i++)
            {
                Hashtable Task = (Hashtable)TaskList[i];
                ArrayList Links = (ArrayList)Task["PredecessorLink"];
                if (Links != null && Links.Count > 0)
                {
                    for (int j = 0, jcount = Links.Count; j < jcount; j++)
                    {
                        Hashtable Link = (Hashtable)Links[j];
                        string uid = Link["PredecessorUID"].ToString();
                        // A link whose predecessor UID is not found adds nothing. Duplicate links
                        // add the same successor twice.
                        Hashtable predecessor = Project.GetTaskByUID(uid);
                        if (predecessor != null)
                        {
                            ArrayList SuccessorTasks = (ArrayList)predecessor["SuccessorTasks"];
                            // A predecessor found by UID but absent from the task list would have
                            // no list yet, so one is created on demand.
                            if (SuccessorTasks == null)
                            {
                                SuccessorTasks = new ArrayList();
                                predecessor["SuccessorTasks"] = SuccessorTasks;
                            }
                            // The successor hashtable itself is stored, so updates through the
                            // list reach the real task.
                            SuccessorTasks.Add(Task);
                        }
                    }
                }
            }

            IsSuccessorTasksCreated = true;
        }
        private void ClearSuccessorTasks()
        {
            ArrayList TaskList = Project.GetTaskList();
            for (int i = 0, count = TaskList.Count; i < count; i++)
            {
                Hashtable Task = (Hashtable)TaskList[i];
                // Removing the marks as well lets a later pass start with every task unvisited.
                Task.Remove("SuccessorTasks");
                Task.Remove("__orderTime");
            }

            IsSuccessorTasksCreated = false;
        }

        private void SyncChildrenTasksByStart(Hashtable task)
        {
            ArrayList children = (ArrayList)task[NodesField];
            if (children == null) return;

            for (int i = 0, count = children.Count; i < count; i++)
            {
                Hashtable subTask = (Hashtable)children[i];

                // The child's allowed range comes from its ancestors. A MinValue start means no
                // ancestor bounds it, so the child starts from the project start instead.
                Hashtable summaryDate = GetSummaryLimitDate(subTask);
                DateTime start = (DateTime)summaryDate["Start"];

                if (start.Ticks != DateTime.MinValue.Ticks)
                {
                    OrderTaskByStart(subTask, start);
                }
                else
                {
                    OrderTaskByStart(subTask);
                }
            }
        }
        /// <summary>
        /// 排序后置任务
        /// </summary>
        /// <param name="task"></param>
        private void SyncSuccessorTasks(Hashtable task)
        {
            // Every task in the list has a successor list while the lists exist; a task outside it
            // may not, and the loop then throws.
            ArrayList list = (ArrayList)task["SuccessorTasks"];
            // Successors are ordered from the last linked to the first.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                Hashtable item = (Hashtable)list[i];
                OrderTaskByStart(item);
            }
            
        }
        //排序汇总任务
        private void SyncSummarys()
        {
            //根节点UID为空
            ArrayList list = Project.GetTaskNodes(Project.RootUID);
            OrderSummarys(list);
        }
        /// <summary>
        /// Returns, for a sibling list, the earliest Start, the latest Finish and the summed Work.
        /// Start stays MinValue and Finish stays MaxValue when no node has a Start. Child summaries
        /// are handled first, depth first, so each parent sees final child dates.
        /// </summary>
        private Hashtable OrderSummarys(ArrayList nodes)
        {
            DateTime startDate = DateTime.MinValue;
            DateTime finishDate = DateTime.MaxValue;
            int work = 0;
            foreach (Hashtable task in nodes)
            {
                //集合所有子任务的起止日期, 子任务的起止应在该任务的起止之间
                ArrayList children = Project.GetTaskNodes(task["UID"].ToString());
                if (children != null && children.Count > 0)
                {
                    Hashtable summaryDate = OrderSummarys(children);
                    DateTime summaryStart = (DateTime)summaryDate["Start"];
                    DateTime summaryFinish = (DateTime)summaryDate["Finish"];

                    // A FixedDate summary keeps its own dates. It still gets clamped to its
                    // ancestors' range, and its Work still comes from its children.
                    if (task["FixedDate"].ToString() != "1")
                    {
                        // A summary whose children have no dates keeps whatever dates it has.
                        if (summaryStart != DateTime.MinValue && summaryFinish != DateTime.MaxValue)
                        {
                            DateTime consDate = DateTime.MinValue;
                            if (task["ConstraintDate"] != null)
                            {
                                consDate = (DateTime)task["ConstraintDate"];
                            }
                            // The constraint date is truncated to midnight, so comparisons work on
                            // whole days.
                            consDate = new DateTime(consDate.Year, consDate.Month, consDate.Day);

                            int consType = Convert.ToInt32(task["ConstraintType"].ToString());
                            switch (consType)
                            { 
                                case Project.CONSTRAINT_TYPES.ASAP:
                                case Project.CONSTRAINT_TYPES.ALAP:  
                                    
                                    break;
                                default :

                                    if (consDate == DateTime.MinValue)
                                    {
                                        // Every type other than ASAP and ALAP needs a
                                        // ConstraintDate. Without one it truncates to MinValue
                                        // and fails here.
                                        throw new Exception("任务 " + task["Name"] + " 有非宽松限制类型, 必须有限制日期");
                                    }
                                    break;
                            }

                            switch (consType)
                            {
                                case Project.CONSTRAINT_TYPES.MustStartOn:  //必须开始
                                   
                                    summaryStart = Project.Calendar.GetWorkingDate(consDate, true);
                                    break;
                                case Project.CONSTRAINT_TYPES.MustFinishOn:  //必须完成
                                    
                                    summaryFinish = Project.Calendar.GetWorkingDate(consDate, false);
                                    break;
                                case Project.CONSTRAINT_TYPES.StartNoLaterThanDate:  //不晚于
                                    
                                    // For example, if the children start on day 12 and the
                                    // constraint says no later than day 10, the summary start
                                    // moves to the working date found from day 10, truncated to
                                    // midnight.
                                    if (summaryStart > consDate)
                                    {
                                        summaryStart = Project.Calendar.GetWorkingDate(consDate, false);
                                        summaryStart = new DateTime(summaryStart.Year, summaryStart.Month, summaryStart.Day);
                                    }
                                    break;
                                case Project.CONSTRAINT_TYPES.FinishNoEarlyThan:  //完成不早于
                                    
                                    DateTime date6 = new DateTime(summaryFinish.Year, summaryFinish.Month, summaryFinish.Day);
                                    if (date6 < consDate)
                                    {
                                        summaryFinish = Project.Calendar.GetWorkingDate(consDate, true);
                                        summaryFinish = new DateTime(summaryFinish.Year, summaryFinish.Month, summaryFinish.Day, 23, 23, 59);
                                    }
                                    break;
                            }

                            task["Start"] = summaryStart;
                            task["Finish"] = summaryFinish;
                            // Duration is recomputed as the working days spanned, so it stays
                            // consistent with the new dates.
                            task["Duration"] = Project.Calendar.GetWorkingDays(summaryStart, summaryFinish);
                        }
                    }

                    // For a summary, LimitTaskByStart skips the constraint block and only clamps
                    // the dates to the ancestors' range.
                    LimitTaskByStart(task);
                    // Work is replaced by the children's sum, not added to the summary's own
                    // value.
                    task["Work"] = summaryDate["Work"];
                }

                if (task["Start"] != null)
                {
                    DateTime start = (DateTime)task["Start"];
                    DateTime finish = (DateTime)task["Finish"];

                    // MinValue doubles as "not yet set", so the first dated node always sets the
                    // earliest start.
                    if (startDate == DateTime.MinValue || startDate.Ticks > start.Ticks)
                    {
                        startDate = CloneDate(start);
                    }
                    if (finishDate == DateTime.MaxValue || finishDate.Ticks < finish.Ticks)
                    {
                        finishDate = CloneDate(finish);
                    }
                }

                if (task["Work"] != null)
                {
                    // Rolled-up summaries contribute their own summed Work, so Work totals up the
                    // whole tree.
                    work += Convert.ToInt32(task["Work"]);
                }
            }

            Hashtable time = new Hashtable();
            time["Start"] = startDate;
            time["Finish"] = finishDate;
            time["Work"] = work;
 
            return time;
        }

        /// <summary>
        /// Returns the latest start that any predecessor link requires, in working days. It returns
        /// MinValue when there are no links, when all linked tasks are missing, or when any linked
        /// task is still unordered.
        /// </summary>
        private DateTime GetLastStartDateByPredecessorLink(Hashtable task)
        {
            DateTime proposedDate = DateTime.MinValue;

            ArrayList PredecessorLink = (ArrayList)task["PredecessorLink"];
            if (PredecessorLink == null || PredecessorLink.Count == 0) return proposedDate;

            // Duration is needed by the finish-to-finish and start-to-finish types, which derive
            // the start back from a finish.
            int duration = Convert.ToInt32(task["Duration"].ToString());

            for (int i = 0, count = PredecessorLink.Count; i < count; i++)
            {
                Hashtable link = (Hashtable)PredecessorLink[i];
                Hashtable predecessor = Project.GetTaskByUID(link["PredecessorUID"].ToString());
                if (predecessor == null)
                {
                    //没有前置任务就意味着删除, 不应影响后置任务
                    continue;
                }
                // One unordered predecessor is enough to defer the whole task. The task is not
                // placed until all its predecessors have dates from this walk.
                if (predecessor["__orderTime"] == null)
                {
                    return DateTime.MinValue;
                }

                DateTime preStart = CloneDate(predecessor["Start"]);
                DateTime preFinish = CloneDate(predecessor["Finish"]);

                switch (Convert.ToInt32(link["Type"].ToString()))
                { 
                    case 0:         // 完成－完成

                        preStart = Project.Calendar.GetStart(preFinish, duration);

                        break;

                    case 1:         // 完成－开始
                       
                        // For example, a predecessor finishing on day 5 gives a start at the
                        // working date found from day 6.
                        preStart = Project.Calendar.GetWorkingDate(preFinish.AddDays(1), true);

                        break;

                    case 2:         // 开始－完成

                        preFinish = Project.Calendar.GetWorkingDate(preStart.AddDays(-1), false);
                        preStart = Project.Calendar.GetStart(preFinish, duration);

                        break;
                    case 3:         // 开始－开始

                        break;

                }

                // A missing LinkLag converts to 0 and is ignored. Otherwise the candidate start is
                // shifted by that many working days.
                int link_lag = Convert.ToInt32(link["LinkLag"]);
                if (link_lag != 0)
                {
                    preStart = Project.Calendar.GetWorkingStartDate(preStart, link_lag);
                }

                // The latest candidate across all links wins, so the task satisfies every link at
                // once.
                if (proposedDate == DateTime.MinValue || proposedDate.Ticks < preStart.Ticks)
                {
                    proposedDate = preStart;
                }
            }

            return proposedDate;
        }

        /// <summary>
        /// 根据任务起始日期进行排序, 并根据任务限制进行排序
        /// </summary>
        /// <param name="task"></param>
        private void LimitTaskByStart(Hashtable task)
        {
            // A task without both dates has nothing to constrain.
            if (task["Start"] == null || task["Finish"] == null) return;

            //限制前面操作可能将时间标准化为 DateTime
            DateTime start = CloneDate(task["Start"]); 
            DateTime finish = CloneDate(task["Finish"]);
            int duration = Convert.ToInt32(task["Duration"]); // days

            // Summary tasks skip their own constraint here, since the roll-up applies it to them.
            if (task["Summary"].ToString() != "1")
            {
                DateTime consDate = DateTime.MinValue;
                if (task["ConstraintDate"] != null)
                {
                    consDate = (DateTime)task["ConstraintDate"];
                }
                consDate = new DateTime(consDate.Year, consDate.Month, consDate.Day);

                int consType = Convert.ToInt32(task["ConstraintType"].ToString());
                switch (consType)
                {
                    case Project.CONSTRAINT_TYPES.ASAP:
                    case Project.CONSTRAINT_TYPES.ALAP:

                        break;
                    default:

                        if (consDate == DateTime.MinValue)
                        {
                            throw new Exception("任务 " + task["Name"] + " 有非宽松限制类型, 必须有限制日期");
                        }

                        break;
                }

                switch (consType)
                {
                    case Project.CONSTRAINT_TYPES.ASAP:  // 越快越好

                        break;
                    case Project.CONSTRAINT_TYPES.ALAP:  // 越晚越好

                        break;
                    case Project.CONSTRAINT_TYPES.MustStartOn:  // "必须开始于"
                        // Only the start is set here; the finish is recomputed from it further
                        // down.
                        start = Project.Calendar.GetWorkingDate(consDate, true);
                        
                        break;
                    case Project.CONSTRAINT_TYPES.MustFinishOn:  // "必须完成于"

                        finish = Project.Calendar.GetWorkingDate(consDate, false);
                        // The start is derived back from the fixed finish. Recomputing the finish
                        // from that start further down should land on the same finish.
                        start = Project.Calendar.GetStart(finish, duration);

                        break;
                    case Project.CONSTRAINT_TYPES.StartNoEarlyThanDate:  // "不早于"

                        if (start.Ticks < consDate.Ticks)
                        {
                            start = Project.Calendar.GetWorkingDate(consDate, true);
                        }

                        break;
                    case Project.CONSTRAINT_TYPES.StartNoLaterThanDate:  // "不晚于"

                        if (start.Ticks > consDate.Ticks)
                        {
                            start = Project.Calendar.GetWorkingDate(consDate, false);
                            start = new DateTime(start.Year, start.Month, start.Day);
                        }

                        break;
                    case Project.CONSTRAINT_TYPES.FinishNoEarlyThan:  // "完成不早于"

                        DateTime date6 = new DateTime(finish.Year, finish.Month, finish.Day);
                        if (date6.Ticks < consDate.Ticks)
                        {
                            finish = Project.Calendar.GetWorkingDate(consDate, true);
                            finish = new DateTime(finish.Year, finish.Month, finish.Day, 23, 23, 59);
                            start = Project.Calendar.GetStart(finish, duration);
                        }

                        break;
                    case Project.CONSTRAINT_TYPES.FinishNoLaterThan:  // "完成不晚于"

                        DateTime date7 = new DateTime(finish.Year, finish.Month, finish.Day);
                        if (date7.Ticks > consDate.Ticks)
                        {
                            finish = Project.Calendar.GetWorkingDate(consDate, false);
                            start = Project.Calendar.GetStart(finish, duration);
                        }

                        break;

                }
            }

            //以任务开始计算结束日期
            finish = Project.Calendar.GetFinish(start, duration);

            // These bounds come from the ancestors and never from the task itself.
            Hashtable date = GetSummaryLimitDate(task);

            DateTime linkStart = (DateTime)date["Start"];
            DateTime linkFinish = (DateTime)date["Finish"];
            
            //对其所在汇总任务的开始范围, 注意: 
            //这些限制是相对于排序效率考虑的, 本质上这些限制发生的情况被总结为根限制,
            //计算根任务限制即可得到各任务的限制, 但由于所有子任务都有这样的限制, 因此简化排除逻辑
            if (start.Ticks < linkStart.Ticks)
            {
                start = linkStart;
                finish = Project.Calendar.GetFinish(start, duration);
            }
            // When the task overruns the range, it is pulled back to end at the range finish. If
            // that pushes the start before the range, the duration is shrunk to fit. For example,
            // a 15-day task in a range from day 10 to day 20 ends on day 20, starts on day 10, and
            // its Duration is rewritten to the working days between them.
            if (finish.Ticks > linkFinish.Ticks)
            {
                finish = linkFinish;

                //以任务结束计算开始日期
                start = Project.Calendar.GetStart(finish, duration); 

                if (start.Ticks < linkStart.Ticks)
                {
                    task["Duration"] = duration = Project.Calendar.GetWorkingDays(linkStart, finish);
                    start = linkStart;
                }

            }
            
            //计算排序结果并最后修复, 判断时计算结果计算结果中含修正的部分, 因此需要审查比较
            if (Convert.ToDateTime(task["Start"]).Ticks != start.Ticks ||
                Convert.ToDateTime(task["Finish"]).Ticks != finish.Ticks)
            {
                // The corrected start is snapped to a working date, and the finish is rebuilt from
                // it with the possibly shrunken duration.
                task["Start"] = Project.Calendar.GetWorkingDate(start, true);
                task["Finish"] = Project.Calendar.GetFinish((DateTime)task["Start"], duration);

                ArrayList PredecessorLink = (ArrayList)task["PredecessorLink"];
                if (PredecessorLink != null && PredecessorLink.Count > 0)
                {
                    //任务存在排序问题
                    task["Conflict"] = 1;
                }

            }
        }

        /// <summary>
        /// 计算子任务可用的起止日期范围
        /// </summary>
        /// <param name="task">子任务</param>
        /// <returns></returns>
        private Hashtable GetSummaryLimitDate(Hashtable task)
        {
            DateTime start = DateTime.MinValue;
            DateTime finish = DateTime.MaxValue;

            // The walk is by UID, so the task must have one.
            ArrayList ancestors = Project.GetAncestors(task["UID"].ToString());
            // Reversing the ancestor list makes the nearest summary come first, assuming
            // GetAncestors lists from the root down. Each summary can only narrow the range, so
            // the latest start and the earliest finish win.
            ancestors.Reverse();
            foreach (Hashtable summary in ancestors)
            {
                int type = Convert.ToInt32(summary["FixedDate"]);
                // A fixed-date summary with dates caps the range with its own dates, and the walk
                // stops. Ancestors above it no longer narrow the range.
                if (type != 0 && summary["Start"] != null && summary["Finish"] != null)
                {
                    start = new DateTime(Math.Max(start.Ticks, ((DateTime)summary["Start"]).Ticks));
                    finish = new DateTime(Math.Min(finish.Ticks, ((DateTime)summary["Finish"]).Ticks));
                    
                    break;
                }

                DateTime consDate = DateTime.MinValue;
                if (summary["ConstraintDate"] != null)
                {
                    consDate = (DateTime)summary["ConstraintDate"];
                }
                // The same whole-day truncation is used here as in the other constraint checks.
                consDate = new DateTime(consDate.Year, consDate.Month, consDate.Day);

                int consType = Convert.ToInt32(summary["ConstraintType"].ToString());

                switch (consType)
                {
                    case Project.CONSTRAINT_TYPES.ASAP:
                    case Project.CONSTRAINT_TYPES.ALAP:

                        break;
                    default:

                        if (consDate == DateTime.MinValue)
                        {
                            throw new Exception("任务 " + summary["Name"] + " 有非宽松限制类型, 必须有限制日期");
                        }
                        break;
                }

                switch (consType)
                {
                    // StartNoLaterThanDate and FinishNoEarlyThan are validated but give no bound
                    // for children.
                    case Project.CONSTRAINT_TYPES.ASAP:

                        break;

                    case Project.CONSTRAINT_TYPES.ALAP:
                        break;

                    case Project.CONSTRAINT_TYPES.MustStartOn:  // 必须开始于
                        start = new DateTime(Math.Max(start.Ticks, Project.Calendar.GetWorkingDate(consDate, true).Ticks));
                        break;

                    case Project.CONSTRAINT_TYPES.MustFinishOn:  // 必须完成于

                        finish = new DateTime(Math.Min(finish.Ticks, Project.Calendar.GetWorkingDate(consDate, false).Ticks));
                        break;

                    case Project.CONSTRAINT_TYPES.StartNoEarlyThanDate:  // 不早于
                        start = new DateTime(Math.Max(start.Ticks, Project.Calendar.GetWorkingDate(consDate, true).Ticks));
                        break;

                    case Project.CONSTRAINT_TYPES.FinishNoLaterThan:  // 完成不晚于

                        finish = new DateTime(Math.Min(finish.Ticks, Project.Calendar.GetWorkingDate(consDate, false).Ticks));
                        break;
                }

            }

            Hashtable date = new Hashtable();
            date["Start"] = start;
            date["Finish"] = finish;

            return date;
        }

        private DateTime CloneDate(object date)
        {
            // The value must be a boxed DateTime; null or any other type throws. The copy is built
            // from ticks alone, so its Kind is Unspecified.
            return new DateTime(((DateTime)date).Ticks);
        }
    }
}
