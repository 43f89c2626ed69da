/*
 * Builds the paged, collapsible task view of a project. GetView reads a CollapsedView table
 * holding a row window, a list of summary-task UIDs and an ExpandedAll flag. It expands the
 * ancestors of an optional start task through ExpandAncestor, flattens the task list with
 * GetCollapsedTaskView, and moves the window to the start task with GetIndexInList. It then
 * returns the tasks in the window, the number of visible rows, the date range of the visible tasks
 * and the tasks outside the window that links need. The _ViewIndex key written by
 * GetCollapsedTaskView is the shared state these later steps rely on.
 */
namespace MeltaZa.Data
{
    using System;
    using System.Collections;
    using MeltaZa.Utils;

    /// <summary>
    /// 用于创建一个字典解析的项目内容
    /// <para>用于对项目视图操作</para>
    /// </summary>
    public class ProjectView
    {
        protected Project project;

        private string NodesField = "children";
        public ProjectView(Project project)
        {
            this.project = project;
            NodesField = project.NodesField;
        }

        /// <summary>
        /// 获取任务视图
        /// </summary>
        public Hashtable GetView(Hashtable CollapsedView)
        {
            int StartRow = Convert.ToInt32(CollapsedView["StartRow"]);
            int EndRow = Convert.ToInt32(CollapsedView["EndRow"]);
            bool ExpandedAll = Convert.ToBoolean(CollapsedView["ExpandedAll"]);
            // Nodes is a list of summary UIDs whose meaning depends on ExpandedAll: when true it
            // lists collapsed summaries, when false it lists expanded ones. It must not be null,
            // since GetCollapsedTaskView reads its count.
            System.Collections.ArrayList Nodes = CollapsedView["Nodes"] as System.Collections.ArrayList;

            System.Collections.Hashtable obj = project.GetDataView();
            System.Collections.ArrayList Tasks = project.GetTaskList();
            // A shallow copy of the full list is kept because Tasks is about to be replaced by the
            // collapsed list, and the link search below walks every task, not just the visible
            // ones.
            System.Collections.ArrayList OldTasks = (ArrayList)Tasks.Clone();
            string StartTaskUID = Convert.ToString(CollapsedView["StartTaskUID"]);
            if (!string.IsNullOrEmpty(StartTaskUID))
            {
                // ExpandAncestor edits Nodes in place, so the start task becomes visible and the
                // changed list goes back to the caller inside CollapsedView.
                ExpandAncestor(StartTaskUID, Tasks, ExpandedAll, Nodes);
            }
            Tasks = GetCollapsedTaskView(Tasks, ExpandedAll, Nodes);
            if (!string.IsNullOrEmpty(StartTaskUID))
            {
                int pos = GetIndexInList(StartTaskUID, Tasks);
                if (pos != -1)
                {
                    // Moves the window so it begins at the start task while keeping its length.
                    // Example: StartRow 10, EndRow 29 and the start task at row 45 give StartRow
                    // 45 and EndRow 64, written back to CollapsedView. If the UID is not in the
                    // collapsed list, the window stays as sent.
                    EndRow = pos + (EndRow - StartRow);
                    StartRow = pos;
                    CollapsedView["StartRow"] = StartRow;
                    CollapsedView["EndRow"] = EndRow;
                }
            }
            // TaskCount is the number of visible rows after collapsing, not the number of tasks in
            // the project.
            int TaskCount = Tasks.Count;
            System.DateTime StartDate = (System.DateTime)obj["StartDate"];
            System.DateTime FinishDate = (System.DateTime)obj["FinishDate"];
            System.Collections.Hashtable OldTasksMap = new System.Collections.Hashtable();
            int i = 0;
            int count = Tasks.Count;
            // The range starts at the project's own dates and is widened by the planned and actual
            // dates of each visible task; tasks hidden under a collapsed summary do not affect it.
            // OldTasksMap likewise ends up holding only visible tasks, keyed by UID.
            while (i < count)
            {
                Hashtable FTask = (Hashtable)Tasks[i];
                if (!StringUtil.IsNullOrEmpty(FTask["Start"]))
                {
                    System.DateTime start = (System.DateTime)FTask["Start"];
                    if (start < StartDate) StartDate = start;
                }
                if (!StringUtil.IsNullOrEmpty(FTask["ActualStart"]))
                {
                    System.DateTime start = (System.DateTime)FTask["ActualStart"];
                    if (start < StartDate) StartDate = start;
                }
                if (!StringUtil.IsNullOrEmpty(FTask["Finish"]))
                {
                    System.DateTime finish = (System.DateTime)FTask["Finish"];
                    if (finish > FinishDate) FinishDate = finish;
                }
                if (!StringUtil.IsNullOrEmpty(FTask["ActualFinish"]))
                {
                    System.DateTime finish = (System.DateTime)FTask["ActualFinish"];
                    if (finish > FinishDate) FinishDate = finish;
                }
                OldTasksMap[FTask["UID"].ToString()] = FTask;
                i++;
            }
            System.Collections.ArrayList ATasks = new ArrayList();
            System.Collections.Hashtable TasksMap = new System.Collections.Hashtable();

            // Rows StartRow through EndRow are both included, and the loop stops at the end of the
            // list, so an EndRow past the last row gives a shorter page. StartRow must not be
            // negative.
            int k = StartRow;
            while (true)
            {
                if (k > EndRow) break;
                if (k >= Tasks.Count) break;
                Hashtable Task = (Hashtable)Tasks[k];
                if (Task == null) { k++; continue; }
                ATasks.Add(Task);
                TasksMap[Task["UID"].ToString()] = Task;

                System.Collections.ArrayList PredecessorLinks = (ArrayList)Task["PredecessorLink"];
                if (PredecessorLinks != null && PredecessorLinks.Count > 0)
                {
                    // Each link of a task on the page gets the predecessor's ID and Name copied
                    // into it, which changes the link tables held by the project.
                    foreach (Hashtable PredecessorLink in PredecessorLinks)
                    {

                        string PredecessorUID = PredecessorLink["PredecessorUID"].ToString();
                        Hashtable PredecessorTask = project.GetTaskByUID(PredecessorUID);
                        PredecessorLink["PredecessorID"] = PredecessorTask["ID"];
                        PredecessorLink["PredecessorName"] = PredecessorTask["Name"];
                    }
                }
                k++;
            }
            System.Collections.ArrayList LinkTasks = new ArrayList();
            int MinViewIndex = -1;
            int MaxViewIndex = -1;

            // With an empty page both indexes stay -1 and no link tasks are searched for.
            if (ATasks.Count > 0)
            {
                // The page is a contiguous slice of the collapsed list, so the first and last
                // _ViewIndex bound every row shown.
                MinViewIndex = Convert.ToInt32((ATasks[0] as Hashtable)["_ViewIndex"]);
                MaxViewIndex = Convert.ToInt32((ATasks[ATasks.Count - 1] as Hashtable)["_ViewIndex"]);

                int t = 0;
                int tcount = OldTasks.Count;
                while (t < tcount)
                {
                    Hashtable Task = (Hashtable)OldTasks[t];
                    string UID = Task["UID"].ToString();
                    // Tasks hidden by the collapse carry no _ViewIndex and are skipped here;
                    // hidden predecessors fail the OldTasksMap lookup or the _ViewIndex test
                    // below.
                    if (!Task.Contains("_ViewIndex")) { t++; continue; }
                    int TaskViewIndex = Convert.ToInt32(Task["_ViewIndex"]);
                    System.Collections.ArrayList PredecessorLinks = (ArrayList)Task["PredecessorLink"];
                    if (PredecessorLinks != null && PredecessorLinks.Count > 0)
                    {
                        foreach (Hashtable PredecessorLink in PredecessorLinks)
                        {

                            string PredecessorUID = PredecessorLink["PredecessorUID"].ToString();
                            Hashtable PredecessorTask = (Hashtable)OldTasksMap[PredecessorUID];
                            if (PredecessorTask == null || !PredecessorTask.Contains("_ViewIndex")) continue;
                            int PredecessorViewIndex = Convert.ToInt32(PredecessorTask["_ViewIndex"]);
                            // The empty branch skips links whose two ends lie on the same side of
                            // the page. Every other link touches or crosses the page, and its ends
                            // outside the page go into LinkTasks. Example: with page view indexes
                            // 20 to 39, a task at 45 with a predecessor at 42 is skipped; with one
                            // at 25 only the task is added; with one at 10 both are added.
                            if ((TaskViewIndex < MinViewIndex || TaskViewIndex > MaxViewIndex) && (PredecessorViewIndex < MinViewIndex || PredecessorViewIndex > MaxViewIndex) &&
                                (TaskViewIndex >= MinViewIndex || PredecessorViewIndex <= MaxViewIndex) && (PredecessorViewIndex >= MinViewIndex || TaskViewIndex <= MaxViewIndex)
                                )
                            {

                            }
                            else
                            {
                                // TasksMap holds the UIDs on the page, so ends already shown are
                                // not repeated, and Contains keeps each link task listed once.
                                if (TasksMap[UID] == null)
                                {
                                    if (!LinkTasks.Contains(Task))
                                    {
                                        LinkTasks.Add(Task);
                                    }
                                }
                                if (TasksMap[PredecessorUID] == null)
                                {
                                    if (!LinkTasks.Contains(PredecessorTask))
                                    {
                                        LinkTasks.Add(PredecessorTask);
                                    }
                                }
                            }
                        }
                    }
                    t++;
                }
            }

            // The project's data view table is returned with these keys set; CollapsedView carries
            // the possibly moved window and the edited Nodes back to the caller.
            obj["Tasks"] = ATasks;
            obj["TaskCount"] = TaskCount;
            obj["ViewStartDate"] = StartDate;
            obj["ViewFinishDate"] = FinishDate;
            obj["LinkTasks"] = LinkTasks;
            obj["CollapsedView"] = CollapsedView;
            return obj;
        }
        /// <summary>
        /// 获取折叠后的任务清单
        /// </summary>
        protected System.Collections.ArrayList GetCollapsedTaskView(System.Collections.ArrayList Tasks, bool ExpandedAll, ArrayList Nodes)
        {
            // Tops turns the Nodes list into a lookup by UID.
            System.Collections.Hashtable Tops = new Hashtable();
            int i = 0;
            int count = Nodes.Count;
            while (i < count)
            {
                Tops[Nodes[i]] = 1;
                i++;
            }

            System.Collections.ArrayList ATasks = new ArrayList();
            // Top holds the outline level of the summary being collapsed, or -1 when none is.
            // Tasks deeper than it are skipped, and the first task at the same or a shallower
            // level ends the collapse and is shown. Example: a collapsed level-1 summary hides the
            // level-2 and level-3 rows after it until the next level-1 task, so the list must be
            // in outline order.
            int Top = -1;
            i = 0;
            count = Tasks.Count;
            while (i < count)
            {
                Hashtable Task = (Hashtable)Tasks[i];
                string UID = Task["UID"].ToString();
                // A task hidden by this view must not keep the row of an earlier one.
                Task.Remove("_ViewIndex");
                int Summary = Convert.ToInt32(Task["Summary"]);
                int OutlineLevel = Convert.ToInt32(Task["OutlineLevel"]);
                // Every summary is first marked expanded, and only one that starts a collapse is
                // set to 0 below, so a summary hidden inside a collapsed parent keeps 1.
                if (Summary == 1)
                {
                    Task["expanded"] = 1;
                }
                else
                {
                    Task.Remove("expanded");
                }

                if (Top != -1)
                {
                    if (OutlineLevel > Top)
                    {
                        //继续折叠
                    }
                    else
                    {
                        //展开
                        Top = -1;
                        ATasks.Add(Task);
                    }
                }
                else
                {
                    ATasks.Add(Task);
                }

                // A collapse can start only when none is active, so summaries inside a hidden
                // region are never checked, while the row that just ended a collapse can start a
                // new one.
                if (Top == -1 && Summary == 1)
                {
                    if (ExpandedAll)
                    {
                        if (Tops[UID] != null)
                        {
                            Top = OutlineLevel;
                            Task["expanded"] = 0;
                        }
                    }
                    else
                    {
                        if (Tops[UID] == null)
                        {
                            Top = OutlineLevel;
                            Task["expanded"] = 0;
                        }
                    }
                }
                i++;
            }

            i = 0;
            count = ATasks.Count;
            while (i < count)
            {
                Hashtable Task = (Hashtable)ATasks[i];
                // _ViewIndex is the row in the collapsed list; GetView relies on these values for
                // paging and cross-page links. Hidden tasks have none.
                Task["_ViewIndex"] = i;
                i++;
            }

            return ATasks;
        }

