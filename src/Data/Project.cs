/*
 * Holds a project as nested hashtables and keeps derived indexes over its task tree. Creating or
 * loading a project runs InitProject, which builds a synthetic root task, picks the calendar,
 * creates the ordering and critical-path helpers and then calls SyncTasks. SyncTasks renumbers the
 * tree, flattens it into TaskList, rebuilds the UID, ID and resource lookups and prunes
 * predecessor links. Lookups such as GetTaskByUID, GetParentTask and GetTaskAllNodes read that
 * state, so after structural edits SyncTasks must run again, as OrderProjectByStart does.
 * GetDataView, GetCollapsedView and the static Encode reshape the data for output.
 */
using System;
using System.Web;
using System.Collections;
using MeltaZa.Utils;
namespace MeltaZa.Data
{
    public class Project
    {
        /// <summary>
        /// The raw project: "Tasks" holds the top-level task hashtables, each nesting its children
        /// under NodesField.
        /// </summary>
        protected Hashtable DataProject;

        /// <summary>
        /// Synthetic task with UID RootUID whose children are the top-level tasks; it is stored in
        /// HashedTasks, so top-level tasks resolve it as their parent.
        /// </summary>
        protected Hashtable TaskRoot;
        /// <summary>
        /// Pre-order flat list of every real task, rebuilt by SyncTasks; the root is not in it.
        /// </summary>
        protected ArrayList TaskList;
        public string LastSaved;
        protected ProjectView View;
        protected ProjectValidator Validator;
        public ProjectCalendar Calendar;
        protected ProjectOrder Order;
        protected ProjectCritical Critical;
        protected Hashtable HashedResources;
        /// <summary>
        /// Read by GetSummaryView; GetCollapsedView overwrites it, so it persists into later view
        /// calls on the same instance.
        /// </summary>
        public bool ShowSummary
        {
            get
            {
                return _ShowSummary;
            }
            set
            {
                _ShowSummary = value;
            }
        }
        /// <summary>
        /// Key under which each task keeps its child task list.
        /// </summary>
        public string NodesField = "children";
        /// <summary>
        /// Task ConstraintType values, the same numbers as in Project XML.
        /// </summary>
        public class CONSTRAINT_TYPES
        {
            public const int ASAP = 0;
            public const int ALAP = 1;
            public const int MustStartOn = 2;
            public const int MustFinishOn = 3;
            public const int StartNoEarlyThanDate = 4;
            public const int StartNoLaterThanDate = 5;
            public const int FinishNoEarlyThan = 6;
            public const int FinishNoLaterThan = 7;
        }
        private bool _ShowSummary = true;
        /// <summary>
        /// Keyed by UID string and including the root; HashedIDTasks is keyed by the ID as a
        /// string.
        /// </summary>
        protected Hashtable HashedTasks = new Hashtable();
        protected Hashtable HashedIDTasks = new Hashtable();
        public readonly string RootUID = "-1";
        protected string RootParentTaskUID = "-1";
        public bool Logic = false;
        /// <summary>
        /// Next ID handed out by SyncTaskNodes; it resets to 1 at each top-level pass.
        /// </summary>
        protected int __TaskID = 1;
        protected bool _CanOrder = true;
        public Project()
        {
            // View and Validator must exist before NewProject, because InitProject ends in
            // SyncTasks, which calls the validator.
            View = new ProjectView(this);
            Validator = new ProjectValidator(this);
            NewProject();
        }
        public Hashtable GetCalendarByUID(string calendarUID)
        {
            if (DataProject == null) return null;
            ArrayList Calendars = DataProject["Calendars"] as ArrayList;
            // UIDs are compared as strings, so the decoded number 1 of the default calendar
            // matches the "1" stored in CalendarUID.
            foreach (Hashtable c in Calendars)
            {
                if (c["UID"].ToString() == calendarUID)
                {
                    return c;
                }
            }
            return null;
        }
        protected void NewProject()
        {
            Hashtable dataProject = new Hashtable();
            // A fresh project gets a new GUID, starts now and finishes one month later, with the
            // default calendar.
            dataProject["UID"] = Guid.NewGuid().ToString();
            dataProject["Name"] = "";
            dataProject["StartDate"] = System.DateTime.Now;
            dataProject["FinishDate"] = System.DateTime.Now.AddMonths(1);
            dataProject["CalendarUID"] = "1";
            dataProject["Calendars"] = GetDefaultCalendars();
            dataProject["Tasks"] = new ArrayList();
            dataProject["Departments"] = new ArrayList();
            dataProject["Principals"] = new ArrayList();
            DataProject = dataProject;
            InitProject();
        }
        protected ArrayList GetDefaultCalendars()
        {
            // One base calendar whose week days 2 to 6 are working and days 1 and 7 are not.
            return (ArrayList)JSON.Decode("[{UID: 1,IsBaseCalendar: 1,BaseCalendarUID:-1,Name: '',WeekDays: [{DayType: 1,DayWorking: 0},{DayType: 2,DayWorking: 1},{DayType: 3,DayWorking: 1},{DayType: 4,DayWorking: 1},{DayType: 5,DayWorking: 1},{DayType: 6,DayWorking: 1},{DayType: 7,DayWorking: 0}],Exceptions:[]}]");
        }
        public void Load(Hashtable dataProject)
        {
            // Throws when no project is given or when either StartDate or FinishDate is missing; a
            // missing UID is filled with a new GUID instead.
            if (dataProject == null) throw new System.Exception("没有找到项目");
            if (dataProject["UID"] == null) dataProject["UID"] = Guid.NewGuid().ToString();
            if (dataProject["StartDate"] == null || dataProject["FinishDate"] == null) throw new System.Exception("项目必须要有StartDate和FinishDate");
            DataProject = dataProject;
            InitProject();
        }
        protected void InitProject()
        {
            TaskRoot = new Hashtable();
            TaskRoot["UID"] = RootUID;
            TaskRoot["ParentTaskUID"] = RootParentTaskUID;
            TaskRoot["OutlineLevel"] = 0;
            // A shallow copy of the top-level list, replaced again inside SyncTasks.
            TaskRoot[NodesField] = GetTaskTree();
            ArrayList Calendars = DataProject["Calendars"] as ArrayList;
            if (Calendars == null)
            {
                Calendars = GetDefaultCalendars();
                DataProject["Calendars"] = Calendars;
                DataProject["CalendarUID"] = "1";
            }
            this.Calendar = new ProjectCalendar(GetCalendarByUID(DataProject["CalendarUID"].ToString()));
            this.Order = new ProjectOrder(this, DataProject);
            this.Critical = new ProjectCritical(this, DataProject);
            // Must run before SyncTasks, since MarkHashedTasks iterates the resource list.
            if (DataProject["Resources"] == null)
            {
                DataProject["Resources"] = new ArrayList();
            }
            SyncTasks();

        }
        public Hashtable GetData()
        {
            return DataProject;
        }
        /// <summary>
        /// Encodes the project with every task's children temporarily removed, so each task appears
        /// once in the flat "Tasks" and "LinkTasks" lists instead of also being nested. The
        /// children are restored afterwards, keyed by UID, so the in-memory tree is unchanged.
        /// </summary>
        protected string JSONEcodeProject(Hashtable project)
        {
            ArrayList Tasks = project["Tasks"] as ArrayList;
            ArrayList LinkTasks = project["LinkTasks"] as ArrayList;
            ArrayList mixTasks = new ArrayList();
            mixTasks.AddRange(Tasks);
            mixTasks.AddRange(LinkTasks);
            //暂存children
            Hashtable taskChildren = new Hashtable();
            for (int i = 0, k = mixTasks.Count; i < k; i++)
            {
                Hashtable task = mixTasks[i] as Hashtable;
                taskChildren[task["UID"]] = task[NodesField];
                task.Remove(NodesField);
            }
            string json = JSON.Encode(project);
            //恢复children
            for (int i = 0, k = mixTasks.Count; i < k; i++)
            {
                Hashtable task = mixTasks[i] as Hashtable;
                task[NodesField] = taskChildren[task["UID"]];
            }
            return json;
        }

