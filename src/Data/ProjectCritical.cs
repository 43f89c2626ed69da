/*
 * Marks critical tasks in a project's task list by walking predecessor chains. CreateCritical
 * first resets every task, then takes the tasks with the latest Finish from GetLastTasks.
 * GetTaskChains and the recursive CreateTaskChain expand each of these into every path back to a
 * task without predecessor links; the two methods share the chain and chains fields. Along each
 * path, a task's early dates come from the next task (its predecessor) and its late dates from the
 * previous one (its successor), both through the project calendar. The Critical flag is then set
 * from the slack between them, and all results are written into the task hashtables themselves.
 */
namespace MeltaZa.Data
{
    using System;
    using System.Collections;
    using MeltaZa.Utils;

    public class ProjectCritical
    {
        private Project Project;
        private Hashtable DataProject;

        public ProjectCritical(Project project, Hashtable dataProject)
        {
            this.Project = project;
            this.DataProject = dataProject;
        }

        /// <summary>
        /// Working state of GetTaskChains: chain is the path currently being walked, used as a
        /// stack by CreateTaskChain, and chains collects a copy of each completed path. Both are
        /// replaced on every GetTaskChains call.
        /// </summary>
        private ArrayList chains = null;
        private ArrayList chain = null;

        public void CreateCritical()
        {
            // 创建关键路径

            ArrayList tasks = this.Project.GetTaskList();
            // Clearing first means no early or late date and no Critical flag survives from an
            // earlier run; every task starts at 0.
            this.ClearCriticalTasks(tasks);
            ArrayList lastTasks = this.GetLastTasks();
            // Each chain runs from a latest-finishing task at index 0 back through predecessors to
            // a task with no links at the last index, so index j+1 is the predecessor of index j.
            // A task reached by several paths appears in several chains and keeps the dates
            // written by the last chain that reaches it.
            ArrayList taskChains = GetTaskChains(lastTasks);

            int j, k;
            Hashtable task, predecessorTask, predecessorLink;
            DateTime predStart, predFinish, succStart, succFinish;
            long earlyStart;
            long lateStart;


            for (int i = 0, count = taskChains.Count; i < count; i++)
            {
                ArrayList taskChain = (ArrayList)taskChains[i];
                for (j = 0, k = taskChain.Count; j < k; j++)
                {
                    task = (Hashtable)taskChain[j];
                    #region 正推法
                    int duration = Convert.ToInt32(task["Duration"].ToString());

                    // Early dates are taken from the predecessor's scheduled Start and Finish, not
                    // from its own early dates, so each task is placed relative to its neighbour
                    // only. Example for an FS link: the day after the predecessor's Finish goes
                    // through GetWorkingDate, and GetFinish then adds the duration to that early
                    // start.
                    int predecessorTaskIndex = j + 1;
                    if (0 <= predecessorTaskIndex && predecessorTaskIndex <= k - 1)
                    {
                        predecessorTask = (Hashtable)taskChain[predecessorTaskIndex];

                        predStart = CloneDate(predecessorTask["Start"]);
                        predFinish = CloneDate(predecessorTask["Finish"]);

                        // The link is stored on the task and names its predecessor. It is assumed
                        // to exist; a null result throws here.
                        predecessorLink = Project.GetPredecessorLink(task["UID"].ToString(), predecessorTask["UID"].ToString());
                        switch (Convert.ToInt32(predecessorLink["Type"].ToString()))
                        {
                            case 0: // 完成-完成 (FF)
                                task["EarlyFinish"] = predFinish;
                                task["EarlyStart"] = this.Project.Calendar.GetStart((DateTime)task["EarlyFinish"], duration);
                                break;
                            case 1: // 完成-开始 (FS)
                                task["EarlyStart"] = this.Project.Calendar.GetWorkingDate(predFinish.AddDays(1), true);
                                task["EarlyFinish"] = this.Project.Calendar.GetFinish((DateTime)task["EarlyStart"], duration);
                                break;
                            case 2: // 开始-完成 (SF)
                                task["EarlyFinish"] = this.Project.Calendar.GetWorkingDate(predStart.AddDays(-1), false);
                                task["EarlyStart"] = this.Project.Calendar.GetStart((DateTime)task["EarlyFinish"], duration);
                                break;
                            case 3: // 开始-开始 (SS)
                                task["EarlyStart"] = predStart;
                                task["EarlyFinish"] = this.Project.Calendar.GetFinish((DateTime)task["EarlyStart"], duration);
                                break;
                        }
                    }
                    else
                    {
                        // The task at the end of the chain has no predecessor in it, so its own
                        // scheduled dates serve as its early dates.
                        task["EarlyStart"] = task["Start"];
                        task["EarlyFinish"] = task["Finish"];
                    }
                    #endregion

                    #region 反推法

                    // The backward pass mirrors the forward one: the successor sits at j-1, and
                    // the link is looked up on the successor with this task as predecessor. For
                    // FS, the late finish is the working date before the successor's Start, and
                    // the late start is derived from it by the duration.
                    int successorTaskIndex = j - 1;
                    if (0 <= successorTaskIndex && successorTaskIndex <= k - 1)
                    {
                        Hashtable successorTask = (Hashtable)taskChain[successorTaskIndex];
                        succStart = CloneDate(successorTask["Start"]);
                        succFinish = CloneDate(successorTask["Finish"]);

                        predecessorLink = Project.GetPredecessorLink(successorTask["UID"].ToString(), task["UID"].ToString());
                        switch (Convert.ToInt32(predecessorLink["Type"].ToString()))
                        {
                            case 0: // 完成-完成 (FF)
                                task["LateFinish"] = succFinish;
                                task["LateStart"] = this.Project.Calendar.GetStart((DateTime)task["LateFinish"], duration);
                                break;
                            case 1: // 完成-开始 (FS)
                                task["LateFinish"] = this.Project.Calendar.GetWorkingDate(succStart.AddDays(-1), false);
                                task["LateStart"] = this.Project.Calendar.GetStart((DateTime)task["LateFinish"], duration);
                                break;
                            case 2: // 开始-完成 (SF)
                                task["LateStart"] = this.Project.Calendar.GetWorkingDate(succFinish.AddDays(1), true);
                                task["LateFinish"] = this.Project.Calendar.GetFinish((DateTime)task["LateStart"], duration);
                                break;
                            case 3: // 开始-开始 (SS)
                                task["LateStart"] = succStart;
                                task["LateFinish"] = this.Project.Calendar.GetFinish((DateTime)task["LateStart"], duration);
                                break;
                        }
                    }
                    else
                    {
                        // Index 0, the latest-finishing task, has no successor in the chain, so
                        // its late dates equal its scheduled dates.
                        task["LateStart"] = task["Start"];
                        task["LateFinish"] = task["Finish"];
                    }
                    #endregion
                }

                // The marking pass walks from the latest-finishing end toward the start of the
                // chain and stops at the first task left non-critical, so tasks beyond it on that
                // path are not marked by this chain. A task already marked by an earlier chain is
                // skipped without that stop test.
                for (j = 0, k = taskChain.Count; j < k; j++)
                {
                    task = (Hashtable)taskChain[j];
                    if (task["Critical"].ToString() == "1")
                    {
                        continue;
                    }

                    earlyStart = ((DateTime)task["EarlyStart"]).Ticks;
                    // A task is critical when it has no slack, that is, when its early start is
                    // on or after its late start.
                    lateStart = ((DateTime)task["LateStart"]).Ticks;
                    // Example: when EarlyStart and LateStart fall on the same moment the tick
                    // values are equal and the task is marked; an early start one day before the
                    // late start leaves it at 0 unless one of the rules below applies.
                    if (earlyStart >= lateStart)
                    {
                        task["Critical"] = 1;
                    }

                    // Index 0 has no successor, so the latest-finishing task of every chain is
                    // always marked critical.
                    int successorTaskIndex = j - 1;
                    if (0 > successorTaskIndex || successorTaskIndex > k - 1)
                    {
                        task["Critical"] = 1;
                    }

                    // Milestones are marked critical whatever their slack, which also keeps the
                    // walk going past them.
                    if ((task["Milestone"] != null) && (task["Milestone"].ToString() == "1"))
                    {
                        task["Critical"] = 1;
                    }

                    if ((task["Critical"] == null) || (task["Critical"].ToString() == "0"))
                    {
                        break;
                    }

                }
            }
        }


