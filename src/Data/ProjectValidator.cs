/*
 * Normalizes task Hashtables in place and rejects bad structures before scheduling. Numeric fields
 * become ints, with 0 for empty. Start and Finish are cleared together, and constraint types other
 * than ASAP or ALAP need a date. From each task the walk recurses into its parent and its
 * predecessors, keeping the UIDs on the current path in a chain table to find loops. It also
 * refuses links between a task and its ancestor or descendant. ValidatedTasks makes each task
 * normalized once per ValidTasks call.
 */
using System;
using System.Collections;
using MeltaZa.Utils;

namespace MeltaZa.Data
{
	public class ProjectValidator
	{
		private Project Project;
		private DateTime ProjectStartDate;

        private Hashtable ValidatedTasks = new Hashtable();

		public ProjectValidator(Project project)
		{
			this.Project = project;

		}

		public void ValidProject(Hashtable dataProject){
			ProjectStartDate = this.Project.Calendar.GetWorkingDate((DateTime)dataProject["StartDate"], true);

			ArrayList tasks = this.Project.GetTaskList();

			ValidTasks( tasks );
		}

		protected void ValidTasks(ArrayList tasks){
            this.ValidatedTasks = new Hashtable();

            // The loop walks a shallow copy of the list. The task Hashtables themselves are shared
            // and are changed in place.
            tasks = (ArrayList)tasks.Clone();

			foreach(Hashtable task in tasks){
               // Each top-level walk gets its own chain; ValidatedTasks keeps a task from being
               // checked twice across walks.
               Hashtable links = new Hashtable();
               this.ValidTask(task, links);
            }
		}

		protected void ValidTask(Hashtable task, Hashtable linkChains){
            String taskUID = task["UID"].ToString();
                    // A UID already on the current path means the walk returned to this task
                    // through parent or predecessor steps, which is a loop.
                    if (linkChains[taskUID] != null)  throw new Exception("前置任务出错, 有回环引用");

            // A task already checked is skipped, even when it is reached again through another
            // path, but only after the chain check above, so a loop through it is still found.
            if (this.ValidatedTasks[task["UID"].ToString()] != null) return;
                    linkChains[taskUID] = task;


                // The task is marked before it is normalized, so any recursive visit back to it
                // returns early.
                this.ValidatedTasks[task["UID"].ToString()] = task;

		 

			// Convert.ToInt32 turns a null ID into 0.
			task["ID"] = System.Convert.ToInt32(task["ID"]);
			if(task["Name"] == null) task["Name"] = "";
			task["FixedDate"] = System.Convert.ToInt32(task["FixedDate"]);
            if (StringUtil.IsNullOrEmpty(task["Duration"]))
            {
                task["Duration"] = 0;
            }
            else
            {
                task["Duration"] = System.Convert.ToInt32(task["Duration"]);
            }
			if(StringUtil.IsNullOrEmpty(task["PercentComplete"])){
				task["PercentComplete"] = 0;
			}else{
				task["PercentComplete"] = System.Convert.ToInt32(task["PercentComplete"]);
			}
			if(StringUtil.IsNullOrEmpty(task["Work"])){
				task["Work"] = 0;
			}else{
				task["Work"] = System.Convert.ToInt32(task["Work"]);
			}if(StringUtil.IsNullOrEmpty(task["Weight"])){
				task["Weight"] = 0;
			}else{
				task["Weight"] = System.Convert.ToInt32(task["Weight"]);
			}if(StringUtil.IsNullOrEmpty(task["Priority"])){
				task["Priority"] = 0;
			}else{
				task["Priority"] = System.Convert.ToInt32(task["Priority"]);
			}if(StringUtil.IsNullOrEmpty(task["Critical"])){
				task["Critical"] = 0;
			}else{
				task["Critical"] = System.Convert.ToInt32(task["Critical"]);
			}
			// If either date is missing or empty, both become null. OrderTaskByStart then treats
			// such a leaf as unscheduled.
			if(StringUtil.IsNullOrEmpty(task["Start"]) || StringUtil.IsNullOrEmpty(task["Finish"])){
				task["Start"] = null;
				task["Finish"] = null;
			}
			if(!StringUtil.IsNullOrEmpty(task["ConstraintDate"])){
				task["ConstraintDate"] = System.Convert.ToDateTime(task["ConstraintDate"]);
			}

            // An empty type defaults to ASAP. A summary with FixedDate is forced to ASAP whatever
            // it held.
            if (StringUtil.IsNullOrEmpty(task["ConstraintType"]) || (task["Summary"].ToString() == "1" && task["FixedDate"].ToString() == "1"))
            {
                task["ConstraintType"] = Project.CONSTRAINT_TYPES.ASAP;
            }


            int CType = System.Convert.ToInt32(task["ConstraintType"]);
            if (CType == Project.CONSTRAINT_TYPES.ASAP || CType == Project.CONSTRAINT_TYPES.ALAP)
            {

            }
            else
            {
                if (task["ConstraintDate"] == null)
                {
                    throw new Exception("任务 " + task["Name"] + "有强制限制类型, 必须设置限制日期");
                }
            }
            

			// The parent is checked on the same path and then taken off it, so siblings under that
			// parent are not mistaken for a loop.
			Hashtable parent = Project.GetParentTask(taskUID);
			if(parent["UID"].ToString() != Project.RootUID){
                ValidTask(parent, linkChains);
                linkChains.Remove(parent["UID"].ToString());
			}

			ArrayList predecessorLinks = task["PredecessorLink"] as ArrayList;
			if(predecessorLinks != null){
				foreach(Hashtable link in predecessorLinks){
					ValidLink(task, link, linkChains);
                    // Each predecessor is taken off the path after its check, so the next link
                    // starts from this task's path only.
                    linkChains.Remove(link["PredecessorUID"].ToString());
				}
			}
		}

		protected void ValidLink(Hashtable task, Hashtable link, Hashtable linkChains){
			Hashtable preTask = Project.GetTaskByUID(link["PredecessorUID"].ToString());
			if (preTask == null){
                return;
            }

            string taskUID = task["UID"].ToString();
            string preTaskUID = preTask["UID"].ToString();

            if (linkChains[preTaskUID] != null)
				throw new Exception("前置任务不能有回环引用关系");

			// A link is refused in either direction whenever one task is an ancestor of the other.
			if (Project.IsAncestor(taskUID, preTaskUID) || Project.IsAncestor(preTaskUID, taskUID)){
				
                throw new Exception("父子任务不能有任务相关性");
   
            }

			// 前置任务也需要检查
            ValidTask(preTask, linkChains);
		}
	}
}
