/*
 * Converts project data between the Hashtable form used by MSProject and a form for editing. Read
 * divides durations by the hours per day, keeps only base calendars, scales units to percents,
 * nests each assignment under its task and builds a task tree from outline numbers. Write undoes
 * the scaling, flattens the tree through Tree.ToList and passes the table to MSProject.Write. Both
 * methods change the Hashtables they are given in place, and both take hours per day from
 * MinutesPerDay, which defaults to 480.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MeltaZa.Data;
namespace MeltaZa.Utils
{
    #region PlusProject导入导出项目
    public class PlusProject
    {
        /// <summary>
        /// 读取project文件 
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <returns>Hashtable</returns>
        public static Hashtable Read(string fileName) { return Read(fileName, true); }
        /// <summary>
        /// 读取project文件 
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <returns>Hashtable</returns>
        public static Hashtable Read(string fileName, bool autoOrder)
        {
            Hashtable data = MSProject.Read(fileName);
            // Hours per day is MinutesPerDay divided by 60 with integer division, so the default
            // 480 gives 8.
            int minutesPerDay = data["MinutesPerDay"] != null ? Convert.ToInt32(data["MinutesPerDay"]) : 480;
            int hoursPerDay = minutesPerDay / 60;//每天工作时间(小时)

            Hashtable taskInfo = new Hashtable();
            ArrayList projectTasks = data["Tasks"] as ArrayList;
            foreach (Hashtable task in projectTasks)
            {
                // Tasks are indexed by UID text so assignments can find them later; a repeated UID
                // keeps the last task.
                taskInfo[task["UID"].ToString()] = task;
                //convert time
                int durationMinutes = Convert.ToInt32(task["Duration"]);
                // A value above zero but below one day rounds up to 1, and other values divide
                // down with truncation: with 8 hours per day, 3 gives 1, 20 gives 2 and 0 stays 0.
                if (0 < durationMinutes && durationMinutes < hoursPerDay) { durationMinutes = 1; }
                else { durationMinutes = durationMinutes / hoursPerDay; }
                task["Duration"] = durationMinutes;
                // Only tasks with a nonzero day count get whole-day bounds, starting at midnight
                // and finishing at 23:59:59 of the finish day; zero-length tasks keep their times.
                if (durationMinutes != 0)
                {
                    DateTime start = Convert.ToDateTime(task["Start"]);
                    DateTime finish = Convert.ToDateTime(task["Finish"]);
                    task["Start"] = new DateTime(start.Year, start.Month, start.Day);
                    task["Finish"] = new DateTime(finish.Year, finish.Month, finish.Day, 23, 59, 59);
                }
                ArrayList predecessorLink = task["PredecessorLink"] as ArrayList;
                if (predecessorLink != null)
                {
                    for (int i = 0, iCount = predecessorLink.Count; i < iCount; i++)
                    {
                        Hashtable link = predecessorLink[i] as Hashtable;
                        int linkLagMinutes = Convert.ToInt32(link["LinkLag"]);
                        // Nonzero lags are divided by 4800 with truncation, and Write multiplies
                        // them by 4800, so 10000 reads as 2 and writes back as 9600.
                        if (linkLagMinutes != 0)
                        {
                            link["LinkLag"] = linkLagMinutes / 4800;
                        }
                    }
                }

            }
            //remove all calendar except base calendar
            ArrayList Calendars = data["Calendars"] as ArrayList;
            // Walking backwards lets RemoveAt drop calendars whose IsBaseCalendar is "0" without
            // skipping the entry after each removal.
            for (int i = Calendars.Count - 1; i >= 0; i--)
            {
                Hashtable c = Calendars[i] as Hashtable;
                if (c["IsBaseCalendar"].ToString() == "0")
                {
                    Calendars.RemoveAt(i);
                }
            }
            Hashtable resourceInfo = new Hashtable();
            ArrayList resources = data["Resources"] as ArrayList;
            foreach (Hashtable resource in resources)
            {
                resourceInfo[resource["UID"].ToString()] = resource;
                // Units are scaled by 100 here, to whole percents, and divided by 100 in Write, so
                // 0.5 gives 50.
                resource["MaxUnits"] = Convert.ToInt32(Convert.ToDouble(resource["MaxUnits"]) * 100);
            }
            ArrayList Assignments = data["Assignments"] as ArrayList;
            foreach (Hashtable assignment in Assignments)
            {
                // Units are scaled before the checks below, so skipped assignments are scaled too;
                // they disappear when the Assignments list is removed afterwards.
                assignment["Units"] = Convert.ToInt32(Convert.ToDouble(assignment["Units"]) * 100);
                string taskUID = assignment["TaskUID"].ToString();
                string resourceUID = assignment["ResourceUID"].ToString();
                // An assignment whose resource or task UID is unknown is left out of every task.
                if (!resourceInfo.ContainsKey(resourceUID)) { continue; }
                Hashtable task = taskInfo[taskUID] as Hashtable;
                if (task == null) { continue; }
                ArrayList assignmentItems = task["Assignments"] as ArrayList;
                if (assignmentItems == null) { task["Assignments"] = assignmentItems = new ArrayList(); }
                assignmentItems.Add(assignment);
            }
            data.Remove("Assignments");//用到之后，将组织到Task中，不再额外传递
            //convert to tree
            projectTasks = ToTaskTree(projectTasks, "children");
            // The flat task list is replaced by the root level of the tree, with subtasks under
            // each task's "children" key.
            data["Tasks"] = projectTasks;
            // The Project instance is only used inside this method; callers get data back, not the
            // Project.
            MeltaZa.Data.Project _project = new MeltaZa.Data.Project();
            _project.Logic = true;
            _project.Load(data); //加载确保关键线路可正确计算
            if (autoOrder) { _project.OrderProjectByStart(); }
            return data;
        }


        /// <summary>
        /// 保存调整解决方案到文件
        /// </summary>
        public static void Write(string fileName, Hashtable dataProject)
        {
            //convert to flat list
            ArrayList projectTasks = dataProject["Tasks"] as ArrayList;
            // Flattening undoes the "children" nesting built in Read, and the loop below converts
            // tasks in this flat order.
            projectTasks = MeltaZa.Utils.Tree.ToList(projectTasks, "-1", "children", "UID", "ParentTaskUID");
            dataProject["Tasks"] = projectTasks;
            //convert data to task
            ArrayList taskAssignments = new ArrayList();
            // The table is changed in place, so writing the same table twice would multiply
            // durations, lags and units again.
            int minutesPerDay = dataProject["MinutesPerDay"] != null ? Convert.ToInt32(dataProject["MinutesPerDay"]) : 480;
            foreach (Hashtable task in projectTasks)
            {
                // A day count of 2 with the default 480 minutes becomes 16; a task read as 3 was
                // rounded to 1 and so comes back as 8.
                int durationDays = Convert.ToInt32(task["Duration"]);
                // Days go back to hours with the same hours per day that Read divided by.
                task["Duration"] = durationDays * (minutesPerDay / 60);
                ArrayList predecessorLink = task["PredecessorLink"] as ArrayList;
                if (predecessorLink != null)
                {
                    for (int i = 0, iCount = predecessorLink.Count; i < iCount; i++)
                    {
                        Hashtable link = predecessorLink[i] as Hashtable;
                        int linkLagMinutes = Convert.ToInt32(link["LinkLag"]);
                        if (linkLagMinutes != 0)
                        {
                            link["LinkLag"] = linkLagMinutes * 4800;
                        }
                    }
                }
                // Assignments stay nested in their tasks; they are gathered here only so their
                // units can be scaled back below.
                ArrayList assignments = task["Assignments"] as ArrayList;//合并资源定义
                if (assignments != null) { taskAssignments.AddRange(assignments); }
            }
            ArrayList projectResources = dataProject["Resources"] as ArrayList;
            if (projectResources != null)
            {
                foreach (Hashtable resource in projectResources)
                {
                    // Percents turn back into fractional units, so 100 gives 1.
                    resource["MaxUnits"] = Convert.ToDouble(resource["MaxUnits"]) / 100;
                }
            }
            if (taskAssignments != null)
            {
                foreach (Hashtable assignment in taskAssignments)
                {
                    // Percents go back to units, so 50 gives 0.5.
                    assignment["Units"] = Convert.ToDouble(assignment["Units"]) / 100;
                }
            }
            //save file
            MSProject.Write(fileName, dataProject);
        }

        protected static ArrayList ToTaskTree(ArrayList tasks, string nodesField)
        {
            // Tasks are sorted only when the first one has an ID; ArrayList.Sort is not stable, so
            // tasks with equal or missing IDs may change order.
            if (tasks.Count > 0 && ((Hashtable)tasks[0]).ContainsKey("ID"))
            {
                IDCompare idCompare = new IDCompare();
                tasks.Sort(idCompare);
            }

            for (int i = 0, iCount = tasks.Count; i < iCount; i++)
            {

                // Old children lists are cleared so the tree is rebuilt from outline numbers
                // alone.
                Hashtable task = tasks[i] as Hashtable; task.Remove(nodesField);
            }
            //格式化树形
            Hashtable taskTree = new Hashtable();
            taskTree[nodesField] = new ArrayList();
            Hashtable treeNode = new Hashtable();
            for (int i = 0, iCount = tasks.Count; i < iCount; i++)
            {

                Hashtable task = tasks[i] as Hashtable;
                string outlineNumber = task["OutlineNumber"].ToString();
                int parentIndex = outlineNumber.LastIndexOf(".");
                // The parent outline is the text before the last dot, so "2.3.1" gives "2.3" and
                // "2" gives "", which leads to the root unless some task has an empty outline
                // number.
                string parentOutlineNumber = parentIndex >= 0 ? outlineNumber.Remove(parentIndex) : "";
                Hashtable parentNode = treeNode[parentOutlineNumber] as Hashtable;
                // A child whose parent has not appeared earlier in the list also goes to the root,
                // so parents must come before their children.
                if (parentNode == null) { parentNode = taskTree; }
                ArrayList lvTasks = parentNode[nodesField] as ArrayList;
                if (lvTasks == null) { parentNode[nodesField] = lvTasks = new ArrayList(); }
                lvTasks.Add(task);
                // With a repeated outline number, later children attach to the task that came
                // last.
                treeNode[outlineNumber] = task;
            }
            return taskTree[nodesField] as ArrayList;
        }
    }
    #endregion
    #region IDCompare
    /// <summary>
    /// Orders task Hashtables by their ID values read as integers.
    /// </summary>
    class IDCompare : System.Collections.IComparer
    {
        public int Compare(object x, object y)
        {
            object idX = (x as Hashtable)["ID"];
            object idY = (y as Hashtable)["ID"];
            // A missing ID on either side counts as equal.
            if (idX == null || idY == null) { return 0; }
            // The difference is negative, zero or positive as Sort expects; IDs 3 and 7 give -4.
            return Convert.ToInt32(idX) - Convert.ToInt32(idY);

        }
    }
    #endregion
}