        public Hashtable GetDataView()
        {
            ArrayList viewTaskList = GetTaskList();
            return GetDataView(viewTaskList);
        }
        public Hashtable GetDataView(ArrayList viewTaskList)
        {
            if (viewTaskList == null) viewTaskList = GetTaskList();
            Hashtable uIDs = new Hashtable();
            ArrayList tasks = new ArrayList();
            // Keeps only the first occurrence of each UID.
            for (int i = 0, k = viewTaskList.Count; i < k; i++)
            {
                Hashtable task = (Hashtable)viewTaskList[i];
                string UID = task["UID"].ToString();
                if (uIDs[UID] == null)
                {
                    uIDs[UID] = task;
                    tasks.Add(task);
                }
            }
            viewTaskList = tasks;

            // Tasks are taken out before the JSON round trip so only the other project data is
            // deep-copied. They are then put back, and the view's task list holds the original
            // task hashtables rather than copies.
            ArrayList origTasks = (ArrayList)DataProject["Tasks"];
            DataProject.Remove("Tasks");
            Hashtable viewProject = (Hashtable)JSON.Decode(JSON.Encode(DataProject));
            DataProject["Tasks"] = origTasks;
            viewTaskList = GetSummaryView(viewTaskList);
            viewTaskList = SortTaskTree(viewTaskList);
            viewProject["Tasks"] = viewTaskList;

            return viewProject;
        }
        /// <summary>
        /// Without summaries, only leaves remain. With summaries, every ancestor missing from the
        /// list is inserted just before the child it was reached from. E.g. for [C] with C under B
        /// under A, the reversed ancestors are [B, A]; B is marked to go before C and A before B;
        /// the inserts then give [B, C] and [A, B, C]. Insert order matters: B must already be in
        /// the list when A looks it up.
        /// </summary>
        protected ArrayList GetSummaryView(ArrayList Tasks)
        {
            if (!this.ShowSummary)
            {
                //去摘要任务

                ArrayList noSummaryTasks = new ArrayList();
                foreach (Hashtable task in Tasks)
                {
                    string isSummary = task["Summary"].ToString();
                    if (isSummary == "0" || isSummary == "false")
                    {
                        noSummaryTasks.Add(task);
                    }
                }
                Tasks = noSummaryTasks;
            }
            else
            {
                //显示摘要任务
                Hashtable uIDs = new Hashtable();
                for (int i = 0, k = Tasks.Count; i < k; i++)
                {
                    Hashtable t = Tasks[i] as Hashtable;
                    uIDs[t["UID"]] = t;
                }
                ArrayList Appends = new ArrayList();

                for (int i = 0, k = Tasks.Count; i < k; i++)
                {
                    Hashtable task = Tasks[i] as Hashtable;
                    ArrayList Ancestors = GetAncestors(task["UID"].ToString());
                    // GetAncestors returns top-level first, so reversing walks from the nearest
                    // parent outward.
                    Ancestors.Reverse();
                    Hashtable t = task;
                    foreach (Hashtable ancestor in Ancestors)
                    {
                        if (uIDs[ancestor["UID"]] == null)
                        {
                            uIDs[ancestor["UID"]] = ancestor;
                            Appends.Add(ancestor);
                            // Temporary marker naming the list item this ancestor must precede; it
                            // is removed once the ancestor is inserted.
                            ancestor["___after"] = t;
                        }
                        t = ancestor;
                    }
                }
                for (int i = 0, k = Appends.Count; i < k; i++)
                {
                    Hashtable append = Appends[i] as Hashtable;
                    int index = Tasks.IndexOf(append["___after"] as Hashtable);
                    if (index == -1) throw new System.Exception();
                    Tasks.Insert(index, append);
                    append.Remove("___after");
                }
            }
            return Tasks;

        }
        /// <summary>
        /// Rebuilds parent-child links under a temporary "__children" key, flattens the tree again
        /// from RootUID, then drops the temporary key so it is not left on the tasks.
        /// </summary>
        protected ArrayList SortTaskTree(ArrayList tasks)
        {
            tasks = Utils.Tree.ToTree(tasks, "__children", "UID", "ParentTaskUID");
            tasks = Utils.Tree.ToList(tasks, RootUID, "__children", "UID", "ParentTaskUID");
            foreach (Hashtable task in tasks)
            {
                task.Remove("__children");
            }
            return tasks;
        }
        public string GetCollapsedView(Hashtable Params)
        {
            // Stores the flag on the instance before building the view.
            ShowSummary = System.Convert.ToBoolean(Params["ShowSummary"]);
            Hashtable CollapsedView = (Hashtable)Params["CollapsedView"];
            Hashtable viewProject = View.GetView(CollapsedView);
            // SelectedTask is null when no UID is given or the UID is unknown.
            Hashtable SelectedTask = GetTaskByUID(System.Convert.ToString(Params["SelectedTaskUID"]));
            viewProject["SelectedTask"] = SelectedTask;

            string json = JSONEcodeProject(viewProject);
            return json;
        }
        public Hashtable GetTaskByUID(string taskUID)
        {
            if (string.IsNullOrEmpty(taskUID)) return null;
            return (Hashtable)HashedTasks[taskUID];
        }
        public Hashtable GetTaskByID(int taskID)
        {
            return (Hashtable)HashedIDTasks[taskID.ToString()];
        }
        public Hashtable GetResourceByUID(string resourceUID)
        {
            if (string.IsNullOrEmpty(resourceUID)) return null;
            return (Hashtable)HashedResources[resourceUID];

        }
        /// <summary>
        /// Returns the first link on the task whose predecessor matches, or null if the task or
        /// link is missing.
        /// </summary>
        public Hashtable GetPredecessorLink(string taskUID, string preTaskUID)
        {
            Hashtable task = GetTaskByUID(taskUID);
            if (task == null) return null;
            ArrayList predecessorLinkArr = (ArrayList)task["PredecessorLink"];
            if (predecessorLinkArr != null && predecessorLinkArr.Count > 0)
            {
                for (int i = 0, k = predecessorLinkArr.Count; i < k; i++)
                {
                    Hashtable predecessorLink = (Hashtable)predecessorLinkArr[i];
                    if (predecessorLink["PredecessorUID"].ToString() == preTaskUID)
                        return predecessorLink;
                }
            }
            return null;
        }
        public Hashtable GetParentTask(string taskUID)
        {
            Hashtable task = GetTaskByUID(taskUID);
            // For a top-level task this is TaskRoot; for TaskRoot itself the lookup of "-1"
            // returns TaskRoot again.
            return task == null ? null : HashedTasks[task["ParentTaskUID"]] as Hashtable;
        }
        public Hashtable GetParentTask(Hashtable task)
        {
            return GetParentTask(task != null ? task["UID"].ToString() : "");
        }
        public ArrayList GetTaskNodes(string taskUID)
        {
            Hashtable task = GetTaskByUID(taskUID);
            return task == null ? null : (task[NodesField] as ArrayList);
        }
        //获得task专门所有后代
        public ArrayList GetTaskAllNodes(string taskUID)
        {

            ArrayList descendants = new ArrayList();
            Hashtable task = GetTaskByUID(taskUID);
            if (task == null) return descendants;
            string p = task["OutlineNumber"].ToString() + ".";
            ArrayList tasks = GetTaskList();
            for (int i = 0, k = tasks.Count; i < k; i++)
            {
                Hashtable t = (Hashtable)tasks[i];
                string outlineNumber = t["OutlineNumber"].ToString();
                if (outlineNumber.IndexOf(p) == 0)
                {
                    descendants.Add(t);
                }
            }
            return descendants;
        }
        //父节点下的第index个
        public Hashtable GetTaskAt(string taskUID, int index)
        {
            Hashtable task = GetTaskByUID(taskUID);
            if (task == null) return null;
            ArrayList nodes = task[NodesField] as ArrayList;
            // The index must be within the child count.
            return nodes == null ? null : (nodes[index] as Hashtable);
        }
        //在父节点的索引位置
        public int IndexOfTask(Hashtable task)
        {
            return IndexOfTask(task == null ? "" : task["UID"].ToString());
        }
        public int IndexOfTask(string taskUID)
        {
            Hashtable task = GetTaskByUID(taskUID);
            if (task == null) return -1;
            Hashtable parentTask = GetParentTask(taskUID);
            if (parentTask == null) return -1;
            ArrayList nodes = parentTask[NodesField] as ArrayList;
            if (nodes == null) return -1;
            else return nodes.IndexOf(task);
        }
        /// <summary>
        /// Walks parents until the root or an unknown parent, then reverses, so the top-level
        /// ancestor comes first and the direct parent last; a top-level task gets an empty list.
        /// </summary>
        public ArrayList GetAncestors(string taskUID)
        {
            ArrayList ancestors = new ArrayList();
            while (true)
            {
                Hashtable parentTask = GetParentTask(taskUID);
                if (parentTask == null || parentTask == TaskRoot)
                {
                    break;
                }
                ancestors.Add(parentTask);
                taskUID = parentTask["UID"].ToString();
            }
            ancestors.Reverse();
            return ancestors;
        }
        public bool IsAncestor(string parentTaskUID, string taskUID)
        {
            // A task counts as its own ancestor, which SyncTasks uses to drop self-links as well.
            if (parentTaskUID == taskUID) return true;
            ArrayList Ancestors = GetAncestors(taskUID);
            for (int i = 0, k = Ancestors.Count; i < k; i++)
            {
                Hashtable t = Ancestors[i] as Hashtable;
                if (t["UID"].ToString() == parentTaskUID) return true;
            }
            return false;
        }
        protected void MarkHashedTasks(ArrayList Tasks)
        {
            HashedTasks = new Hashtable();
            HashedIDTasks = new Hashtable();
            for (int i = 0, k = Tasks.Count; i < k; i++)
            {
                Hashtable task = (Hashtable)Tasks[i];
                // Duplicate task UIDs, a task using the root UID, or duplicate resource UIDs each
                // throw; IDs are not checked, as SyncTaskNodes has just assigned them.
                if (HashedTasks[task["UID"].ToString()] != null) throw new System.Exception("任务UID必须唯一");
                HashedTasks[task["UID"].ToString()] = task;
                HashedIDTasks[task["ID"].ToString()] = task;
            }
            if (HashedTasks[TaskRoot["UID"]] != null) throw new System.Exception("根节点UID被使用");
            HashedTasks[TaskRoot["UID"].ToString()] = TaskRoot;

            HashedResources = new Hashtable();
            ArrayList Resources = (ArrayList)DataProject["Resources"];
            for (int i = 0, k = Resources.Count; i < k; i++)
            {
                Hashtable resource = (Hashtable)Resources[i];
                if (HashedResources[resource["UID"].ToString()] != null) throw new System.Exception("资源UID必须唯一");
                HashedResources[resource["UID"].ToString()] = resource;
            }
        }
        public ArrayList GetTaskList()
        {
            // A shallow copy: callers may reorder it freely but share the task hashtables.
            return (ArrayList)TaskList.Clone();
        }
        public ArrayList GetTaskTree()
        {
            ArrayList Tasks = DataProject["Tasks"] as ArrayList;
            return (ArrayList)Tasks.Clone();
        }
        //重置一些东西，如ID
        protected void SyncTasks()
        {
            // Order matters: numbering sets ParentTaskUID and Summary, which flattening, indexing
            // and link pruning all read.
            ArrayList Tasks = GetTaskTree();
            TaskRoot[NodesField] = Tasks;
            SyncTaskNodes(Tasks, 1, "", RootUID);
            TaskList = Utils.Tree.ToList(Tasks, RootUID, NodesField, "UID", "ParentTaskUID");
            MarkHashedTasks(TaskList);
            for (int i = 0, k = TaskList.Count; i < k; i++)
            {
                Hashtable task = TaskList[i] as Hashtable;
                if (task["Summary"].ToString() == "1")
                {
                    // Summary tasks lose all predecessor links.
                    task["PredecessorLink"] = new ArrayList();
                }
                else
                {
                    if (StringUtil.IsNullOrEmpty(task["PredecessorLink"]))
                    {
                        task["PredecessorLink"] = new ArrayList();
                    }
                    ArrayList PredecessorLinks = (ArrayList)task["PredecessorLink"];
                    if (PredecessorLinks != null && PredecessorLinks.Count > 0)
                    {
                        //逆循环，先从最大的位置remove，然后再从小一些的位置remove
                        for (int j = PredecessorLinks.Count - 1; j >= 0; j--)
                        {
                            Hashtable predecessorLink = PredecessorLinks[j] as Hashtable;
                            Hashtable preTask = GetTaskByUID(predecessorLink["PredecessorUID"].ToString());
                            //去除引用不合法的前置和摘要任务
                            if (preTask == null || preTask["Summary"].ToString() == "1")
                            {
                                PredecessorLinks.RemoveAt(j);
                            }
                            //去除父任务引用子任务或子任务引用父任务
                            else if (IsAncestor(task["UID"].ToString(), preTask["UID"].ToString())
                                ||
                                IsAncestor(preTask["UID"].ToString(), task["UID"].ToString()))
                            {
                                PredecessorLinks.RemoveAt(j);
                            }
                            else
                            {
                                // Surviving links get Type normalised to an int.
                                predecessorLink["Type"] = Convert.ToInt32(predecessorLink["Type"]);
                            }
                        }
                    }

                }
            }

            Validator.ValidProject(DataProject);

        }
        //设置任务等级和编号以及ParentTaskUID
        protected void SyncTaskNodes(ArrayList nodes, int outlineLevel, string outlineNumber, string parentTaskUID)
        {
            // IDs restart at 1 only on the top-level call, so a whole pass numbers tasks 1, 2, 3
            // in pre-order. E.g. A (with children B, C) and D get IDs 1, 2, 3, 4 and outline
            // numbers "1", "1.1", "1.2", "2".
            if (parentTaskUID == RootUID)
            {
                this.__TaskID = 1;
            }
            for (int i = 0, k = nodes.Count; i < k; i++)
            {
                Hashtable node = nodes[i] as Hashtable;
                node["ID"] = __TaskID++;
                node["OutlineLevel"] = outlineLevel;
                node["OutlineNumber"] = outlineNumber + (i + 1);
                node["ParentTaskUID"] = parentTaskUID;
                ArrayList childNodes = (ArrayList)node[NodesField];
                if (childNodes != null && childNodes.Count > 0)
                {
                    // A task with a non-empty child list becomes a summary (1); one with no
                    // children, or an empty list, becomes a leaf (0).
                    node["Summary"] = 1;
                    SyncTaskNodes(childNodes, outlineLevel + 1, node["OutlineNumber"].ToString() + ".", node["UID"].ToString());
                }
                else
                {
                    node["Summary"] = 0;
                }
            }
        }
        /// <summary>
        /// Does nothing unless Logic is set. It resyncs first so ordering sees the current tree;
        /// the critical path is computed only after the order pass, and both only when _CanOrder
        /// allows.
        /// </summary>
        public void OrderProjectByStart(DateTime proposedDate, bool clearLimit)
        {

            if (Logic)
            {
                SyncTasks();
                if (this._CanOrder)
                {
                    Order.OrderProjectByStart(proposedDate, clearLimit);
                    Critical.CreateCritical();
                }
            }
        }
        public void OrderProjectByStart()
        {
            if (Logic)
                OrderProjectByStart((DateTime)DataProject["StartDate"], false);
        }
        /// <summary>
        /// Finds the task with the most keys (the first such task on ties) and numbers its keys in
        /// enumeration order. Only when the stored TaskCount is over 1000 are tasks rewritten as
        /// positional arrays, with that key map added as TASKMAP; otherwise only a stale TASKMAP is
        /// removed. The rewrite changes the tasks inside dataProject itself. Keys that the widest
        /// task lacks get no slot.
        /// </summary>
        public static string Encode(Hashtable dataProject)
        {
            Hashtable taskmap = new Hashtable();
            Hashtable globalTask = null;
            ArrayList tasks = (ArrayList)dataProject["Tasks"];
            tasks = Utils.Tree.ToList(tasks, "-1", "children", "UID", "ParentTaskUID");
            for (int i = 0, k = tasks.Count; i < k; i++)
            {
                Hashtable task = (Hashtable)tasks[i];
                if (globalTask == null || task.Count > globalTask.Count)
                {
                    globalTask = task;
                }
            }
            if (globalTask != null)
            {
                int index = 0;
                foreach (DictionaryEntry entry in globalTask)
                {

                    string Key = entry.Key.ToString();
                    taskmap[Key] = index;
                    index++;
                }
                int TaskCount = Convert.ToInt32(dataProject["TaskCount"]);
                dataProject.Remove("TASKMAP");
                if (TaskCount > 1000)
                {
                    ParseTasks((ArrayList)dataProject["Tasks"], taskmap);
                    dataProject["TASKMAP"] = taskmap;
                }
            }

            string json = JSON.Encode(dataProject);
            return json;
        }
        /// <summary>
        /// Pre-fills with nulls so ParseTasks can assign slots by index; an ArrayList indexer
        /// cannot grow the list.
        /// </summary>
        static ArrayList CreateArrayList(int index)
        {
            ArrayList arr = new ArrayList();
            for (int i = 0; i < index; i++)
            {
                arr.Add(null);
            }
            return arr;
        }
        static void ParseTasks(ArrayList tasks, Hashtable taskmap)
        {
            for (int i = 0, k = tasks.Count; i < k; i++)
            {
                Hashtable task = (Hashtable)tasks[i];
                ArrayList ntask = CreateArrayList(taskmap.Count);
                foreach (DictionaryEntry entry in taskmap)
                {
                    string key = entry.Key.ToString();
                    int index = (int)entry.Value;
                    ntask[index] = task[key];
                    // The slot keeps the same children list, which is converted in place by the
                    // recursion, so nested tasks also end up as arrays.
                    if (key == "children")
                    {
                        ArrayList children = (ArrayList)task[key];
                        if (children != null)
                        {
                            ParseTasks(children, taskmap);
                        }
                    }
                }
                tasks[i] = ntask;
            }
        }
    }
}