        /// <summary>
        /// 获取任务链
        /// </summary>
        public ArrayList GetTaskChains(ArrayList tasks)
        {
            // Each call starts with empty lists, so chains from an earlier call are not mixed in;
            // the returned list is the field itself and is replaced, not cleared, next time.
            chains = new ArrayList();
            chain = new ArrayList();
            for (int i = 0, count = tasks.Count; i < count; i++)
            {
                Hashtable task = (Hashtable)tasks[i];
                this.CreateTaskChain(task);
            }
            return chains;
        }

        /// <summary>
        /// 清除关键对象
        /// </summary>
        private void ClearCriticalTasks(ArrayList tasks)
        {
            for (int i = 0, count = tasks.Count; i < count; i++)
            {
                Hashtable task = (Hashtable)tasks[i];
                task.Remove("EarlyStart");
                task.Remove("EarlyFinish");
                task.Remove("LateStart");
                task.Remove("LateFinish");
                task["Critical"] = 0;
            }
        }

        /// <summary>
        /// 递归
        /// </summary>
        private void CreateTaskChain(Hashtable task)
        {
            // A missing task, or one without Start or Finish, ends the path here without producing
            // a chain, so paths through undated tasks are dropped.
            if (task == null || task["Start"] == null || task["Finish"] == null)
                return;

            // The task is pushed before its predecessors are visited and popped at the end, so
            // chain always holds the path from the starting task to the current one. Example: task
            // C with predecessors B and A, where B has predecessor A and A has none, yields chains
            // [C,B,A] and [C,A].
            chain.Add(task);
            ArrayList predecessorLinks = (ArrayList)task["PredecessorLink"];
            if (predecessorLinks != null && predecessorLinks.Count > 0)
            {
                for (int i = 0, count = predecessorLinks.Count; i < count; i++)
                {
                    Hashtable predecessor = (Hashtable)predecessorLinks[i];
                    Hashtable predecessorTask = Project.GetTaskByUID(predecessor["PredecessorUID"].ToString());
                    CreateTaskChain(predecessorTask);
                }
            }
            else
            {
                // The working list keeps changing, so a copy is stored; ArrayList.Clone is
                // shallow, so all chains share the same task hashtables.
                ArrayList taskChain = (ArrayList)chain.Clone();
                chains.Add(taskChain);
            }

            chain.RemoveAt(chain.Count - 1);
        }

