/*
 * Keeps percent-complete values consistent between summary tasks and their leaf tasks in a
 * Project's task tree. SyncChildrenComplete spreads a task's percentage over its leaf descendants,
 * then calls SyncParentComplete on each leaf so every ancestor is recomputed bottom-up. Both
 * methods read and write the "PercentComplete" entry of the shared task hashtables in place. They
 * find leaves through the Project's outline-number lookup, so the Project's task indexes must be
 * current before either is called.
 */
using System;
using System.Web;
using System.Collections;
using MeltaZa.Utils;
namespace MeltaZa.Data
{
    public class PercentComplete
    {
        /// <summary>
        /// Used for parent lookups and for finding descendants by outline number.
        /// </summary>
        private Project Project;
        private Hashtable DataProject;
        public PercentComplete(Project project, Hashtable dataProject)
        {
            Project = project;
            DataProject = dataProject;

        }
        /// <summary>
        /// Sets each ancestor's percentage to the duration-weighted average of all its leaf
        /// descendants, walking up to just below the root; e.g. leaves of 2 and 6 at 100% and 0%
        /// give 25. When the leaves' durations add up to 0, as for milestones, their plain average
        /// is taken.
        /// </summary>
        public void SyncParentComplete(Hashtable task)
        {
            string attr = "Duration";
            string taskUID = task["UID"].ToString();
            Hashtable parent = Project.GetParentTask(taskUID);
            // Stops below the synthetic root, whose own parent lookup returns the root itself, and
            // at tasks with no known parent.
            if (parent != null && parent["UID"].ToString() != Project.RootUID)
            {
                ArrayList childrenAll = GetChildrenAll(parent);
                double totalWork = 0;
                double totalComplete = 0;
                double totalPercent = 0;
                for (int i = 0, k = childrenAll.Count; i < k; i++)
                {
                    Hashtable childTask = (Hashtable)childrenAll[i];
                    double work = Convert.ToDouble(childTask[attr]);
                    double percentComplete = Convert.ToDouble(childTask["PercentComplete"]);
                    totalWork += work;
                    totalComplete += work * percentComplete / 100;
                    totalPercent += percentComplete;
                }
                // The conversion to int rounds the result, so 33.33 becomes 33; the recursion then
                // repeats this one level higher.
                parent["PercentComplete"] = totalWork == 0 ? Convert.ToInt32(totalPercent / childrenAll.Count) : Convert.ToInt32((totalComplete / totalWork) * 100);
                SyncParentComplete(parent);
            }
        }
        /// <summary>
        /// Spreads the task's percentage over its leaves front to back in task-list order. Leaves
        /// are filled to 100 while the duration share lasts, one leaf may get the partial
        /// remainder, and the rest get 0. E.g. leaves of 2 and 6 with the task at 50: share 8 × 50%
        /// = 4; the first leaf takes 2 and gets 100; the second gets 2/6 → 33. Durations are
        /// rounded to whole numbers here.
        /// </summary>
        public void SyncChildrenComplete(Hashtable task)
        {
            string attr = "Duration";
            ArrayList childrenAll = GetChildrenAll(task);
            double totalWork = 0;
            double totalComplete = 0;
            int i = 0;
            int k = childrenAll.Count;

            for (; i < k; i++)
            {
                Hashtable childTask = (Hashtable)childrenAll[i];
                double work = Convert.ToInt32(childTask[attr]);
                totalWork += work;
            }
            totalComplete = totalWork * Convert.ToInt32(task["PercentComplete"]) / 100;
            bool is100 = Convert.ToInt32(task["PercentComplete"]) == 100;
            i = 0;
            k = childrenAll.Count;
            for (; i < k; i++)
            {
                Hashtable childTask = (Hashtable)childrenAll[i];
                double work = Convert.ToInt32(childTask[attr]);
                //剩余已0
                if (totalComplete <= 0)
                {
                    // Once the share is used up, every later leaf gets 0. A zero-duration leaf
                    // reached while share remains gets 100, because remain stays non-negative and
                    // the division is never reached.
                    childTask["PercentComplete"] = 0;
                }
                else
                {
                    double remain = totalComplete - work;
                    if (remain >= 0) childTask["PercentComplete"] = 100;
                    else
                    {
                        childTask["PercentComplete"] = Convert.ToInt32(totalComplete / work * 100);
                    }
                    totalComplete = remain;
                }
                // A task at 100 forces every leaf to 100, whatever rounding happened in the share
                // above.
                if (is100)
                {
                    childTask["PercentComplete"] = 100;
                }
            }
            i = 0;
            k = childrenAll.Count;
            // Each leaf's ancestors are rebuilt from the new leaf values, so the task itself may
            // end with a slightly different, re-rounded percentage.
            for (; i < k; i++)
            {
                Hashtable childTask = (Hashtable)childrenAll[i];
                SyncParentComplete(childTask);
            }
        }
        /// <summary>
        /// Returns the leaf tasks (Summary "0") among all descendants at any depth, not only the
        /// direct children, in task-list order.
        /// </summary>
        private ArrayList GetChildrenAll(Hashtable task)
        {
            ArrayList descendants = Project.GetTaskAllNodes(task["UID"].ToString());
            ArrayList children = new ArrayList();
            for (int i = 0, k = descendants.Count; i < k; i++)
            {
                Hashtable t = (Hashtable)descendants[i];
                if (t["Summary"].ToString() == "0")
                {
                    children.Add(t);
                }
            }
            return children;
        }

    }
}