        /// <summary>
        /// 展开祖先节点
        /// </summary>
        protected void ExpandAncestor(string TaskUID, System.Collections.ArrayList Tasks, bool ExpandedAll, ArrayList Nodes)
        {
            // The target's outline number is compared with each task's outline number plus a dot.
            // Example: for target 1.2.3, tasks 1 and 1.2 match as ancestors, while 1.20 and 1.2.3
            // do not, since neither 1.20. nor 1.2.3. is a prefix of it.
            Hashtable FTask = project.GetTaskByUID(TaskUID);

            string OutlineNumber = FTask["OutlineNumber"].ToString();
            int i = 0, count = Tasks.Count;
            while (i < count)
            {
                Hashtable Task = (Hashtable)Tasks[i];
                string UID = Task["UID"].ToString();
                string AncestorOutlineNumber = Task["OutlineNumber"].ToString() + ".";
                if (OutlineNumber.IndexOf(AncestorOutlineNumber) == 0)
                {

                    // Expanding means removing the UID when Nodes lists collapsed summaries and
                    // adding it once when Nodes lists expanded ones.
                    if (ExpandedAll)
                    {
                        Nodes.Remove(UID);
                    }
                    else
                    {
                        if (Nodes.IndexOf(UID) == -1)
                            Nodes.Add(UID);
                    }
                }
                // The scan ends at the target itself, which finds every ancestor only when
                // ancestors come before it in the list.
                if (Task["UID"].ToString() == TaskUID)
                {
                    break;
                }
                i++;
            }
        }

        /// <summary>
        /// Returns the position of the first task with the given UID by a linear scan, or -1 when
        /// no task in the list has it.
        /// </summary>
        protected int GetIndexInList(string TaskUID, ArrayList Tasks)
        {
            int i = 0; int count = Tasks.Count;
            while (i < count)
            {
                Hashtable Task = (Hashtable)Tasks[i];
                string UID = Task["UID"].ToString();
                if (UID == TaskUID)
                    return i;
                i++;
            }
            return -1;
        }
    }
}