        /// <summary>
        /// 获取最后的结束任务
        /// </summary>
        public ArrayList GetLastTasks()
        {
            //结束时间最大任务
            ArrayList lastTask = new ArrayList();

            ArrayList tasks = this.Project.GetTaskList();

            // Finish ticks are never negative, so any dated task beats -1; if no task has a
            // Finish, nothing matches in the second pass and the list is empty.
            long maxFinish = -1;
            int i = 0;
            int count = tasks.Count;
            Hashtable task;
            long finish;

            //找出项目的最后完成时间
            while (i < count)
            {
                task = (Hashtable)tasks[i];

                if (task == null || task["Finish"] == null)
                {
                    i++;
                    continue;
                }

                finish = ((DateTime)task["Finish"]).Ticks;
                if (finish > maxFinish)
                {
                    maxFinish = finish;
                }

                i++;
            }

            i = 0;
            count = tasks.Count;
            //添加最后完成的任务到集合中
            while (i < count)
            {
                // Every task tied at the latest Finish tick is returned, so two tasks ending at
                // the same moment give two chain roots.
                task = (Hashtable)tasks[i];
                if (task == null || task["Finish"] == null)
                {
                    i++;
                    continue;
                }

                finish = ((DateTime)task["Finish"]).Ticks;
                if (finish == maxFinish)
                {
                    lastTask.Add(task);
                }
                i++;
            }

            return lastTask;
        }

        /// <summary>
        /// Builds a new value from the ticks alone, so the result has DateTimeKind.Unspecified
        /// whatever the kind of the stored value.
        /// </summary>
        private DateTime CloneDate(object date)
        {
            return new DateTime(((DateTime)date).Ticks);
        }


    }
}
